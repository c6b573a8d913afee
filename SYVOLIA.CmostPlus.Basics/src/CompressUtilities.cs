/*
 * Turns objects and strings into compact text and back. CompressObject serializes an object to XML
 * with XmlSerializer and passes the text to CompressString, which gzips or deflates the UTF-8
 * bytes and Base64-encodes them. DecompressObject reverses both steps and must be given the same
 * algorithm. The array helpers copy raw float or double bytes, in the machine's byte order, to
 * Base64 and back. A null object, or empty text, gives empty output or null instead of an
 * exception.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Serialization;

namespace SYVOLIA.CmostPlus.Basics
{
    public static class CompressUtilities
    {
        public static string CompressObject(object obj, CompressionAlgorithm algorithm)
        {
            if (obj != null)
            {
                using (MemoryStream objectStream = new MemoryStream())
                {
                    XmlSerializer serializer = new XmlSerializer(obj.GetType());
                    serializer.Serialize(objectStream, obj);
                    // Serialize leaves the position at the end, so the stream is rewound before
                    // the reader reads the XML back.
                    objectStream.Position = 0;

                    // StreamReader skips a leading byte-order mark if one is present, so the text
                    // starts at the XML declaration.
                    using (StreamReader reader = new StreamReader(objectStream, Encoding.UTF8))
                    {
                        var originalContent = reader.ReadToEnd();

                        return CompressString(originalContent, algorithm);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns null for null or empty input; any other input is decompressed and then parsed as
        /// XML of type T.
        /// </summary>
        public static T DecompressObject<T>(string compressedString, CompressionAlgorithm algorithm) where T : class 
        {
            if (!string.IsNullOrEmpty(compressedString))
            {
                string originalString = DecompressString(compressedString, algorithm);

                // The XML text is re-encoded as UTF-8 bytes because the serializer reads from a
                // stream.
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(originalString)))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));

                    stream.Position = 0;
                    return (T)serializer.Deserialize(stream);
                }
            }

            return default(T);
        }

        public static string CompressString(this string text, CompressionAlgorithm algorithm)
        {
            // None, null and empty input all pass through unchanged, so text stored with None
            // comes back as it was.
            if (string.IsNullOrEmpty(text) || algorithm == CompressionAlgorithm.None)
            {
                return text;
            }

            if (algorithm == CompressionAlgorithm.Deflate || algorithm == CompressionAlgorithm.Gzip)
            {
                using (var outputStream = new MemoryStream())
                {
                    // The writer and the compression stream must be disposed before ToArray is
                    // read, because disposing flushes the final compressed block.
                    // MemoryStream.ToArray still works after the stream is closed.
                    using (Stream compressionStream = algorithm == CompressionAlgorithm.Gzip ? new GZipStream(outputStream, CompressionMode.Compress) : new DeflateStream(outputStream, CompressionMode.Compress))
                    using (var writer = new StreamWriter(compressionStream, Encoding.UTF8))
                        writer.Write(text);

                    // Line breaks are inserted every 76 characters; FromBase64String ignores
                    // whitespace, so DecompressString still reads the text.
                    return Convert.ToBase64String(outputStream.ToArray(), Base64FormattingOptions.InsertLineBreaks);
                }
            }
            else
            {
                return text;
            }
        }

        public static string DecompressString(this string compressedText, CompressionAlgorithm algorithm)
        {
            if (string.IsNullOrEmpty(compressedText) || algorithm == CompressionAlgorithm.None)
            {
                return compressedText;
            }

            // Decoding happens before the algorithm check, so any algorithm other than None needs
            // Base64 input.
            byte[] compressedBytes = Convert.FromBase64String(compressedText);

            if (algorithm == CompressionAlgorithm.Deflate || algorithm == CompressionAlgorithm.Gzip)
            {
                using (var compressedStream = new MemoryStream(compressedBytes))
                using (Stream compressionStream = algorithm == CompressionAlgorithm.Gzip ? new GZipStream(compressedStream, CompressionMode.Decompress) : new DeflateStream(compressedStream, CompressionMode.Decompress))
                using (var reader = new StreamReader(compressionStream, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            else
            {
                return compressedText;
            }
        }

        public static string WriteFloatArrayToBase64String(this float[] fValues)
        {
            if (fValues != null && fValues.Length >= 1)
            {
                // The byte count is the element count times the element size: 3 floats give 12
                // bytes and 16 Base64 characters.
                var valueBytes = new byte[fValues.Length * sizeof(float)];

                Buffer.BlockCopy(fValues, 0, valueBytes, 0, valueBytes.Length);

                return Convert.ToBase64String(valueBytes);
            }

            return string.Empty;
        }

        public static string WriteDoubleArrayToBase64String(this double[] dValues)
        {
            if (dValues != null && dValues.Length >= 1)
            {
                var valueBytes = new byte[dValues.Length * sizeof(double)];
                Buffer.BlockCopy(dValues, 0, valueBytes, 0, valueBytes.Length);
                return Convert.ToBase64String(valueBytes);
            }

            return string.Empty;
        }

        public static float[] ReadFloatArrayFromBase64String(this string fValuesString)
        {
            if (!string.IsNullOrEmpty(fValuesString))
            {
                var valueBytes = Convert.FromBase64String(fValuesString);

                // The element count is the byte count divided by 4: 12 decoded bytes give 3
                // floats. Null or empty text gives an empty array.
                var floatValues = new float[valueBytes.Length / sizeof(float)];
                Buffer.BlockCopy(valueBytes, 0, floatValues, 0, valueBytes.Length);

                return floatValues;
            }

            return new float[0];
        }

        public static double[] ReadDoubleArrayFromBase64String(this string dValuesString)
        {
            if (!string.IsNullOrEmpty(dValuesString))
            {
                var valueBytes = Convert.FromBase64String(dValuesString);

                // Each double takes 8 bytes: 24 decoded bytes give 3 doubles.
                var doubleValues = new double[valueBytes.Length / sizeof(double)];
                Buffer.BlockCopy(valueBytes, 0, doubleValues, 0, valueBytes.Length);

                return doubleValues;
            }

            return new double[0];
        }

    }
}
