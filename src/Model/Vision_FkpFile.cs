using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace Ixmebex.KnxPanel.Model
{
    /// <summary>
    /// The export file: ordered parts, each written as its length (4 bytes, little endian) and then
    /// its bytes. The JSON sections inside the parts are zlib compressed.
    /// </summary>
    public static class Vision_FkpFile
    {
        /// <summary>
        /// Compresses with zlib framing (RFC 1950).
        /// </summary>
        public static byte[] ZlibCompressed(byte[] data)
        {
            var output = new MemoryStream();
            using (var deflater = new DeflaterOutputStream(output))
            {
                deflater.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        /// <summary>
        /// Throws when the bytes are not zlib data.
        /// </summary>
        public static byte[] ZlibUncompress(byte[] data)
        {
            using (var inflater = new InflaterInputStream(new MemoryStream(data)))
            using (var output = new MemoryStream())
            {
                inflater.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// A null part is written with length 0, so it is read back as an empty part.
        /// </summary>
        public static void MergeExportFileParts(List<byte[]> parts, string path)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                foreach (var part in parts)
                {
                    writer.Write(part?.Length ?? 0);
                    if (part != null)
                        writer.Write(part);
                }
            }
        }

        /// <summary>
        /// Returns the parts in file order; a file that ends inside a part is not in the export format.
        /// </summary>
        public static List<byte[]> GetImportFileParts(string path)
        {
            var parts = new List<byte[]>();
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                var stream = reader.BaseStream;
                while (stream.Position < stream.Length)
                {
                    int length = stream.Length - stream.Position >= 4 ? reader.ReadInt32() : -1;
                    if (length < 0 || length > stream.Length - stream.Position)
                        throw new Exception(Properties.Resources.ErrorMessage_InvalidFormat);
                    parts.Add(reader.ReadBytes(length));
                }
            }
            return parts;
        }
    }
}
