/*
 * Wraps a device-driver session as a non-seekable Stream that carries RPC bytes for one named
 * channel. The constructor binds the session to the channel with a control request. Write then
 * collects bytes in a 512-byte buffer, and Flush sends them through WriteToDevice. Read serves
 * bytes from a second 512-byte buffer that it refills with single ReadFromDevice calls. Both
 * device helpers start an overlapped operation on the session and wait on it with EndIO, treating
 * a timeout or an abort event as failure. Written bytes reach the device only when the buffer
 * fills or Flush runs, so a caller must flush before reading a reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

using Agilent.Physics;
using NativeWrapper;

//Just a customize version of Cmmon Baseband HWControl RpcGen class
namespace HADS
{
	/// <summary>
	/// This class enables connection to the IO driver required for RPC.
	/// </summary>
	public class FeldsparWBDIFIoChannel : Stream
	{
		/// <summary>
		/// Size of each staging buffer. Write flushes whenever this many bytes are pending, and
		/// each refill in Read asks the device for at most this many.
		/// </summary>
		private const int m_BufferSize = 512;
		/// <summary>
		/// Values compared against EndIO results, matching the Win32 wait results. The code treats
		/// WAIT_OBJECT_0 as completion, WAIT_OBJECT_0 + 1 as the abort event firing, and
		/// WAIT_TIMEOUT as the wait running out.
		/// </summary>
		private const int WAIT_OBJECT_0 = 0;
		private const int WAIT_TIMEOUT = 258;
		
		string m_PathName;
		string m_ChannelName;
		/// <summary>
		/// Driver session opened for read and write in the constructor; Dispose and the finalizer
		/// release it, and Dispose also sets the field to null.
		/// </summary>
		IOSession m_Session;

		/// <summary>
		/// Pending outgoing bytes occupy m_WriteBuffer[0..m_WritePosition); the count never stays
		/// at 512, because Write flushes as soon as it reaches the buffer size.
		/// </summary>
		byte[] m_WriteBuffer;
		int m_WritePosition;
		int m_WriteTimeout;

		/// <summary>
		/// Received bytes not yet handed to a caller lie in
		/// m_ReadBuffer[m_ReadPosition..m_ReadEnd); when the two positions are equal, Read must go
		/// to the device.
		/// </summary>
		byte[] m_ReadBuffer;
		int m_ReadPosition;
		int m_ReadEnd;
		int m_ReadTimeout;

		public FeldsparWBDIFIoChannel(string pathName, string channelName)
		{
			m_PathName = pathName;
			m_ChannelName = channelName;

			// The channel name is sent as ASCII in a zero-filled 64-byte block; a name longer than
			// 64 bytes makes CopyTo throw before the session is opened.
			byte[] channelNameBytes = System.Text.Encoding.ASCII.GetBytes(channelName);
			byte[] writeBuf = new byte[64];
			channelNameBytes.CopyTo(writeBuf, 0);
			m_Session = new IOSession(m_PathName, FileAccess.ReadWrite, FileShare.ReadWrite, true);
			// Asks the driver to bind this session to the named channel; the output side is empty,
			// so only success or failure comes back.
			IOResult result = m_Session.BeginControl(
				NativeDefinitions.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_WBDIF_Bind,
				new SafePinnedObject(writeBuf, 0, 0),
				new SafePinnedObject(null, 0, 0),
				null);

			// A pending bind gets a timeout of 1000 in EndIO; on timeout the request is cancelled
			// and the constructor throws.
			if (result.IOPending)
			{
				const int timeout = 1000;
				int eioResult = m_Session.EndIO(result, null, timeout);
				if (eioResult == WAIT_TIMEOUT)
				{
					m_Session.CancelIO();
					throw new Exception("FeldsparWBDIFIoChannel: bind timed out");
				}

				uint numTransferred;
				if (!m_Session.GetResult(result, out numTransferred))
				{
					throw new Exception("FeldsparWBDIFIoChannel: failed to bind to channel");
				}
			}
			else
			{
				// A bind that completed at once still has its status checked through GetResult.
				uint numTransferred;
				if (!m_Session.GetResult(result, out numTransferred))
				{
					throw new Exception("FeldsparWBDIFIoChannel: failed to bind to channel");
				}
			}

			// The buffers and the default timeouts of 10 are set only after a successful bind.
			m_WriteBuffer = new byte[m_BufferSize];
			m_WritePosition = 0;
			m_WriteTimeout = 10;

			m_ReadBuffer = new byte[m_BufferSize];
			m_ReadPosition = m_ReadEnd = 0;
			m_ReadTimeout = 10;
		}

		/// <summary>
		/// Releases the session if Dispose was never called; because Dispose sets the field to
		/// null, the session is not disposed twice.
		/// </summary>
		~FeldsparWBDIFIoChannel()
		{
			if(m_Session != null)
			{
				m_Session.Dispose();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(m_Session != null)
			{
				m_Session.Dispose();
				m_Session = null;
			}
			base.Dispose (disposing);
		}

		#region inherited properties
		/// <summary>
		/// Position and Length throw because the channel is a flow of bytes with no seek point or
		/// known size, consistent with CanSeek returning false.
		/// </summary>
		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override long Length
		{
			get { throw new NotSupportedException(); }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanTimeout
		{
			get { return true;  }
		}

		/// <summary>
		/// Timeout handed to EndIO for each device write; it is read when Flush runs, so a change
		/// affects the next flush.
		/// </summary>
		public override int WriteTimeout
		{
			get
			{
				return m_WriteTimeout;
			}
			set
			{
				m_WriteTimeout = value;
			}
		}

		/// <summary>
		/// Timeout handed to EndIO for each refill of the read buffer; the RPC base class sets it
		/// to 200 after construction.
		/// </summary>
		public override int ReadTimeout
		{
			get
			{
				return m_ReadTimeout;
			}
			set
			{
				m_ReadTimeout = value;
			}
		}
		#endregion inherited properties

		#region inherited methods

		/// <summary>
		/// Copies the caller's bytes into the write buffer in chunks that fit the room left,
		/// flushing each time the buffer fills. For example, with 500 bytes pending and 30 written,
		/// 12 bytes fill the buffer and are sent, and the other 18 wait for the next flush. A
		/// length of zero does nothing.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int length)
		{
			int roomBytes = length;
			while(length > 0)
			{
				roomBytes = length;
				// Clamps the chunk to the space left so that Array.Copy never writes past the
				// 512-byte buffer.
				if(roomBytes + m_WritePosition > m_BufferSize)
				{
					roomBytes = m_BufferSize - m_WritePosition;
				}
				Array.Copy(buffer, offset, m_WriteBuffer, m_WritePosition, roomBytes);
				m_WritePosition += roomBytes;
				offset += roomBytes;

				if(m_WritePosition >= m_BufferSize)
				{
					Flush();
				}
				length -= roomBytes;
			}
		}

		/// <summary>
		/// Hands out buffered bytes first and refills from the device whenever the buffer empties
		/// and more are wanted. For example, asking for 10 bytes with 4 buffered copies the 4,
		/// refills, then copies 6 from the new data. It returns the number of bytes copied, which
		/// is less than length if a refill fails.
		/// </summary>
		public override int Read (byte[] buffer, int offset, int length)
		{
			int roomBytes = length;
			int totalBytesRead = 0;
			while(length > 0)
			{
				int unconsumedBytes = m_ReadEnd - m_ReadPosition;
				roomBytes = length;
				if(roomBytes > unconsumedBytes)
				{
					roomBytes = unconsumedBytes;
				}

				if(roomBytes > 0)
				{
					Array.Copy(m_ReadBuffer, m_ReadPosition, buffer, offset, roomBytes);
				}

				length -= roomBytes;
				m_ReadPosition += roomBytes;
				offset += roomBytes;
				totalBytesRead += roomBytes;

				// Refills only when everything buffered has been consumed. Because fill is false,
				// one device read is made, and its count, possibly under 512, becomes the new end.
				if(m_ReadPosition == m_ReadEnd && length > 0)
				{
					int numReturned;
					if(!ReadFromDevice(m_ReadBuffer, m_BufferSize, m_ReadTimeout, null, false, out numReturned))
					{
						// A failed refill ends the call with what has been copied so far; the read
						// positions stay equal, so the next Read goes to the device again.
						break;
					}
					
					m_ReadPosition = 0;
					m_ReadEnd = numReturned;
				}
			}
			return totalBytesRead;
		}

		public override void SetLength(long length)
		{
			throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Sends whatever is pending as one device write and resets the position so the next Write
		/// starts at the front of the buffer; with nothing pending, no device call is made.
		/// </summary>
		public override void Flush()
		{
			if(m_WritePosition > 0)
			{
				WriteToDevice(m_WriteBuffer, m_WritePosition, m_WriteTimeout, null);
				m_WritePosition = 0;
			}
		}
		#endregion inherited methods

		#region private methods

		/// <summary>
		/// Writes numBytes from the start of buffer, issuing further writes from the new offset
		/// until the driver has taken them all. With an abort handler, its event becomes an extra
		/// wait handle and is released on every return; an abort already signalled makes the call
		/// return false at once. Returns false on a driver error, an abort or a timeout, and
		/// cancels the pending I/O in the last two cases.
		/// </summary>
		private bool WriteToDevice(byte[] buffer, int numBytes, int timeOut, AbortHandler abortHandle)
		{
			int bytesRemaining = numBytes;
			int offset = 0;
			uint bytesTransferred = 0;

			List<System.Threading.WaitHandle> waitHandles = null;

			bool hrSet = false;
			if(abortHandle != null)
			{
				waitHandles = new List<System.Threading.WaitHandle>();
                waitHandles.Add(abortHandle.getAbortEvent(ref hrSet));
				if(hrSet)
				{
					abortHandle.releaseAbortEvent();
					return false;
				}
			}

			// A partial transfer moves offset forward and shrinks bytesRemaining, so the next
			// BeginWrite pins only the unsent tail.
			do
			{
				IOResult result = m_Session.BeginWrite(
					new SafePinnedObject(buffer, bytesRemaining, offset),
					(uint)bytesRemaining, null);
				if (result.IOPending)
				{
					int eioResult = m_Session.EndIO(result, waitHandles, timeOut);
					switch (eioResult)
					{
                        case WAIT_OBJECT_0:
							// normal completion
							if (result.ErrorCode != 0)
							{
								if(abortHandle != null)
								{
									abortHandle.releaseAbortEvent();
								}
								return false;
							}
							bytesTransferred = result.NumBytesTransferred;
							break;
                        case WAIT_OBJECT_0 + 1:
							// aborted
							m_Session.CancelIO();
							if(abortHandle != null)
							{
								abortHandle.releaseAbortEvent();
							}
							return false;

                        case WAIT_TIMEOUT:
							// the operation timed out
							m_Session.CancelIO();
							if(abortHandle != null)
							{
								abortHandle.releaseAbortEvent();
							}
							return false;

						default:
							break;
					}

					bytesRemaining -= (int)bytesTransferred;
					offset += (int)bytesTransferred;
				}
				else
				{
					bytesTransferred = result.NumBytesTransferred;
					bytesRemaining -= (int)bytesTransferred;
					offset += (int)bytesTransferred;
				}

			}
			while(bytesRemaining > 0);

			if(abortHandle != null)
			{
				abortHandle.releaseAbortEvent();
			}
			return true;
		}

		/// <summary>
		/// Reads up to numBytes into the start of buffer and reports the count in numReturned,
		/// which stays 0 on failure. With fill false, one read is made; with fill true, reads
		/// continue at the new offset until numBytes have arrived. Abort handling, timeouts and
		/// error returns work as in WriteToDevice.
		/// </summary>
		private bool ReadFromDevice(byte[] buffer, int numBytes, int timeOut, AbortHandler abortHandle, bool fill, out int numReturned)
		{
			int bytesRemaining = numBytes;
			int offset = 0;
			uint bytesTransferred = 0;

			List<System.Threading.WaitHandle> waitHandles = null;

			bool hrSet = false;
			numReturned = 0;

			if(abortHandle != null)
			{
				waitHandles = new List<System.Threading.WaitHandle>();
                waitHandles.Add(abortHandle.getAbortEvent(ref hrSet));
				if(hrSet)
				{
					abortHandle.releaseAbortEvent();
					return false;
				}
			}

			do
			{
				IOResult result = m_Session.BeginRead(
					new SafePinnedObject(buffer, bytesRemaining, offset),
					(uint)bytesRemaining, null);
				if (result.IOPending)
				{
					int eioResult = m_Session.EndIO(result, waitHandles, timeOut);
					switch (eioResult)
					{
                        case WAIT_OBJECT_0:
							// normal completion
							if (result.ErrorCode != 0)
							{
								if(abortHandle != null)
								{
									abortHandle.releaseAbortEvent();
								}
								return false;
							}
							bytesTransferred = result.NumBytesTransferred;
							break;
                        case WAIT_OBJECT_0 + 1:
							// aborted
							m_Session.CancelIO();
							if(abortHandle != null)
							{
								abortHandle.releaseAbortEvent();
							}
							return false;
                            
                        case WAIT_TIMEOUT:
							// the operation timed out
							m_Session.CancelIO();
							if(abortHandle != null)
							{
								abortHandle.releaseAbortEvent();
							}
							return false;

						default:
							break;
					}

					bytesRemaining -= (int)bytesTransferred;
					offset += (int)bytesTransferred;
				}
				else
				{
					bytesTransferred = result.NumBytesTransferred;
					bytesRemaining -= (int)bytesTransferred;
					offset += (int)bytesTransferred;
				}

			}
			while(fill && bytesRemaining > 0);

			if(abortHandle != null)
			{
				abortHandle.releaseAbortEvent();
			}
			// The offset equals the total transferred, because each read starts where the previous
			// one ended.
			numReturned = offset;
			return true;
		}
		#endregion private methods

	

	}
}
