using System;
using System.IO;
using System.IO.Compression;

namespace GARSAREX
{
  public class Compression
  {
    /// <summary>
    /// Output is framed as a 2-byte zlib header, raw deflate data, then a 4-byte Adler-32 of the
    /// uncompressed input.
    /// </summary>
    private static readonly byte[] zlibHeader = new byte[] { 0x78, 0x9C };

    /// <summary>
    /// destBytes must be large enough for the framed result; destLen receives its length and only
    /// the first srcLen bytes of srcBytes are compressed.
    /// </summary>
    public static void Compress(byte[] destBytes, ref int destLen, byte[] srcBytes, int srcLen)
    {
      MemoryStream msInput = new MemoryStream(srcBytes, 0, srcLen);
      MemoryStream msOutput = new MemoryStream();

      using (DeflateStream deflateStream = new DeflateStream(msOutput, CompressionLevel.Optimal, true))
      {
        msInput.Position = 0;
        msInput.CopyTo(deflateStream);
      }

      // The checksum covers the first srcLen bytes and is byte-swapped by conv_endian before being
      // written.
      byte[] adler32 = BitConverter.GetBytes(Functions.conv_endian(CalculateAdler32Checksum(msInput.ToArray())));

      destLen = (int)msOutput.Length + zlibHeader.Length + adler32.Length;
      zlibHeader.CopyTo(destBytes, 0);
      msOutput.ToArray().CopyTo(destBytes, zlibHeader.Length);
      adler32.CopyTo(destBytes, (int)msOutput.Length + zlibHeader.Length);
    }

    public static void Decompress(byte[] destBytes, ref int destLen, byte[] srcBytes, int srcLen)
    {
      if (srcBytes[0] != zlibHeader[0] || srcBytes[1] != zlibHeader[1])
      {
        throw new InvalidDataException("Decompress: Invalid zlib header.");
      }

      // Header is 2 bytes and checksum 4, so 6 bytes are not deflate data; this uses the array
      // length, while the checksum position below uses srcLen.
      int compressedLength = srcBytes.Length - 6;
      byte[] compressedData = new byte[compressedLength];
      Array.Copy(srcBytes, zlibHeader.Length, compressedData, 0, compressedLength);

      MemoryStream msOutput = new MemoryStream();

      using (MemoryStream msInput = new MemoryStream(compressedData))
      using (DeflateStream deflateStream = new DeflateStream(msInput, CompressionMode.Decompress))
      {
        deflateStream.CopyTo(msOutput);
      }

      msOutput.ToArray().CopyTo(destBytes, 0);

      uint expectedAdler32 = BitConverter.ToUInt32(srcBytes, srcLen - 4);
      // The checksum is taken over the decompressed bytes only, not the rest of destBytes.
      uint calculatedAdler32 = Functions.conv_endian(CalculateAdler32Checksum(msOutput.ToArray()));

      if (expectedAdler32 != calculatedAdler32)
      {
        throw new InvalidDataException("Decompress: Invalid checksum.");
      }

      destLen = (int)msOutput.Length;
    }

    /// <summary>
    /// Adler-32: a starts at 1, b sums the running a, both modulo 65521. For bytes {1, 2}: a = 2
    /// then 4, b = 2 then 6, giving 0x00060004.
    /// </summary>
    private static uint CalculateAdler32Checksum(byte[] data)
    {
      uint a = 1, b = 0;
      foreach (byte byteValue in data)
      {
        a = (a + byteValue) % 65521;
        b = (b + a) % 65521;
      }
      return (b << 16) | a;
    }
  }
}
