/*
 * Extension methods that turn a byte array into raw Deflate data and back, working entirely in
 * memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace VisuPress.Extensions
{
    public static class ByteCompress
    {  
        public static byte[] Compress(this byte[] data, CompressionLevel compressionLevel = CompressionLevel.Optimal)
        {
            using (MemoryStream compressedStream = new MemoryStream())
            {
                // The DeflateStream must be disposed before ToArray, because disposing flushes the
                // last compressed block; reading earlier gives truncated output, and ToArray still
                // works on the closed MemoryStream.
                using (DeflateStream deflateStream = new DeflateStream(compressedStream, compressionLevel))
                {
                    deflateStream.Write(data, 0, data.Length);
                }
                return compressedStream.ToArray();
            }
        }

        public static byte[] Decompress(this byte[] data)
        {
            using (MemoryStream dataStream = new MemoryStream(data))
            using (MemoryStream decompressedObjectStream = new MemoryStream())
            using (DeflateStream deflateStream = new DeflateStream(dataStream, CompressionMode.Decompress))
            {
                // The input must be raw Deflate data with no gzip or zlib header; data that is not
                // valid Deflate makes DeflateStream throw InvalidDataException.
                deflateStream.CopyTo(decompressedObjectStream);
                return decompressedObjectStream.ToArray();
            }
        }
    }
}
