using System;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>Compresses text with GZip into Base64, and back.</summary>
public static class CompressionHelper
{
    public static string CompressString(string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        using (var output = new MemoryStream())
        {
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
            {
                gzip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }
    }

    public static string DecompressString(string compressedText)
    {
        byte[] bytes = Convert.FromBase64String(compressedText);
        using (var input = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
        using (var reader = new StreamReader(input, Encoding.UTF8))
        {
            return reader.ReadToEnd();
        }
    }
}
