using System.IO;
using System.IO.Compression;

namespace FieldsHelper
{
    /// <summary>
    /// Uncompresses the contents of configuration files, which are stored GZip-compressed.
    /// </summary>
    public static class DataCompression
    {
        /// <summary>
        /// Uncompresses GZip-compressed data.
        /// </summary>
        /// <param name="data">Compressed data.</param>
        /// <returns>Uncompressed data.</returns>
        public static byte[] UnCompress(byte[] data)
        {
            // The input must be whole GZip data; a bad header makes the copy throw
            // InvalidDataException.
            using (GZipStream aZipStream = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (MemoryStream aMemStream = new MemoryStream())
            {
                aZipStream.CopyTo(aMemStream);
                return aMemStream.ToArray();
            }
        }
    }
}
