// Stands in for SQL Server: TDS packets, and the tokens of the server's replies.
using System.Globalization;
using System.Text;

namespace SqlServer;

sealed class TdsStream(Stream stream)
{
    byte packetId;

    /// <summary>One whole message of the client's, from its packets; null when the client left.</summary>
    public async Task<(byte Type, byte[] Data)?> ReadMessageAsync()
    {
        var data = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            try
            {
                await stream.ReadExactlyAsync(header);
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                await stream.ReadExactlyAsync(body);
                data.Write(body);
            }
            catch (Exception e) when (e is EndOfStreamException or IOException) { return null; }
            if ((header[1] & 0x01) != 0) return (header[0], data.ToArray());
        }
    }

    /// <summary>Sends a reply as tabular-result packets of at most 4096 bytes.</summary>
    public async Task WriteMessageAsync(byte[] data)
    {
        int offset = 0;
        do
        {
            int size = Math.Min(4096 - 8, data.Length - offset);
            var packet = new byte[size + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(offset + size == data.Length ? 0x01 : 0x00);
            packet[2] = (byte)((size + 8) >> 8);
            packet[3] = (byte)(size + 8);
            // The header's session id (bytes 4 and 5) is fixed at 51 on every reply in this stub,
            // whereas SQL Server puts the connection's own session id there.
            packet[5] = 51;
            packet[6] = ++packetId;
            Array.Copy(data, offset, packet, 8, size);
            await stream.WriteAsync(packet);
            offset += size;
        } while (offset < data.Length);
        await stream.FlushAsync();
    }
}

sealed class Tokens
{
    public const ushort More = 0x01, Error = 0x02, Count = 0x10;
    /// <summary>Latin1_General_CI_AS.</summary>
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    readonly MemoryStream buffer = new();
    readonly BinaryWriter w;

    public Tokens() => w = new BinaryWriter(buffer);

    public byte[] ToArray() => buffer.ToArray();

    static byte[] Utf16(string text) => Encoding.Unicode.GetBytes(text);

    void ByteText(string text)
    {
        w.Write((byte)text.Length);
        w.Write(Utf16(text));
    }

    public void EnvChange(byte type, string newValue, string oldValue) =>
        EnvChange(type, [(byte)newValue.Length, .. Utf16(newValue)], [(byte)oldValue.Length, .. Utf16(oldValue)]);

    public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue) =>
        EnvChange(type, [(byte)newValue.Length, .. newValue], [(byte)oldValue.Length, .. oldValue]);

    void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    public void LoginAck()
    {
        const string name = "SQL Server stand-in";
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + 1 + name.Length * 2 + 4));
        w.Write((byte)1);
        w.Write([0x74, 0x00, 0x00, 0x04]);
        ByteText(name);
        w.Write([16, 0, 0, 0]);
    }

    public void ErrorMessage(int number, byte severity, string message)
    {
        const string server = "stand-in";
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
        w.Write(number);
        w.Write((byte)1);
        w.Write(severity);
        w.Write((ushort)message.Length);
        w.Write(Utf16(message));
        ByteText(server);
        ByteText("");
        // The error's state and line number are always written as 1 in this stub, while SQL Server
        // sends the real state and the line of the batch that failed.
        w.Write(1);
    }

    /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
    public void Done(ushort status, long count = 0, byte token = 0xFD)
    {
        w.Write(token);
        w.Write(status);
        w.Write((ushort)0);
        w.Write(count);
    }

    public void ReturnStatus(int value)
    {
        w.Write((byte)0x79);
        w.Write(value);
    }

    /// <summary>
    /// One result set. Each column's type comes from its values: bigint for integers, float when a
    /// real is among them, nvarchar(max) for text or when all are NULL.
    /// </summary>
    public void Result(IReadOnlyList<string> names, IReadOnlyList<object?[]> rows)
    {
        var types = names.Select((_, i) =>
            rows.Any(x => x[i] is string) || rows.All(x => x[i] is null) ? 0xE7
            : rows.Any(x => x[i] is double) ? 0x6D : 0x26).ToArray();
        w.Write((byte)0x81);
        w.Write((ushort)names.Count);
        for (int i = 0; i < names.Count; i++)
        {
            w.Write(0u);
            w.Write((ushort)0x0001);
            w.Write((byte)types[i]);
            if (types[i] == 0xE7)
            {
                w.Write((ushort)0xFFFF);
                w.Write(Collation);
            }
            else w.Write((byte)8);
            ByteText(names[i].Length > 128 ? names[i][..128] : names[i]);
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < names.Count; i++)
            {
                var value = row[i];
                if (types[i] == 0xE7)
                {
                    if (value is null) { w.Write(ulong.MaxValue); continue; }
                    var bytes = Utf16(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");
                    w.Write((ulong)bytes.Length);
                    if (bytes.Length > 0) { w.Write(bytes.Length); w.Write(bytes); }
                    w.Write(0);
                }
                else if (value is null) w.Write((byte)0);
                else
                {
                    w.Write((byte)8);
                    if (types[i] == 0x6D) w.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    else w.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                }
            }
        }
    }
}
