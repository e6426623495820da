// Stand-in for Pathfinding.Ionic.Zip and Zlib (the DotNetZip copy bundled with A*): the stream classes forward to the DotNetZip package; StreamUtils.Copy.
using System.IO;
using System.Text;

namespace Pathfinding.Ionic.Zlib
{
    public enum CompressionLevel { Level5 = 5 }
}

namespace Pathfinding.Ionic.Zip
{
    public enum Zip64Option { Never = 0 }

    public class ZipInputStream : global::Ionic.Zip.ZipInputStream
    {
        static ZipInputStream() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }

        public ZipInputStream(Stream stream) : base(stream) { }
    }

    public class ZipOutputStream : global::Ionic.Zip.ZipOutputStream
    {
        static ZipOutputStream() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }

        public ZipOutputStream(Stream stream) : base(stream) { }

        /// <summary>
        /// Set-only in this stub, while the DotNetZip property can also be read.
        /// </summary>
        public new Zlib.CompressionLevel CompressionLevel { set { base.CompressionLevel = (global::Ionic.Zlib.CompressionLevel)value; } }
        public new Zip64Option EnableZip64 { set { base.EnableZip64 = (global::Ionic.Zip.Zip64Option)value; } }
    }

    public static class StreamUtils
    {
        public static void Copy(Stream from, Stream to, byte[] buffer)
        {
            int n;
            while ((n = from.Read(buffer, 0, buffer.Length)) > 0) to.Write(buffer, 0, n);
        }
    }
}
