/*
 * Compresses and decompresses byte arrays with raw Deflate, working on whole arrays held in memory
 * streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Helpers.Extensions
{
    public static class ByteCompress
    {
        public static byte[] Compress(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            // The Deflate stream must be disposed before ToArray, since disposing flushes the last
            // compressed block into output.
            using (DeflateStream dstream = new DeflateStream(output, CompressionLevel.Optimal))
            {
                dstream.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }
        public static byte[] Decompress(byte[] data)
        {
            MemoryStream input = new MemoryStream();
            input.Write(data, 0, data.Length);
            // Rewinds to the start so the decompressor reads the bytes just written.
            input.Position = 0;
            MemoryStream output = new MemoryStream();
            using (DeflateStream dstream = new DeflateStream(input, CompressionMode.Decompress))
            {
                dstream.CopyTo(output);
            }
            byte[] buffer = output.ToArray();
            return buffer;
        }
    }
}
