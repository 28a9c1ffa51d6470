// Stand-in for ComponentAce's zlib (ComponentAce.Compression.Libs.zlib), which is not served on
// NuGet. ZOutputStream writes a zlib stream (RFC 1950: header, deflate data, Adler-32) by handing
// on to SharpZipLib's DeflaterOutputStream at the level given.
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace ComponentAce.Compression.Libs.zlib
{
    public class ZOutputStream : Stream
    {
        private readonly Stream m_Out;
        private readonly DeflaterOutputStream m_Deflater;

        public ZOutputStream(Stream a_Out, int a_iLevel)
        {
            m_Out = a_Out;
            m_Deflater = new DeflaterOutputStream(a_Out, new Deflater(a_iLevel));
        }

        /// <summary>Writes the last deflate block and the Adler-32 checksum.</summary>
        public void finish()
        {
            m_Deflater.Finish();
        }

        public override void Write(byte[] a_Buffer, int a_iOffset, int a_iCount)
        {
            m_Deflater.Write(a_Buffer, a_iOffset, a_iCount);
        }

        /// <summary>Flushes the target stream only, as the original does; data still in the
        /// compressor is written by finish.</summary>
        public override void Flush()
        {
            m_Out.Flush();
        }

        protected override void Dispose(bool a_bDisposing)
        {
            if (a_bDisposing)
            {
                m_Deflater.Dispose();
            }
            base.Dispose(a_bDisposing);
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override int Read(byte[] a_Buffer, int a_iOffset, int a_iCount) { throw new NotSupportedException(); }
        public override long Seek(long a_lOffset, SeekOrigin a_Origin) { throw new NotSupportedException(); }
        public override void SetLength(long a_lValue) { throw new NotSupportedException(); }
    }
}
