/*
 * Runs shell commands on a board reached through a non-transparent bridge device and turns their
 * replies into .NET values. SendCommand writes "open <command>" on the shared shell channel, reads
 * back the name of a per-command channel, opens it, and readReply gathers the command's output and
 * exit status before the channel is disposed. The capture-memory, FPGA-image and clock members
 * build command lines on top of SendCommand and parse the text it returns. Bind must run first,
 * because it creates devInfo and the shell channel, and the first instance to bind also starts a
 * background thread that copies board syslog records into the Windows event log. Version, FPGA
 * revision and temperature come from the receiver API wrapper that ReBind looks up, and DifType
 * lives in the first byte of an ID EEPROM record.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.Interfaces10;
using Agilent.SAPhysics.Interfaces19;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    /// <summary>
    /// Every instance shares the static instanceCount, so only the first instance bound gets a
    /// logChannel and a relay thread; later instances keep logChannel null.
    /// </summary>
    public class FeldsparWBDIFUtil : LogicalMeasHW
    {
        /// <summary>
        /// Created in Bind; every channel open, read, write and control call in this class goes
        /// through it.
        /// </summary>
        private ManagedNonTransparentBridgeDeviceInfo devInfo;
        /// <summary>
        /// Carries only the short "open ..." requests and the one-line replies that name each
        /// per-command channel.
        /// </summary>
        private ManagedNonTransparentBridgeDeviceInfo.NonTransparentBridgeChannel shellChannel;
        /// <summary>
        /// Opened only by the first instance to bind; SyslogRelay does nothing while it is null.
        /// </summary>
        private ManagedNonTransparentBridgeDeviceInfo.NonTransparentBridgeChannel logChannel;
        /// <summary>
        /// Bind raises it from 0 to 1 here, and it is never lowered in this class.
        /// </summary>
        public static int instanceCount = 0;
        public string DeviceName;

        /// <summary>
        /// Holds a 4-byte record whose first byte encodes DifType.
        /// </summary>
        public ManagedEepromLatch IdEeprom;
        /// <summary>
        /// Set by ReBind; it stays null when the hardware manager returns nothing or an object of
        /// another type, and the API-based members then return 0.0 or leave their StringBuilder
        /// unchanged.
        /// </summary>
        private ReceiverApiWrapper m_ReceiverApi = null;
        /// <summary>
        /// Runs SyslogRelay in the background so it does not keep the process alive.
        /// </summary>
        private Thread m_logThread;

        #region Backus Control Methods

        #region Api Revision Methods
        public void getApiRev(StringBuilder version)
        {
            if (m_ReceiverApi != null)
            {
                System.Reflection.Assembly info = System.Reflection.Assembly.GetAssembly(m_ReceiverApi.ReceiverApi.GetType());

                version.AppendFormat("{0}.{1}.{2}", info.GetName().Version.Major.ToString(),
                                                    info.GetName().Version.Minor.ToString(),
                                                    info.GetName().Version.Build.ToString());
                version.AppendFormat(".{0}", info.GetName().Version.Revision.ToString());
            }
        }

        /// <summary>
        /// Inserts at index 0, so the FPGA version ends up ahead of any text already in version.
        /// </summary>
        public void getFpgaRev(StringBuilder version)
        {
            if (m_ReceiverApi != null)
                version.Insert(0, m_ReceiverApi.ReceiverApi.RxFpga.Version.Read());
        }

        /// <summary>
        /// Runs readDimm on the board and parses its reply. For a reply of "4096MB\n" the newline
        /// and "MB" are removed and 4096 * 1048576 = 4294967296 bytes is returned. A reply of
        /// "123\n" with no MB suffix keeps multFactor at 1 and yields 123.
        /// </summary>
        public ulong CaptureMemorySize
        {
            get
            {

                StringBuilder output = new StringBuilder();
                StringBuilder error = new StringBuilder();
                ulong sizeMB;
                // The Feldspar operates in binary, 1MB = 1024^2 = 1048576 bytes
                ulong multFactor = 1;

                output.Append("/flash/opt/feldspar/bin/readDimm -a 82");

                // The exit status is ignored, so a failed command shows up only as a reply that
                // cannot be parsed and is handled by the catch.
                SendCommand(output.ToString(), error, 50000);
                try
                {
                    string reply = error.ToString();
                    // Assumes the reply ends with one newline; an empty reply makes Remove throw
                    // and lands in the catch.
                    reply = reply.Remove(reply.Length - 1, 1); // remove the new line char
                    if (reply.EndsWith("MB"))
                    {
                        // Replace strips every "MB" in the text, not only the suffix.
                        reply = reply.Replace("MB", "");
                        multFactor = 1048576;
                    }
                    sizeMB = UInt64.Parse(reply);
                }
                catch
                {
                    // Any failure yields 2048 MB, i.e. 2048 * 1048576 bytes.
                    multFactor = 1048576;
                    sizeMB = 2048;
                }
                return sizeMB * multFactor;
            }
        }
        #endregion

        #region Fpga related calls
        /// <summary>
        /// Returns the number the board prints for "receiverControl -c". A non-zero status or a
        /// reply that Int32.Parse rejects gives 0; a trailing newline is accepted because Parse
        /// allows surrounding white space.
        /// </summary>
        public uint getCurrentFpgaImage()
        {

            StringBuilder output = new StringBuilder();
            StringBuilder error = new StringBuilder();
            int status;
            int imageNumber = 0;
            output.Append("/flash/opt/feldspar/bin/receiverControl -c");

            status = SendCommand(output.ToString(), error, 10000);
            if (status == 0)
            {
                try
                {
                    imageNumber = Int32.Parse(error.ToString());
                }
                catch { }
            }

            return (uint)imageNumber;
        }


        /// <summary>
        /// Each reply line after the first one, which is skipped, becomes a Hashtable when it
        /// splits into exactly five tab-separated fields. Lines with any other field count are
        /// ignored, and an exception stops parsing but keeps the entries already added.
        /// </summary>
        public ArrayList getInstalledFpgaImages()
        {
            StringBuilder output = new StringBuilder();
            StringBuilder error = new StringBuilder();
            ArrayList retVal = new ArrayList();

            output.Append("/flash/opt/feldspar/bin/progImageFlash -L");
            int status = SendCommand(output.ToString(), error, 10000);
            if (status == 0)
            {
                try
                {
                    string[] lines = error.ToString().Split("\n".ToCharArray());
                    for (int ct = 1; ct < lines.Length; ct++)
                    {
                        string[] fullLine = lines[ct].Split("\t".ToCharArray());
                        if (fullLine.Length == 5)
                        {
                            Hashtable imageData = new Hashtable();
                            // The image number is taken as the single first character, and the
                            // design name as everything from the fourth character on. A first
                            // field of "7--Alpha" gives "7" and "Alpha", while a first field
                            // shorter than three characters throws and ends the loop.
                            imageData.Add("ImageNumber", fullLine[0].Substring(0, 1));
                            imageData.Add("DesignName", fullLine[0].Substring(3));
                            imageData.Add("PartName", fullLine[1]);
                            imageData.Add("BuildDate", fullLine[2]);
                            imageData.Add("ImageName", fullLine[3]);
                            imageData.Add("InstallDate", fullLine[4]);
                            retVal.Add(imageData);
                        }
                    }
                }
                catch { }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the SendCommand result: -1 when the transport or reply handling failed,
        /// otherwise the exit status of receiverControl.
        /// </summary>
        public int loadFpgaImage(uint imageNumber)
        {

            StringBuilder output = new StringBuilder();
            StringBuilder error = new StringBuilder();
            output.Append("/flash/opt/feldspar/bin/receiverControl -p ").Append(imageNumber.ToString());

            int retVal = SendCommand(output.ToString(), error, 10000);
            return retVal;
        }
        #endregion

        /// <summary>
        /// Encodes the type as the first byte of a 4-byte EEPROM record. The comparison is
        /// case-sensitive, and any value other than "Primary" or "Secondary" writes four zero
        /// bytes, which the getter reads back as "Unknown".
        /// </summary>
        public string DifType
        {
            set
            {
                byte[] buffer = new byte[4];

                if (value.Equals("Primary"))
                    buffer[0] = Convert.ToByte('P');
                else if (value.Equals("Secondary"))
                    buffer[0] = Convert.ToByte('S');

                IdEeprom.Set(buffer.Length, buffer);

            }
            get
            {
                byte[] buffer = new byte[4];

                // "Unknown" is also returned when the EEPROM read reports failure.
                if (IdEeprom.Get(buffer.Length, buffer))
                {
                    if (buffer[0] == Convert.ToByte('P'))
                        return "Primary";
                    else if (buffer[0] == Convert.ToByte('S'))
                        return "Secondary";
                }

                return "Unknown";
            }
        }

        /// <summary>
        /// Reads the 14-word status block and converts the word at index 13 with
        /// Feldspar.ComputeTemperature. With no receiver API it returns 0.0, which looks the same
        /// as a real reading of 0.
        /// </summary>
        public double FeldsparTemperature
        {
            get
            {
                double temperature = 0.0d;
                if (m_ReceiverApi != null)
                {
                    int [] statusParams = new int [14];
                    m_ReceiverApi.ReceiverApi.Feldspar.ReadStatus( statusParams );
                    Int32 TempAdcValue = statusParams[13];
                    temperature = Feldspar.ComputeTemperature(TempAdcValue);
                }

                return temperature;
            }
        }
        #endregion //End of Backus Control Methods

        #region Bind related methods
        /// <summary>
        /// The EEPROM is bound, then the receiver API is fetched, then the device is opened by
        /// DeviceName and HardwareSuffix and the shell channel is created. Commands work only after
        /// this point.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            IdEeprom.Bind(hwMgr);

            ReBind(hwMgr);

            devInfo = new ManagedNonTransparentBridgeDeviceInfo(DeviceName, HardwareSuffix);
            shellChannel = devInfo.OpenNewChannel("hostShell-control");

            // The first instance to pass this check claims the syslog relay by raising
            // instanceCount.
            if (instanceCount == 0)
            {
                instanceCount++;
                logChannel = devInfo.OpenNewChannel("syslog-relay");
                m_logThread = new Thread(new ThreadStart(SyslogRelay));
                m_logThread.Priority = ThreadPriority.BelowNormal;
                // The relay thread gets a fixed en-US culture, independent of the host's settings.
                m_logThread.CurrentCulture = new CultureInfo("en-US");
                m_logThread.Name = "FeldsparWBDIFSyslogRelay";
                m_logThread.IsBackground = true;
                m_logThread.Start();
            }
        }

        /// <summary>
        /// Only refreshes m_ReceiverApi, and it returns false whatever the lookup found.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_ReceiverApi = hwMgr.GetHardware("FeldsparWBDIFReceiverApiWrapper") as ReceiverApiWrapper; //Receiver API

            return (false);

        }

        /// <summary>
        /// Sets the board clock to host local time as "date -s Y.M.D-H:M". Fields are not
        /// zero-padded, so minute 5 is sent as "5", and seconds are dropped. The short 100 ms reply
        /// timeout and the ignored status mean a failure goes unnoticed.
        /// </summary>
        public override void Init()
        {
            DateTime dateTime = System.DateTime.Now;

            StringBuilder command = new StringBuilder();
            StringBuilder reply = new StringBuilder();

            command.Append("date -s ");
            command.Append(dateTime.Year.ToString()).Append(".");
            command.Append(dateTime.Month.ToString()).Append(".");
            command.Append(dateTime.Day.ToString()).Append("-");
            command.Append(dateTime.Hour.ToString()).Append(":");
            command.Append(dateTime.Minute.ToString());
            SendCommand(command.ToString(), reply, 100);
        }
        #endregion

        #region Shell send commands
        //Assuming this is for sending a single command as a string.
        public int SendCommand(string command, StringBuilder reply, int timeout)
        {
            // Opened from the board's reply and disposed in finally on every exit path.
            ManagedNonTransparentBridgeDeviceInfo.NonTransparentBridgeChannel shellCommandChannel = null;
            int i, status = 0;
            // This 128-byte buffer holds the request and is then reused for the reply line.
            sbyte[] buffer = new sbyte[128];
            uint numRead = 0;

            try
            {
                // Builds "open <command>\n\0", truncating each char to one byte. The byte count
                // includes the newline but not the terminator, so "ls" sends 5 + 2 + 1 = 8 bytes.
                System.Buffer.BlockCopy(System.Text.Encoding.UTF8.GetBytes("open "), 0, buffer, 0, 5);
                for (i = 0; i < command.Length; i++)
                    buffer[i + 5] = (sbyte)command[i];
                buffer[command.Length + 5] = (sbyte)'\n';
                buffer[command.Length + 6] = (sbyte)'\0';
                int numToWrite = command.Length + 6;

                if (!devInfo.WriteToDevice(shellChannel, buffer, numToWrite, 1000, IntPtr.Zero))
                    return -1;

                // The board answers with one line naming the channel for this command. Replacing
                // its newline with a terminator makes the name end there when it is passed to
                // OpenNewChannel.
                if (!readLine(shellChannel, ref buffer, 128, 1000, out numRead))
                    return -1;
                if ((numRead > 0) && (buffer[numRead - 1] == '\n'))
                    buffer[numRead - 1] = (sbyte)'\0';

                shellCommandChannel = devInfo.OpenNewChannel(buffer);

                // readReply appends the command's output to reply and stores its exit status in
                // status. A timeout or read failure gives -1.
                if (!readReply(shellCommandChannel, reply, timeout, ref status))
                    return -1;
            }
            catch
            {
                // An exception anywhere, including in building the buffer, also gives -1, which
                // callers cannot tell apart from a command that exited with -1.
                return -1;
            }
            finally
            {
                if (shellCommandChannel != null)
                    shellCommandChannel.Dispose();
            }

            return status;
        }

        /// <summary>
        /// Copies a local file to RemoteFileName on the board by running "dd of=&lt;name&gt;" over
        /// a per-command channel and streaming the file in 512-byte blocks. Returns false on any
        /// failure, a reply that does not complete, or a non-zero exit status of the board's dd.
        /// </summary>
        public bool SendFile(string LocalFileName, string RemoteFileName)
        {
            ManagedNonTransparentBridgeDeviceInfo.NonTransparentBridgeChannel shellCommandChannel = null;
            // This buffer is later reused for the 512-byte blocks read from the local file.
            sbyte[] nulString = new sbyte[512];
            int i;
            uint numRead = 0;
            int status = 0;

            for (i = 0; i < LocalFileName.Length; i++)
                nulString[i] = (sbyte)(LocalFileName[i]);
            nulString[LocalFileName.Length] = (sbyte)'\0';

            // The local file is opened read-only with no sharing for the whole transfer.
            using (NativeWrapper.IOSession ioSess = new NativeWrapper.IOSession(LocalFileName, System.IO.FileAccess.Read, System.IO.FileShare.None, false))
            {
                sbyte[] buffer = new sbyte[512];

                // "open dd of=" is 11 bytes, so the write count is the name length + 12, covering
                // the newline but not the terminator.
                System.Buffer.BlockCopy(System.Text.Encoding.UTF8.GetBytes("open dd of="), 0, buffer, 0, 11);
                for (i = 0; i < RemoteFileName.Length; i++)
                    buffer[i + 11] = (sbyte)RemoteFileName[i];
                buffer[RemoteFileName.Length + 11] = (sbyte)'\n';
                buffer[RemoteFileName.Length + 12] = (sbyte)'\0';
                int numToWrite = RemoteFileName.Length + 12;

                try
                {
                    if (!devInfo.WriteToDevice(shellChannel, buffer, numToWrite, 1000, IntPtr.Zero))
                        return false;

                    // The reply line naming the data channel is read into the same buffer, and at
                    // most 128 bytes are read.
                    if (!readLine(shellChannel, ref buffer, 128, 1000, out numRead))
                        return false;
                    if ((numRead > 0) && (buffer[numRead - 1] == '\n'))
                        buffer[numRead - 1] = (sbyte)'\0';

                    shellCommandChannel = devInfo.OpenNewChannel(buffer);

                    while (true)
                    {
                        // Each pass reads up to 512 bytes. A read that does not complete aborts
                        // the transfer, and zero bytes marks end of file and leaves the loop.
                        NativeWrapper.IOResult result = ioSess.Read(new NativeWrapper.SafePinnedObject(nulString, 0, 0), 512);
                        numRead = result.NumBytesTransferred;

                        if (!result.IsCompleted)
                        {
                            shellCommandChannel.Dispose();
                            return false;
                        }
                        else if (numRead != 0)
                        {
                            if (!devInfo.WriteToDevice(shellCommandChannel, nulString, (int)numRead, 1000, IntPtr.Zero))
                            {
                                shellCommandChannel.Dispose();
                                return false;
                            }
                        }
                        else
                            break;
                    }

                    // Sent after the last data block and before waiting for dd's reply.
                    devInfo.WriteIobToDevice(shellCommandChannel, 1, 100);

                    StringBuilder reply = new StringBuilder();

                    // Success needs both a complete reply within 100000 ms and an exit status of
                    // 0.
                    if (!readReply(shellCommandChannel, reply, 100000, ref status) || status != 0)
                        return false;
                }
                catch
                {
                    return false;
                }
                finally
                {
                    if (shellCommandChannel != null)
                        shellCommandChannel.Dispose();
                }
            }
            return true;
        }
        #endregion

        #region Channels related calls and methods
        /// <summary>
        /// Reads one byte per device call until a newline arrives or maxLen bytes are read, and
        /// adds a terminator when there is room. For "ch5\n", numRead is 4 and buffer[4] is 0. If
        /// maxLen bytes arrive without a newline, no terminator is written and true is still
        /// returned.
        /// </summary>
        private bool readLine(ManagedNonTransparentBridgeDeviceInfo.NonTransparentBridgeChannel channel, ref sbyte[] buffer, uint maxLen, int timeOut, out uint numRead)
        {
            sbyte[] localBuffer = new sbyte[1];
            numRead = 0;

            while (numRead < maxLen)
            {
                try
                {
                    if (!devInfo.ReadFromDevice(channel, localBuffer, 1, timeOut, IntPtr.Zero, true))
                        return false;
                }
                catch { return false; }
                buffer[numRead] = localBuffer[0];
                numRead++;

                if (buffer[numRead - 1] == '\n')
                    break;
            }
            if (numRead < maxLen)
                buffer[numRead] = (sbyte)'\0';
            return true;
        }

        /// <summary>
        /// Asks the driver for the count of bytes still waiting on the channel; the count comes
        /// back in a single 4-byte word.
        /// </summary>
        private bool GetNumToRead(ManagedNonTransparentBridgeDeviceInfo.NonTransparentBridgeChannel channel, int timeOut, out uint numToRead)
        {
            uint[] retVal = new uint[1];
            uint numB = 0;
            bool ret = devInfo.DeviceControl(channel,
                                             NativeDefinitions.DeviceDriverControlCodes.Feldspar_Wbdif_Ioctrl_Num_Read,
                                             null,
                                             0,
                                             retVal,
                                             4,
                                             ref numB,
                                             timeOut,
                                             IntPtr.Zero);
            if (!ret)
            {
                numToRead = 0;
                return false;
            }

            numToRead = retVal[0];
            return true;
        }

        /// <summary>
        /// Starts an asynchronous driver request that completes with the command's exit status, and
        /// reads output in 512-byte blocks alongside it. completedSynch becomes true once the
        /// status is known. From then on, reading continues only while GetNumToRead reports pending
        /// bytes, so output queued before the exit is still collected.
        /// </summary>
        private bool readReply(ManagedNonTransparentBridgeDeviceInfo.NonTransparentBridgeChannel channel, StringBuilder reply, int timeOut, ref int returnStatus)
        {

            // The object passed as the control output buffer is the one unboxed into returnStatus
            // once the control completes.
            object status = 0;
            uint numToRead = 0, cnt;
            bool up = false, completedSynch = false;
            uint anInt = 0;
            bool ok, asyncRead = false;
            NativeWrapper.IOResult readResult = null;
            sbyte[] buffer = new sbyte[512];
            NativeWrapper.OverlapInfo<sbyte> readOverlap = new NativeWrapper.OverlapInfo<sbyte>();

            List<System.Threading.WaitHandle> handleList = new List<System.Threading.WaitHandle>();
            NativeWrapper.IOSession ioStream = new NativeWrapper.IOSession(channel.Fd(), true);

            NativeWrapper.IOResult control = ioStream.BeginControl(NativeDefinitions.DeviceDriverControlCodes.Feldspar_Wbdif_Ioctrl_Get_Iob_Message,
                                                                    new NativeWrapper.SafePinnedObject(null, 0, 0),
                                                                    new NativeWrapper.SafePinnedObject(status, 0, 0), null);
            // EndIO result 0 is taken as the read finishing and 1 as this control finishing.
            handleList.Add(control.AsyncWaitHandle);

            // The status is already available, so the pending byte count alone decides how much
            // output is left to read.
            if (control.CompletedSynchronously)
            {
                completedSynch = true;
                if (!GetNumToRead(channel, timeOut, out numToRead))
                    return false;
            }
            else if (!control.IOPending)
                throw new Exception("FeldsparWBIFUtil:readReply: control.IOPending");

            uint numRead;
            while (!completedSynch || (numToRead > 0))
            {
                if (!asyncRead)
                {
                    readOverlap.ClearOverlap();
                    readResult = ioStream.BeginRead(new NativeWrapper.SafePinnedObject(buffer, 0, 0), 512, readOverlap);

                    // A read that completes at once is appended and the loop restarts without
                    // waiting.
                    if (readResult.CompletedSynchronously)
                    {

                        numRead = readResult.NumBytesTransferred;
                        reply.Append(System.Text.Encoding.ASCII.GetString((byte[])(object)buffer, 0, (int)numRead));

                        if (completedSynch && !GetNumToRead(channel, timeOut, out numToRead))
                            return false;

                        continue;
                    }

                    asyncRead = true;
                    if (!readResult.IOPending)
                        throw new Exception("FeldsparWBIFUtil:readReply: readResult.IOPending");
                }

                // Blocks for up to timeOut ms on the outstanding read and, until it completes, on
                // the status control.
                int whereOp = ioStream.EndIO(readResult, handleList, timeOut);

                switch (whereOp)
                {
                    case 0:
                        asyncRead = false;
                        numRead = 0;
                        ok = ioStream.GetResult(readResult, out numRead);

                        if (!ok)
                            throw new Exception("FeldsparWBIFUtil:readReply: readResult io.GetResult");

                        reply.Append(System.Text.Encoding.ASCII.GetString((byte[])(object)buffer, 0, (int)numRead));

                        if (completedSynch && !GetNumToRead(channel, timeOut, out numToRead))
                            return false;
                        break;
                    case 1:
                        ok = ioStream.GetResult(control, out anInt);

                        if (!ok)
                            throw new Exception("FeldsparWBIFUtil:readReply: control io.GetResult");

                        returnStatus = (int)status;

                        // Removing the handle keeps later waits from returning the already
                        // completed control.
                        handleList.Remove(control.AsyncWaitHandle);

                        completedSynch = true;

                        if (!GetNumToRead(channel, timeOut, out numToRead))
                            return false;

                        // No output is queued but a read is still outstanding, so the thread
                        // yields and takes whatever that read got. Pending and incomplete errors
                        // are tolerated, and the read is then left outstanding.
                        if (numToRead == 0 && asyncRead)
                        {
                            Thread.Yield();
                            numRead = 0;
                            ok = ioStream.GetResult(readResult, out numRead);

                            if (!ok)
                            {
                                int lastErr = ioStream.GetLastError();
                                if (lastErr != (int)NativeDefinitions.Win32ApiConstants.Error_Io_Pending &&
                                    lastErr != (int)NativeDefinitions.Win32ApiConstants.Error_Io_Incomplete)
                                    throw new Exception("FeldsparWBIFUtil:readReply: DeviceIoControl readResult io.GetResult");
                            }
                            else
                                reply.Append(System.Text.Encoding.ASCII.GetString((byte[])(object)buffer, 0, (int)numRead));
                        }
                        completedSynch = true;
                        break;
                    // Cancels the outstanding I/O and returns false with returnStatus unchanged.
                    case 258: // wait timeout
                        ioStream.CancelIO();
                        return false;
                }

                // Exits once the status is known and no bytes remain queued.
                if (completedSynch && numToRead <= 0)
                    break;
            }
            return true;
        }

        /// <summary>
        /// Blocks forever on the log channel, reading records of one severity byte, an int length,
        /// and then that many message bytes. Each record is written as one event-log entry with
        /// source "Physics" in log "SA". It does nothing unless logChannel is set and the device is
        /// bound when the thread starts.
        /// </summary>
        public virtual void SyslogRelay()
        {
            StringBuilder msg = new StringBuilder();

            EventLog feldspareventLog = new EventLog();
            feldspareventLog.Source = "Physics";
            feldspareventLog.Log = "SA";

            if (logChannel != null)
            {

                if (devInfo.Bound)
                    while (true)
                    {
                        sbyte[] buffer = new sbyte[1];
                        int CletterCount = 0;
                        sbyte[] message = new sbyte[512];

                        // Get Message Severity level
                        devInfo.ReadFromDevice(logChannel, buffer, 1, -1, IntPtr.Zero, true);

                        // Get the number of bytes in the mesage
                        devInfo.ReadFromDevice(logChannel, ref CletterCount, -1, IntPtr.Zero, true);

                        EventLogEntryType ee;
                        // Severities 0 to 3 become Error, 4 becomes Warning, and any other value
                        // becomes Information.
                        switch ((int)buffer[0])
                        {
                            case 0:
                            case 1:
                            case 2:
                            case 3:
                                ee = EventLogEntryType.Error;
                                break;
                            case 4:
                                ee = EventLogEntryType.Warning;
                                break;
                            default:
                                ee = EventLogEntryType.Information;
                                break;
                        }

                        // For a length of 600, the record is read as 512 bytes and then 88 bytes,
                        // and the loop ends when the remaining length reaches 0.
                        int size = Math.Min(CletterCount, message.Length);

                        // The builder is reused across records, so it is cleared before each
                        // record.
                        msg.Remove(0, msg.Length);

                        // Get the message
                        while (size > 0)
                        {
                            // A record longer than the 512-byte message buffer is read in pieces
                            // of at most 512 bytes. Results of the reads are not checked, so a
                            // short read still appends size characters.
                            devInfo.ReadFromDevice(logChannel, message, size, -1, IntPtr.Zero, true);

                            for (uint i = 0; i < (uint)size; i++)
                            {
                                // Each byte becomes the char with the same code 0 to 255, without
                                // any text decoding.
                                msg.Append(Convert.ToChar((byte)message[i]));
                            }
                            CletterCount -= size;
                            size = Math.Min(CletterCount, message.Length);
                        }

                        try
                        {
                            // A failure to write to the event log is ignored, so the relay keeps
                            // running.
                            feldspareventLog.WriteEntry(msg.ToString(), ee);
                        }
                        catch { }
                    }
            }

        }
        #endregion
    }
}
