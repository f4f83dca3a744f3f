/*
 * These tests cover the instrument bus's hardware objects: the wideband IF board utility, the
 * ordering and suffixing of boards, the ILB control and fast I/O. Each test builds the "bus"
 * model, queues the board's replies with the three helpers, calls the hardware object, and checks
 * its result and the bytes it sent back over the bridge. The queued replies must be in place
 * before the call, because the code under test reads them during the call. The static
 * FeldsparWBDIFUtil.instanceCount and the process-wide Trace listeners are shared by every test,
 * so each test sets or restores them itself.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The instrument bus, the bridge channels to the wideband IF boards and their order.</summary>
    public class BusTests
    {
        /// <summary>
        /// Opens a channel by name on the device with that suffix and writes the text as ASCII, so
        /// the code under test finds it there as the board's output; the write must succeed or the
        /// test fails here.
        /// </summary>
        internal static void SendToChannel(string device, string suffix, string channel, string text)
        {
            ManagedNonTransparentBridgeDeviceInfo info = new ManagedNonTransparentBridgeDeviceInfo(device, suffix);
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            // The (sbyte[])(Array) cast hands the same byte array to the sbyte[] parameter,
            // relying on the runtime's array conversion rather than a copy.
            Assert.True(info.WriteToDevice(info.OpenNewChannel(channel), (sbyte[])(Array)bytes, bytes.Length, 0, IntPtr.Zero));
        }

        /// <summary>What is still queued on a board channel, as text.</summary>
        internal static string Queued(string device, string suffix, string channel)
        {
            ManagedNonTransparentBridgeDeviceInfo info = new ManagedNonTransparentBridgeDeviceInfo(device, suffix);
            sbyte[] bytes = new sbyte[512];
            info.ReadFromDevice(info.OpenNewChannel(channel), bytes, bytes.Length, 0, IntPtr.Zero, false);
            string text = Encoding.ASCII.GetString((byte[])(Array)bytes);
            // Only the text before the first zero byte is kept. The buffer starts all zeros, so an
            // empty channel yields "", which the check after the over-long command relies on.
            return text.Substring(0, text.IndexOf('\0'));
        }

        /// <summary>The exit status the board's shell reports for the commands that follow.</summary>
        internal static void SetExitStatus(string device, string suffix, uint status)
        {
            ManagedNonTransparentBridgeDeviceInfo info = new ManagedNonTransparentBridgeDeviceInfo(device, suffix);
            uint returned = 0;
            // The status travels as a single uint, so the input length is 4 bytes; the returned
            // byte count is not checked.
            Assert.True(info.DeviceControl(info.OpenNewChannel("hostShell-control"), NativeDefinitions.DeviceDriverControlCodes.Feldspar_Wbdif_Ioctrl_Get_Iob_Message,
                new[] { status }, 4, null, 0, ref returned, 0, IntPtr.Zero));
        }

        /// <summary>
        /// Builds the model with the wideband IF utility. Its syslog relay reads its channel for the
        /// life of the process, and every test builds the device anew, so none is started here.
        /// </summary>
        internal static HardwareManager StartWithShell(string model)
        {
            // instanceCount is static, so this value outlives the test; the syslog test sets it
            // back to 0 to get the relay started.
            FeldsparWBDIFUtil.instanceCount = 1;
            return Rig.Start(model);
        }

        [Fact]
        public void ShellCommandReturnsBoardTextAndStatusAndMemorySizeIsParsedFromIt()
        {
            HardwareManager hwMgr = StartWithShell("bus");
            try
            {
                FeldsparWBDIFUtil util = (FeldsparWBDIFUtil)hwMgr.GetHardware("FeldsparWBDIFUtil", "0");
                // The control channel's reply names the channel that holds the command's output
                // ("cmd-1"), so that output and the exit status are queued under that name before
                // SendCommand runs.
                SendToChannel("WBDIF", "0", "hostShell-control", "cmd-1\n");
                SendToChannel("WBDIF", "0", "cmd-1", "fpga 0x2A\nready\n");
                SetExitStatus("WBDIF", "0", 3);
                StringBuilder reply = new StringBuilder();

                // SendCommand returns the exit status set just above (3) and appends every line of
                // the output channel, newlines included, to reply.
                Assert.Equal(3, util.SendCommand("getFpgaRev", reply, 1000));
                Assert.Equal("fpga 0x2A\nready\n", reply.ToString());
                // The request goes out on the control channel as "open " plus the command and a
                // newline.
                Assert.Equal("open getFpgaRev\n", Queued("WBDIF", "0", "hostShell-control"));
                // A command longer than 121 characters does not fit the buffer and never goes out.
                Assert.Equal(-1, util.SendCommand(new string('x', 122), reply, 1000));
                // An empty control channel shows that the rejected command wrote nothing, not even
                // its "open" line.
                Assert.Equal("", Queued("WBDIF", "0", "hostShell-control"));

                // A copy that the board's dd ends with a non-zero status has failed.
                string file = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
                // SendFile follows the same handshake: the control channel names "dd-1", the exit
                // status 1 marks the copy failed, and the request is "open dd of=" plus the target
                // path.
                SendToChannel("WBDIF", "0", "hostShell-control", "dd-1\n");
                SetExitStatus("WBDIF", "0", 1);
                Assert.False(util.SendFile(file, "/tmp/fpga.bit"));
                Assert.Equal("open dd of=/tmp/fpga.bit\n", Queued("WBDIF", "0", "hostShell-control"));
                System.IO.File.Delete(file);

                // "MB" replies are scaled to bytes; a bare number is bytes; no reply gives 2048 MB.
                SetExitStatus("WBDIF", "0", 0);
                // Each read of CaptureMemorySize takes the next channel name, so three reads
                // consume dimm-1, dimm-2 and dimm-3. The status goes back to 0 first because the
                // dd step left it at 1. dimm-3 holds nothing, giving the default.
                SendToChannel("WBDIF", "0", "hostShell-control", "dimm-1\ndimm-2\ndimm-3\n");
                SendToChannel("WBDIF", "0", "dimm-1", "4096MB\n");
                SendToChannel("WBDIF", "0", "dimm-2", "65536\n");
                // 4096 MB scales by 1048576: 4096 × 1048576 = 4294967296 bytes.
                Assert.Equal(4096UL * 1048576, util.CaptureMemorySize);
                Assert.Equal(65536UL, util.CaptureMemorySize);
                Assert.Equal(2048UL * 1048576, util.CaptureMemorySize);
            }
            finally
            {
                // Shutdown sits in finally so a failed assertion still releases the hardware
                // before the next test builds it again.
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void SyslogRelayWritesLongRecordsAndHighBytesToTheEventLog()
        {
            // The first utility bound starts the relay on its board's syslog channel.
            FeldsparWBDIFUtil.instanceCount = 0;
            // Rig.Start is called directly, not through StartWithShell, so with the count at 0
            // this utility starts the relay.
            HardwareManager hwMgr = Rig.Start("bus");
            System.IO.StringWriter log = new System.IO.StringWriter();
            System.Diagnostics.TextWriterTraceListener listener = new System.Diagnostics.TextWriterTraceListener(log);
            // Trace.Listeners is process-wide, so the listener is removed in finally and does not
            // collect other tests' output.
            System.Diagnostics.Trace.Listeners.Add(listener);
            try
            {
                // Severity 4 (warning), 600 bytes: 599 'a' and 0xE9.
                byte[] record = new byte[605];
                record[0] = 4;
                // The length goes into bytes 1 to 4 in the machine's byte order, so the array is 1
                // + 4 + 600 = 605 bytes; the payload fills indexes 5 to 604.
                BitConverter.GetBytes(600).CopyTo(record, 1);
                for (int i = 5; i < 604; i++)
                    record[i] = (byte)'a';
                record[604] = 0xE9;
                ManagedNonTransparentBridgeDeviceInfo info = new ManagedNonTransparentBridgeDeviceInfo("WBDIF", "0");
                Assert.True(info.WriteToDevice(info.OpenNewChannel("syslog-relay"), (sbyte[])(Array)record, record.Length, 0, IntPtr.Zero));

                // Byte 0xE9 is expected as U+00E9, one character per byte, and severity 4 gives
                // the "Warning" prefix.
                string expected = "SA/Physics Warning: " + new string('a', 599) + "\u00E9";
                // The relay writes from its own reader, so the log is polled up to 100 times at 50
                // ms, about 5 seconds, before the check.
                for (int i = 0; i < 100 && !log.ToString().Contains(expected); i++)
                    Thread.Sleep(50);
                Assert.Contains(expected, log.ToString());
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(listener);
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void BoardTypeIsKeptAsPOrSInIdEepromByteZero()
        {
            HardwareManager hwMgr = StartWithShell("bus");
            try
            {
                FeldsparWBDIFUtil util = (FeldsparWBDIFUtil)hwMgr.GetHardware("FeldsparWBDIFUtil", "0");
                byte[] id = new byte[1];

                util.DifType = "Primary";
                // Reads one byte from the ID EEPROM to see what the setter stored for "Primary".
                util.IdEeprom.Get(1, id);
                Assert.Equal((byte)'P', id[0]);
                Assert.Equal("Primary", util.DifType);
                util.DifType = "Secondary";
                Assert.Equal("Secondary", util.DifType);
                util.DifType = "Spare";
                // Any name other than Primary or Secondary reads back as "Unknown".
                Assert.Equal("Unknown", util.DifType);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void BoardThatAnswersPrimaryOnItsShellSortsFirst()
        {
            HardwareManager hwMgr = Rig.Start("bus");
            try
            {
                // Board 1's shell names a reply channel, and that channel prints "1" (primary).
                SendToChannel("WBDIF", "1", "hostShell-control", "reply-1\n");
                // The reply "1" marks board 1 primary, so the comparer puts FastIoControl_1 ahead
                // of FastIoControl_0.
                SendToChannel("WBDIF", "1", "reply-1", "1\n");
                List<LogicalMeasHW> boards = new List<LogicalMeasHW> { hwMgr.GetHardware("FastIoControl", "0"), hwMgr.GetHardware("FastIoControl", "1") };

                boards.Sort(new FeldsparWBDIFComparer());

                Assert.Equal(new[] { "FastIoControl_1", "FastIoControl_0" }, boards.ConvertAll(b => b.Name).ToArray());
                using (FeldsparWBDIFCommand cmd = new FeldsparWBDIFCommand(HardwareManagerWrapper.GetDevicePathName("WBDIF", "1")))
                {
                    SendToChannel("WBDIF", "1", "hostShell-control", "reply-2\n");
                    SendToChannel("WBDIF", "1", "reply-2", "fpga 0x2A\nmore\n");
                    // Execute returns only the first output line, without its newline, unlike
                    // SendCommand.
                    Assert.Equal("fpga 0x2A", cmd.Execute("getFpgaRev"));
                }
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PrimaryIdEepromGetsSuffixZeroAndASingleBoardIsNeverRead()
        {
            HardwareManager hwMgr = Rig.Start("bus");
            try
            {
                ManagedEepromLatch id1 = new ManagedEepromLatch("IdEeprom_1");
                id1.Bind(hwMgr);
                // Writing 'P' marks board 1 primary before the selector reads the EEPROMs.
                id1.Set(1, new byte[] { (byte)'P' });
                List<string> boards = new List<string> { "WBDIF_0", "WBDIF_1", "stray" };
                FeldsparWBDIFSelector selector = new FeldsparWBDIFSelector("IdEeprom");

                List<CustomConstructionInfo> two = selector.GetSuffixes(boards, new[] { 0, 1, 2 });
                List<CustomConstructionInfo> one = selector.GetSuffixes(new List<string> { "WBDIF_0" }, new[] { 0 });
                id1.Set(1, new byte[] { (byte)'S' });
                List<CustomConstructionInfo> none = selector.GetSuffixes(boards, new[] { 0, 1 });

                // The board name that is not prefix_suffix is skipped.
                Assert.Equal(2, two.Count);
                // The primary keeps its board index and latch suffix "1" but is given suffix "0"
                // and moved first.
                Assert.Equal(1, two[0].BoardIndex);
                Assert.Equal("1", two[0].LatchSuffix);
                Assert.Equal("0", two[0].LHWOSuffix);
                Assert.Equal("1", two[1].LHWOSuffix);
                Assert.Equal("0", Assert.Single(one).LHWOSuffix);
                // Without a primary the last board is moved to the front as suffix 0.
                Assert.Equal(1, none[0].BoardIndex);
                Assert.Equal("0", none[0].LHWOSuffix);
                Assert.Equal("1", none[1].LHWOSuffix);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ServiceRequestReachesSubscribersOnlyWhileEnabledAndFlushSyncsQueuedIo()
        {
            HardwareManager hwMgr = Rig.Start("bus");
            try
            {
                ILBControl ilb = (ILBControl)hwMgr.GetHardware("ILBControl", "0");
                ManagedLatch srq = hwMgr.GetLatch("IlbSrqn_0");
                ManualResetEvent fired = new ManualResetEvent(false);
                // The handler is attached before any enable, so the first Set shows that the
                // interrupt stays silent until SRQEnable.
                ilb.SRQnInterrupt += (s, e) => fired.Set();

                srq.Set((byte)1);
                Assert.False(fired.WaitOne(200));
                ilb.SRQEnable();
                srq.Set((byte)1);
                Assert.True(fired.WaitOne(5000));

                // Without queued I/O the bus is not read; with it a failed sync read throws.
                hwMgr.GetLatch("IlbSync_0").Set((byte)0);
                // With no I/O queued, FlushIo returns even though the sync latch reads 0.
                ilb.FlushIo();
                ilb.EnableBufferQueue();
                Exception e = Assert.Throws<Exception>(() => ilb.FlushIo());
                Assert.StartsWith("ILBControl.SyncIo()", e.Message);
                hwMgr.GetLatch("IlbSync_0").Set((byte)1);
                ilb.FlushIo();
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void FastIoSendsOneStartAndOneStopCommandOverTheBridge()
        {
            HardwareManager hwMgr = Rig.Start("bus");
            try
            {
                FastIoControl fastIo = (FastIoControl)hwMgr.GetHardware("FastIoControl", "0");
                ManagedNonTransparentBridgeDeviceInfo info = new ManagedNonTransparentBridgeDeviceInfo("WBDIF", "0");

                // Only the first start and the first stop go out: 0x11223344 and 0x1000 appear as
                // four little-endian bytes each and 512 as two, after the two leading bytes. The
                // repeated calls add nothing.
                fastIo.StartSending(0x11223344, 0x1000, 512);
                fastIo.StartSending(1, 2, 3);
                fastIo.StopSending();
                fastIo.StopSending();

                sbyte[] sent = new sbyte[16];
                Assert.True(info.ReadFromDevice(info.GetChannel(), sent, 16, 0, IntPtr.Zero));
                byte[] bytes = (byte[])(Array)sent;
                Assert.Equal(new byte[] { 9, 12, 0x44, 0x33, 0x22, 0x11, 0, 0x10, 0, 0, 0, 2, 0, 0, 10, 0 }, bytes);
                // A further one-byte read failing shows that nothing follows the 16 bytes.
                Assert.False(info.ReadFromDevice(info.GetChannel(), sent, 1, 0, IntPtr.Zero));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
