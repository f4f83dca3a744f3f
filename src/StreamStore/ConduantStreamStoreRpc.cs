/*
 * Calls remote stream store procedures over the "StreamStoreRpc" channel. Each method starts a
 * request with Function, adds its arguments, reads any reply values, and ends with Result, which
 * releases the lock Function took and returns the remote status or value.
 */
namespace HADS.StreamStore
{
	/// <summary>
	/// Stream Store mmap access class
	/// </summary>
	public class ConduantStreamStoreRpc : FeldsparWBDIFRpcBase
	{
		
		/// <summary>
		/// Procedure numbers sent through Function; member order sets the values, so new members go
		/// at the end.
		/// </summary>
		enum Cmds
		{
			// Start counting procedures at 1
			XlrOpen = 1,
			XlrGetBaseAddr,
			XlrGetBaseRange,
			XlrGetWindowAddr,
			XLRGetUserDirLength,
			XLRGetUserDir
		};		



		public ConduantStreamStoreRpc(string pathName) : base(pathName, "StreamStoreRpc")
		{}		

		
		public  bool XLROpen(uint devIndex, out SSHandle XlrHandle)
		{
			Function((short) Cmds.XlrOpen, 1, 1);
			Arg(devIndex);           		
			int handle;
			// The handle reply is read before the status that Result reads, matching the order in
			// which the values arrive.
			Reply(out handle);
			
			int retVal = Result();    
			XlrHandle = handle;
			// A status of 0 means success.
			return (retVal == 0) ? true : false;
		}		

		
		public uint XLRGetBaseAddr(SSHandle XlrHandle)
		{
			int tmpHandle = (int)XlrHandle;
			Function((short) Cmds.XlrGetBaseAddr, 1, 0);
			Arg(tmpHandle);
			// Result's int is reinterpreted as uint, so large addresses keep their bits.
			uint reply = (uint) Result();
			return reply;
		}

		public uint XLRGetBaseRange(SSHandle XlrHandle)
		{
			int tmpHandle = (int)XlrHandle;
			Function((short) Cmds.XlrGetBaseRange, 1, 0);
			Arg(tmpHandle);
			uint reply = (uint) Result();
			return reply;
		}

		public uint XLRGetWindowAddr(SSHandle XlrHandle)
		{
			int tmpHandle = (int)XlrHandle;
			Function((short) Cmds.XlrGetWindowAddr, 1, 0);
			Arg(tmpHandle);
			uint reply = (uint) Result();
			return reply;
		}

		public uint XLRGetUserDirLength(SSHandle XlrHandle)
		{
			int tmpHandle = (int)XlrHandle;
			Function((short) Cmds.XLRGetUserDirLength, 1, 0);
			Arg(tmpHandle);
			uint reply = (uint) Result();    
			return reply;
		}

		public bool XLRGetUserDir(SSHandle XlrHandle, uint length, uint offset, byte[] buffer)
		{		
			int tmpHandle = (int)XlrHandle;
		
			Function((short) Cmds.XLRGetUserDir, 3, 1);
			Arg(tmpHandle);           		
			Arg(length);           		
			Arg(offset);           		

			// The buffer must hold the whole reply, or Reply throws.
			Reply(buffer);
			int retVal = Result();
			return retVal == 0 ? true : false;
		}
	}
}
