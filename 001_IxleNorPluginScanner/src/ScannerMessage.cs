using System.Buffers.Binary;
using System.Text;

namespace IxleNor.PluginScanner;

/// <summary>
/// A message to a scanner process: identity, header and payload joined by U+001F, behind a
/// four-byte little-endian length, the framing the scanner's own messages use.
/// </summary>
public class ScannerMessage
{
    public int Identity { get; set; }
    public string Header { get; set; } = string.Empty;
    public string Payload { get; set; } = string.Empty;

    public byte[] ToBuffer()
    {
        byte[] body = Encoding.UTF8.GetBytes($"{Identity}\u001F{Header}\u001F{Payload}");
        byte[] buffer = new byte[4 + body.Length];
        BinaryPrimitives.WriteInt32LittleEndian(buffer, body.Length);
        body.CopyTo(buffer, 4);
        return buffer;
    }
}
