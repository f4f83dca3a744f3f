using System;
using System.Net;
using System.Threading;
using System.IO;


//Just a customize version of Cmmon Baseband HWControl RpcGen class
namespace HADS
{
    /// <summary>
    /// FeldsparWBDIFRpcBase makes available all of the features of a Win2K and 
    /// WinXP RPC mechanism needed by the processes that run on tbe M68040 hardware.
    /// This class is the base for FeldsparWBDIFRpc which implements the rpcs.
    /// </summary>
    public class  FeldsparWBDIFRpcBase
    {
        /// <summary>
        /// Values are sent on the wire as 16-bit type codes, so their order must match the remote
        /// side.
        /// </summary>
        protected enum ArgumentType
        {
            IntType = 0,
            UIntType,
            StringType,
            PVoidType
        }

        protected int m_IoTimeout;
        protected bool m_TimedOut;
        protected object m_Lock;
        MemoryStream m_MemoryStream;
        BinaryWriter m_Writer;
        BinaryReader m_Reader;
        FeldsparWBDIFIoChannel m_Channel;



        public FeldsparWBDIFRpcBase(string pathName, string channelName)
        {
            m_Lock = new object();
            m_Channel = new FeldsparWBDIFIoChannel(pathName, channelName);
            m_MemoryStream = new MemoryStream();
            m_Writer = new BinaryWriter(m_Channel);
            m_Reader = new BinaryReader(m_Channel);
            // Reads give up after this many milliseconds without data, which Result reports as an
            // end of stream.
            m_Channel.ReadTimeout = 200;
        }

        #region public functions

        public bool TestConnection()
        {
            // Filled by the reply but only the success flag matters to the caller.
            byte[] resultBuf = new byte[1]; // dummy that we won't use
            m_IoTimeout = 10;
            FlushBuffer();
            Function(0, 1, 0);
            Arg(1);
            bool retVal = Result(resultBuf);
            m_IoTimeout = -1;
            return retVal;
        }
        #endregion

        #region protected functions

        /// <summary>
        /// begins construction of an RPC request
        /// </summary>
        /// <param name="which"></param>
        /// <param name="numArgs"></param>
        /// <param name="numReplies"></param>
        protected void Function(short which, int numArgs, int numReplies)
        {
            // Request layout: one command byte, then function id, argument count and reply count,
            // each 16 bits big-endian.
            const byte execute = 0;

            // Since this fuction indicates start of writes to device, obtain the lock.  This will 
            // be released on the call to Result()  Assumes all calls to Arg() will be made before the call to Result()
            Monitor.Enter(m_Lock);
            m_Writer.Write(execute);

            UInt16 tmpUint16 = (UInt16)(IPAddress.HostToNetworkOrder(which));
            m_Writer.Write(tmpUint16);
            tmpUint16 = (UInt16)(IPAddress.HostToNetworkOrder((short)numArgs));
            m_Writer.Write(tmpUint16);
            tmpUint16 = (UInt16)(IPAddress.HostToNetworkOrder((short)numReplies));
            m_Writer.Write(tmpUint16);
        }

        /// <summary>
        /// writes the type and length fields of an argument header to the memory
        /// stream
        /// </summary>
        /// <param name="argType"></param>
        /// <param name="length"></param>
        protected void AddArgHeader(ArgumentType argType, int length)
        {
            short shortValue = IPAddress.HostToNetworkOrder((short)argType);
            m_Writer.Write(shortValue);
            // Argument header is a 16-bit type followed by a 32-bit length, both big-endian; the
            // value follows.
            m_Writer.Write(IPAddress.HostToNetworkOrder((int)length));
        }

        protected void Arg(int value)
        {
            int tmpInt = IPAddress.HostToNetworkOrder(value);
            AddArgHeader(ArgumentType.IntType, sizeof(int));
            m_Writer.Write(tmpInt);
        }

        protected void Arg(uint value)
        {
            // NetworkToHostOrder performs the same byte swap as HostToNetworkOrder, so the value
            // is still sent big-endian.
            uint tmpUint = (uint)IPAddress.NetworkToHostOrder((int)value);
            AddArgHeader(ArgumentType.UIntType, sizeof(uint));
            m_Writer.Write(tmpUint);
        }

        /// <summary>
        /// Calls Flush on the RPC buffer interface
        /// </summary>
        protected void FlushBuffer()
        {
            // Writes from the BinaryWriter are held in the channel's 512-byte buffer until this
            // pushes them to the driver.
            m_Writer.Flush();   // Cause data to be written to the actual device driver
        }


        /// <summary>
        /// Called after building the RPC request method, sends the request to the
        /// target process and waits a defined time for the response.  If a timeout
        /// occurs, it throws an exception.
        /// </summary>
        protected bool Result(byte[] p)
        {
            ArgumentType type;
            uint size;
            bool retVal = true; // by default we return true (signalling we completed normally)
            // The request must reach the driver before any reply can be read.
            FlushBuffer();
            try
            {
                // The response should arrive in the same order as the requests
                ReadArgHeader(out type, out size);  // The data should be in the order of the xmlfile
                //    This order is the same as the Functional/OneWay order placed in the Test.x file by PhysicsServices
                Array.Copy(m_Reader.ReadBytes((int)size), p, size);
            }
            catch (EndOfStreamException)
            {
                retVal = false; // Whoops! we got an unexpected EOS, so let's pass an "abnormal completion" status to the caller
            }
            finally
            {
                // we obtained a lock in the Function() call, we must release it now that we're done so other processes can do RPC reads
                //  nobody else can talk on the wire
                Monitor.Exit(m_Lock);
            }
            return retVal;
        }

        /// <summary>
        /// Called after building the RPC request method, sends the request to the
        /// target process and waits a defined time for the response.  If a timeout
        /// occurs, it throws an exception.
        /// </summary>
        protected int Result()
        {
            // Send the RPC request
            int retVal;
            // Flush any data in the memory stream to the underlying device
            FlushBuffer();

            // The response should arrive in the same order as the requests
            ArgumentType type;
            uint size;
            try
            {
                ReadArgHeader(out type, out size);	// The data should be in the order of the xmlfile
                //    This order is the same as the Functional/OneWay order placed in the Test.x file by PhysicsServices
                retVal = m_Reader.ReadInt32();
            }
            finally
            {
                // Like the other Result overload, the lock is released even if the read throws.
                Monitor.Exit(m_Lock);
            }

            // The reply is a header plus one big-endian 32-bit value.
            return IPAddress.NetworkToHostOrder(retVal);
        }

        /// <summary>
        /// reads an argument header from the stream
        /// </summary>
        /// <param name="type"></param>
        /// <param name="size"></param>
        protected void ReadArgHeader(out ArgumentType type, out uint size)	
        {	
            UInt16 tmp = m_Reader.ReadUInt16();
            UInt32 tmp32 = m_Reader.ReadUInt32();
            type = (ArgumentType)IPAddress.NetworkToHostOrder((short)tmp);
            size = (uint)IPAddress.NetworkToHostOrder((int)tmp32);
        }

        /// <summary>
        /// Reads one reply value while the lock from Function is still held; Result must still be
        /// called afterwards to release it.
        /// </summary>
        protected void Reply(out int result)
        {
            // Flush any data in the memory stream to the underlying device
            FlushBuffer();
            ArgumentType type;
            uint size = 0;
            ReadArgHeader(out type, out size);	// The data should be in the order of the xmlfile
            //    This order is the same as the Functional/OneWay order placed in the Test.x file by PhysicsServices
            result = IPAddress.NetworkToHostOrder((int)(m_Reader.ReadUInt32()));
        }

        protected void Reply(byte[] buffer)
        {
            // Flush any data in the memory stream to the underlying device
            FlushBuffer();
            ArgumentType type;
            uint size;
            ReadArgHeader(out type, out size);	// The data should be in the order of the xmlfile
            //    This order is the same as the Functional/OneWay order placed in the Test.x file by PhysicsServices
            if (type != ArgumentType.PVoidType)
            {
                throw new ArgumentException("FeldsparWBDIFRpc.Reply: Argument type mismatch");
            }
            if (size > buffer.Length)
            {
                throw new ArgumentException("FeldsparWBDIFRpc.Reply: Argument buffer too small");
            }
            Array.Copy(m_Reader.ReadBytes((int)size), buffer, (int)size);
        }

        #endregion protected functions
    }
}
