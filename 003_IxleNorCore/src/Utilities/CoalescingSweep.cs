using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxleNor.Core.Utilities;

/// <summary>
/// Turns N concurrent requests into at most two runs of the sweep.
///
/// The obvious guard — an atomic "already running" flag — is wrong here: it
/// collapses N waiters into ONE run, which was never asked what the waiters
/// wanted. In TactSync every plugin asks for a sweep after it has dropped some
/// output; a request that finds the sweep already running proves nothing about
/// whether the running sweep is running for it. Whoever wins the flag decides
/// for everyone, and the losers' files are lost until the next run.
///
/// This makes the flag say what it means. A request always records itself as
/// outstanding; whoever takes the runner role drains until nothing is
/// outstanding, so any request is satisfied by a run that started after it and
/// at most one trailing run is ever needed. There is no request that can be
/// missed, and no guarantee of starting immediately — a sweep already in
/// progress when the request arrives may have started before its output
/// landed.
///
/// On .NET the drain runs on the thread pool from the moment the first request
/// arrives; the requester does not wait for it.
/// </summary>
public sealed class CoalescingSweep
{
    private readonly Action<Exception> _onFailed;
    private int _running;
    private int _requested;

    // A failed sweep must not take down the plugin.
    public CoalescingSweep(Action<Exception> onFailed)
    {
        _onFailed = onFailed;
    }

    /// <summary>
    /// Safe to call from many threads at once; only the caller that flips _running from 0 to 1
    /// starts a drain.
    /// </summary>
    public void Request(Func<CancellationToken, Task> sweep, CancellationToken ct)
    {
        // Record first, then look for a runner. A request that arrives after
        // the runner's final check still finds _running clear, takes the role
        // itself, and re-checks _requested before giving it back.
        Interlocked.Exchange(ref _requested, 1);

        if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
            return;

        // The drain runs on the thread pool, so the caller returns at once and never sees the
        // sweep's outcome; ct is captured for the whole drain, not just this request.
        Task.Run(() => SweepWhileRequestedAsync(sweep, ct));
    }

    private async Task SweepWhileRequestedAsync(
        Func<CancellationToken, Task> sweep, CancellationToken ct)
    {
        do
        {
            try
            {
                // Clearing the flag before each run means a request arriving during the sweep sets
                // it again and earns one more pass; cancellation stops the loop but leaves any
                // pending request set.
                while (Interlocked.Exchange(ref _requested, 0) == 1 && !ct.IsCancellationRequested)
                {
                    try
                    {
                        await sweep(ct);
                    }
                    catch (Exception ex)
                    {
                        // Each failure is reported and the loop keeps draining, so one bad sweep
                        // does not drop requests recorded behind it.
                        _onFailed(ex);
                    }
                }
            }
            finally
            {
                // Released in finally so a cancelled or faulted drain never leaves the runner role
                // held forever.
                Interlocked.Exchange(ref _running, 0);
            }
        }
        // A request that landed between the last check and the release would
        // otherwise wait for the next one.
        while (Volatile.Read(ref _requested) == 1 &&
               Interlocked.CompareExchange(ref _running, 1, 0) == 0);
    }
}
