// Stand-in of the launcher's web server (the real one can't be had here): a minimal PNG encoder
// for the blank pictures it serves.

using System.IO.Compression;
using System.Text;

public static class Png
{
    static readonly uint[] crcTable = BuildTable();

    static uint[] BuildTable()
    {
        var table = new uint[256];
        for (uint n = 0; n < 256; n++)
        {
            uint c = n;
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            table[n] = c;
        }
        return table;
    }

    static uint Crc(byte[] data)
    {
        uint c = 0xFFFFFFFFu;
        foreach (byte b in data)
            c = crcTable[(c ^ b) & 0xFF] ^ (c >> 8);
        return c ^ 0xFFFFFFFFu;
    }

    static void WriteUInt(Stream s, uint v)
    {
        s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16));
        s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
    }

    static void WriteChunk(Stream s, string type, byte[] data)
    {
        WriteUInt(s, (uint)data.Length);
        byte[] typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        s.Write(typed);
        WriteUInt(s, Crc(typed));
    }

    /// <summary>An opaque RGB picture of one grey level.</summary>
    public static byte[] Solid(int width, int height, byte grey)
    {
        var header = new MemoryStream();
        WriteUInt(header, (uint)width);
        WriteUInt(header, (uint)height);
        header.Write(new byte[] { 8, 2, 0, 0, 0 }); // 8 bits, RGB, deflate, no filter, no interlace

        var pixels = new MemoryStream();
        using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
        {
            var row = new byte[1 + width * 3];
            Array.Fill(row, grey);
            row[0] = 0; // filter type None
            for (int y = 0; y < height; y++)
                z.Write(row);
        }

        var png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
        WriteChunk(png, "IHDR", header.ToArray());
        WriteChunk(png, "IDAT", pixels.ToArray());
        WriteChunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }
}
