/*
 * Drives the hardware manager's latch layer on rigs built by Rig.Start. A DAC and named latches
 * are written, read back and dumped to CSV. Binding a name the manager lacks must throw and leave
 * the latch unbound. A shadowed SCL latch skips repeated byte writes, and a streamable latch goes
 * onto the control stream only while the source is in stream mode. Each test starts its own rig,
 * and the source test shuts it down in a finally block so a failed assert cannot leave the
 * hardware running.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Latch values set through bound managed latches.</summary>
    public class LatchTests
    {
        [Fact]
        public void ValueSetThroughBoundLatchIsReadBackAndDumped()
        {
            HardwareManager hwMgr = Rig.Start("latches");
            Dac8Bit dac = (Dac8Bit)hwMgr.GetHardware("BiasDac");

            dac.CurrentDacValue = 300;                      // limited to the 8-bit maximum
            // Writes four words from array index 0. The Get below asks for two words from latch
            // word 2, so it should return the last two written, 3 and 4.
            hwMgr.GetLatch("Words_0").Set(4, new UInt32[] { 1, 2, 3, 4 }, 0);
            hwMgr.GetLatch("Stream_0").Set(new UInt64[] { 7, 9 });

            Assert.Equal(255, dac.CurrentDacValue);
            UInt32[] words = new UInt32[2];
            Assert.True(hwMgr.GetLatch("Words_0").Get(2, words, 2));
            Assert.Equal(new UInt32[] { 3, 4 }, words);

            string file = Path.Combine(Path.GetTempPath(), "hads-latches.csv");
            // Each dumped line is the latch name followed by its values, comma-separated. The
            // DAC's line shows 255, so its clamped value went to the BiasDac_0 latch.
            hwMgr.PrintLatches(file);
            string[] lines = File.ReadAllLines(file);
            Assert.Contains("BiasDac_0,255", lines);
            Assert.Contains("Words_0,1,2,3,4", lines);
            Assert.Contains("Stream_0,7,9", lines);
        }

        [Fact]
        public void BindOfUnknownLatchThrowsAndKeepsTheLatchUnbound()
        {
            HardwareManager hwMgr = Rig.Start("latches");
            ManagedLatch latch = new ManagedLatch("Missing_0");

            Exception e = Assert.Throws<Exception>(() => latch.Bind(hwMgr));

            Assert.Equal("ManagedLatch.Bind() - Failed to bind to latch: Missing_0", e.Message);
            Assert.False(latch.Bound);
            Assert.Equal(0, latch.NumberOfBytes);
            // The manager's own lookup of the same name throws as well, so the failed bind
            // registered nothing.
            Assert.Throws<Exception>(() => hwMgr.GetLatch("Missing_0"));
        }

        [Fact]
        public void SclLatchSkipsUnchangedWritesAndRejectsNegatives()
        {
            HardwareManager hwMgr = Rig.Start("latches");
            ManagedSclLatch scl = new ManagedSclLatch();
            scl.Bind("BiasDac_0", hwMgr);
            ManagedLatch plain = hwMgr.GetLatch("BiasDac_0");

            Assert.True(scl.Set((byte)5));
            Assert.Equal(5ul, plain.Value);
            // Writing through the plain latch bypasses the SCL latch's shadow, which still holds 5
            // while the latch holds 9.
            plain.Set((byte)9);
            scl.Set((byte)5);                                // same as the shadow: not written
            Assert.Equal(9ul, plain.Value);
            scl.Set((Int32)5);                               // the Int32 form always writes
            Assert.Equal(5ul, plain.Value);
            // A negative Int32 value is refused with an exception rather than written.
            Assert.Throws<Exception>(() => scl.Set(-1));
        }

        [Fact]
        public void StreamableLatchGoesOntoTheControlStreamOnlyInStreamMode()
        {
            HardwareManager hwMgr = Rig.Start("source");
            try
            {
                SourceApiWrapper source = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
                ManagedStreamableLatch serial = new ManagedStreamableLatch();
                serial.Name = "StreamReg_0";
                serial.Bind(hwMgr);
                ManagedStreamableLatch plain = new ManagedStreamableLatch();
                plain.Name = "PlainReg_0";
                plain.Bind(hwMgr);
                ushort value = 0;

                plain.Set((ushort)0x1234);
                plain.Get(ref value);
                Assert.Equal(0x1234, value);

                // From here writes go onto the control stream, where only a latch with a serial
                // register type is accepted.
                source.SetControlStreamMode(true);
                serial.Set((ushort)0xABCD);
                serial.Get(ref value);
                Assert.Equal(0xABCD, value);
                // A latch with no serial register type cannot go onto the stream.
                Assert.Equal("Bad latch type in addToStream", Assert.Throws<Exception>(() => plain.Set((ushort)1)).Message);
                // Both locks were given back, so another thread can change the mode.
                Assert.True(Task.Run(() => source.SetControlStreamMode(false)).Wait(2000));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
