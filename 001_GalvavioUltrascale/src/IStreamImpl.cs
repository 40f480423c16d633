/*
 * Adapts a .NET Stream to the COM IStream interface so native code can read, write, seek and size
 * it. Read, Write, Seek and SetSize forward to the wrapped stream, and Stat reports only its
 * length. Clone, Commit, CopyTo, LockRegion, Revert and UnlockRegion throw. The pos field holds
 * the absolute position returned by the last Seek; Read and Write do not change it.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;

namespace Galvavio.Ultrascale
{
    class IStreamImpl : IStream
    {
        /// <summary>
        /// These are the dwOrigin values a COM caller passes to Seek, which maps them in order to
        /// SeekOrigin Begin, Current and End.
        /// </summary>
        const int STREAM_SEEK_SET = 0;
        const int STREAM_SEEK_CUR = 1;
        const int STREAM_SEEK_END = 2;

        /// <summary>
        /// The caller supplies this stream, and no member here closes or disposes it.
        /// </summary>
        private System.IO.Stream netStream;
        private long pos;

        public IStreamImpl(System.IO.Stream netStream)
        {
            this.netStream = netStream;
            this.pos = 0;
        }
        public void Clone(out IStream ppstm)
        {
            throw new Exception("Clone: The method or operation is not implemented.");
        }

        public void Commit(int grfCommitFlags)
        {
            throw new Exception("Commit: The method or operation is not implemented.");
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            throw new Exception("CopyTo: The method or operation is not implemented.");
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new Exception("LockRegion: The method or operation is not implemented.");
        }

        /// <summary>
        /// pcbRead may be zero, in which case no count is written. Returning fewer bytes than cb
        /// tells the caller the end has been reached, so a wrapped stream that returns less than
        /// asked before its end is read again until cb bytes or the end.
        /// </summary>
        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int read = 0, n;
            // Loops because one Read on the wrapped stream may return fewer bytes than asked. For
            // example, with cb 10, a first Read of 4 and a second of 6 give read 10. A return of 0
            // ends the loop early at the stream's end.
            while (read < cb && (n = this.netStream.Read(pv, read, cb - read)) > 0)
                read += n;
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, read);
            }
        }

        public void Revert()
        {
            throw new Exception("Revert: The method or operation is not implemented.");
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // pos takes the value the wrapped stream returns, so it is absolute whatever the
            // origin. An unknown origin throws before plibNewPosition is touched.
            switch (dwOrigin)
            {
                case STREAM_SEEK_SET:
                    this.pos = this.netStream.Seek(dlibMove, System.IO.SeekOrigin.Begin);
                    break;
                case STREAM_SEEK_CUR:
                    this.pos = this.netStream.Seek(dlibMove, System.IO.SeekOrigin.Current);
                    break;
                case STREAM_SEEK_END:
                    this.pos = this.netStream.Seek(dlibMove, System.IO.SeekOrigin.End);
                    break;
                default:
                    throw new Exception("Invalid seek origin.");
            }
            // A zero pointer means the caller does not want the new position back.
            if (plibNewPosition != IntPtr.Zero)
            {
                Marshal.WriteInt64(plibNewPosition, this.pos);
            }
        }

        public void SetSize(long libNewSize)
        {
            this.netStream.SetLength(libNewSize);
        }

        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            // Only cbSize is filled. Every other STATSTG field keeps its default, and grfStatFlag
            // is not read.
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
            pstatstg.cbSize = this.netStream.Length;
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new Exception("UnlockRegion: The method or operation is not implemented.");
        }


        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            // All cb bytes are written from index 0 in one call, and cb is reported as written. If
            // the wrapped Write throws, pcbWritten is left unwritten.
            this.netStream.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbWritten, cb);
            }
        }
    }
}
