using System;
using SYVOLIA.CmostPlus.Basics;
using Xunit;

namespace CForce2.Tests.Basics
{
    public class CompressUtilitiesTests
    {
        [Fact]
        public void TextAndArraysSurviveCompressionRoundTrips()
        {
            string text = string.Join(Environment.NewLine, new string('x', 500), "Zone 1 \u00e9t\u00e9", "end");

            string deflated = text.CompressString(CompressionAlgorithm.Deflate);
            string gzipped = text.CompressString(CompressionAlgorithm.Gzip);
            Assert.True(deflated.Length < text.Length);
            Assert.Equal(text, deflated.DecompressString(CompressionAlgorithm.Deflate));
            Assert.Equal(text, gzipped.DecompressString(CompressionAlgorithm.Gzip));
            // real gzip: the stream starts with the gzip magic bytes
            byte[] gzipBytes = Convert.FromBase64String(gzipped);
            Assert.Equal(new byte[] { 0x1f, 0x8b }, gzipBytes[..2]);
            Assert.Equal(text, text.CompressString(CompressionAlgorithm.None));

            float[] floats = { 1.5f, -2.25f, float.MaxValue };
            double[] doubles = { Math.PI, -1e-300, 0 };
            Assert.Equal(floats, floats.WriteFloatArrayToBase64String().ReadFloatArrayFromBase64String());
            Assert.Equal(doubles, doubles.WriteDoubleArrayToBase64String().ReadDoubleArrayFromBase64String());
            Assert.Empty(new double[0].WriteDoubleArrayToBase64String().ReadDoubleArrayFromBase64String());

            string[] names = { "W1", "P-2" };
            Assert.Equal(names, CompressUtilities.DecompressObject<string[]>(CompressUtilities.CompressObject(names, CompressionAlgorithm.Gzip), CompressionAlgorithm.Gzip));
        }
    }
}
