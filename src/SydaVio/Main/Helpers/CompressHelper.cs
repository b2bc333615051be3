/*
 * Compresses and decompresses whole byte arrays in memory with the Ionic.Zlib ZlibCodec, producing
 * a raw deflate stream without the zlib header, so output from ZlibCodecCompress is meant to be
 * read back by ZlibCodecDecompress. Both methods run the same two-phase loop over one reusable
 * 2048-byte output buffer, appending each filled part to a MemoryStream.
 */
using System.IO;
using UnityEngine;
using Ionic.Zlib;

namespace SydaVio.Main.Helpers
{
	public class CompressHelper
	{
        public static byte[] ZlibCodecCompress(byte[] input)
        {
            byte[] compressedBytes;
            var bufferSize = 2048;
            var buffer = new byte[bufferSize];

            byte[] outBytes = input;
            int length = outBytes.Length;

            using (var memoryStream = new MemoryStream())
            {
                ZlibCodec compressor = new ZlibCodec();

                // Level1 trades compression ratio for speed; false leaves out the RFC 1950 header,
                // which matches InitializeInflate(false) in the decompressor.
                compressor.InitializeDeflate(CompressionLevel.Level1, false);
                compressor.InputBuffer = outBytes;
                compressor.AvailableBytesIn = length;
                compressor.NextIn = 0;
                compressor.OutputBuffer = buffer;

                // The None pass feeds input until it is all consumed and a pass leaves room in the
                // buffer; the Finish pass then flushes the remaining compressed data until a pass
                // yields no bytes.
                foreach (var flushType in new[] {FlushType.None, FlushType.Finish})
                {
                    int bytesToWrite = 0;
                    do
                    {
                        // Resetting AvailableBytesOut and NextOut on each pass lets the codec
                        // overwrite the buffer from the start, so bytesToWrite is the space it
                        // used: 448 bytes left free means 2048 - 448 = 1600 bytes written.
                        compressor.AvailableBytesOut = bufferSize;
                        compressor.NextOut = 0;
                        compressor.Deflate(flushType);

                        bytesToWrite = bufferSize - compressor.AvailableBytesOut;

                        if (bytesToWrite > 0)
                            memoryStream.Write(buffer, 0, bytesToWrite);
                    }
                    while ((flushType == FlushType.None && (compressor.AvailableBytesIn != 0 || compressor.AvailableBytesOut == 0)) || (flushType == FlushType.Finish && bytesToWrite != 0));
                }

                compressor.EndDeflate();

                memoryStream.Flush();
                compressedBytes = memoryStream.ToArray();
            }

            return compressedBytes;
        }

        public static byte[] ZlibCodecDecompress(byte[] compressed)
        {
            var buffer = new byte[2048];
            using (var inMemoryStream = new MemoryStream())
            {
                var decompressor = new ZlibCodec();

                // The header setting must match the compressor's; the loop below mirrors the
                // compress loop and grows the output in steps of up to 2048 bytes.
                decompressor.InitializeInflate(false);
                decompressor.InputBuffer = compressed;
                decompressor.AvailableBytesIn = compressed.Length;
                decompressor.NextIn = 0;
                decompressor.OutputBuffer = buffer;

                foreach (var flushType in new[] { FlushType.None, FlushType.Finish })
                {
                    int bytesToWrite = 0;
                    do
                    {
                        decompressor.AvailableBytesOut = 2048;
                        decompressor.NextOut = 0;
                        decompressor.Inflate(flushType);

                        bytesToWrite = 2048 - decompressor.AvailableBytesOut;

                        if (bytesToWrite > 0)
                            inMemoryStream.Write(buffer, 0, bytesToWrite);
                    }
                    while ((flushType == FlushType.None && (decompressor.AvailableBytesIn != 0 || decompressor.AvailableBytesOut == 0)) || (flushType == FlushType.Finish && bytesToWrite != 0));
                }

                decompressor.EndInflate();
                return inMemoryStream.ToArray();
            }
        }

    }
}
