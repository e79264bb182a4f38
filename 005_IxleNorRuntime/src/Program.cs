namespace IxleNor.Runtime;

/// <summary>
/// Abstract with an empty entry point, so the process only starts and exits; the services are used
/// from elsewhere.
/// </summary>
abstract class Program
{
    private static void Main(string[] args)
    {
    }
}
