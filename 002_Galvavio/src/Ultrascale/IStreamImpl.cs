/*
 * Adapts a .NET Stream to the COM IStream interface so MSXML can load from and write to managed
 * streams. Read, Write, Seek, SetSize and Stat forward to the wrapped stream, and the other
 * members throw. A position counter is kept beside the stream: Read advances it and Seek replaces
 * it, while Write leaves it as it is. Counts go back to the COM caller through optional unmanaged
 * pointers, which are skipped when null.
 */
using System;
using MSXML2;
using System.IO;
using System.Runtime.InteropServices;

namespace Galvavio.Ultrascale
{
	/// <summary>
	/// Implements UCOMIStream, completely wrapping a .NET stream.
	/// </summary>
	internal class IStreamImpl : UCOMIStream
	{
		/// <summary>
		/// These match the COM seek origins passed in dwOrigin, which Seek maps to SeekOrigin.
		/// </summary>
		private const int STREAM_SEEK_SET = 0;
		private const int STREAM_SEEK_CUR = 1;
		private const int STREAM_SEEK_END = 2;

		private Stream netStream;
		/// <summary>
		/// Read adds the bytes it returned, and Seek overwrites this with the position the stream
		/// reports.
		/// </summary>
		private long pos;
		public IStreamImpl(Stream netStream)
		{
			this.netStream = netStream;
			this.pos = 0;
		}

		#region UCOMIStream Members

		public void Clone(out UCOMIStream ppstm)
		{
			throw new Exception("Clone: The method or operation is not implemented.");
		}

		public void Commit(int grfCommitFlags)
		{
			throw new Exception("Commit: The method or operation is not implemented.");
		}

		public void CopyTo(UCOMIStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
		{
			throw new Exception("CopyTo: The method or operation is not implemented.");
		}

		public void LockRegion(long libOffset, long cb, int dwLockType)
		{
			throw new Exception("LockRegion: The method or operation is not implemented.");
		}

		public void Read(byte[] pv, int cb, IntPtr pcbRead)
		{
			// Fewer bytes than cb means the end, so a stream that returns less before its end is
			// read again.
			int n = 0, read;
			while (n < cb && (read = netStream.Read(pv, n, cb - n)) > 0)
				n += read;
			pos += n;

			// pcbRead is optional; when it is given, the real count goes back, so 3 bytes left
			// against a request of 10 reports 3.
			if (pcbRead != IntPtr.Zero)
			{
				Marshal.WriteInt32(pcbRead, n);
			}
		}

		public void Revert()
		{
			throw new Exception("Revert: The method or operation is not implemented.");
		}

		public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
		{
			switch (dwOrigin)
			{
				case STREAM_SEEK_SET:
					pos = netStream.Seek(dlibMove, SeekOrigin.Begin);
					break;
				case STREAM_SEEK_CUR:
					pos = netStream.Seek(dlibMove, SeekOrigin.Current);
					break;
				case STREAM_SEEK_END:
					pos = netStream.Seek(dlibMove, SeekOrigin.End);
					break;
				default:
					// Any origin outside 0 to 2 throws before the position is touched.
					throw new Exception("Invalid seek origin.");
			}

			if (plibNewPosition != IntPtr.Zero)
			{
				// Written as 64 bits because IStream positions are 64-bit offsets.
				Marshal.WriteInt64(plibNewPosition, pos);
			}
		}

		public void SetSize(long libNewSize)
		{
			netStream.SetLength(libNewSize);
		}

		public void Stat(out System.Runtime.InteropServices.STATSTG pstatstg, int grfStatFlag)
		{
			pstatstg = new System.Runtime.InteropServices.STATSTG();
			// Just the size is set; grfStatFlag is not consulted.
			pstatstg.cbSize = netStream.Length;
		}

		public void UnlockRegion(long libOffset, long cb, int dwLockType)
		{
			throw new Exception("UnlockRegion: The method or operation is not implemented.");
		}

		public void Write(byte[] pv, int cb, IntPtr pcbWritten)
		{
			// All cb bytes are written in one call, and cb is reported as the count without being
			// measured.
			netStream.Write(pv, 0, cb);

			if (pcbWritten != IntPtr.Zero)
			{
				Marshal.WriteInt32(pcbWritten, cb);
			}
		}

		#endregion
	}
}
