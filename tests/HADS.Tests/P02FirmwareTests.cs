using System;
using System.Collections;
using System.IO;
using System.Linq;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J06: board firmware and FPGA images.</summary>
    public class P02FirmwareTests
    {
        [Fact]
        public void JtagBoardIsProgrammedThroughItsBusAndReportsItsVersion()
        {
            HardwareManager hwMgr = Rig.Start("j06");
            string image = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(image, new byte[] { 1, 2, 3, 4, 5, 6 });
                FPGAUpdate board = (FPGAUpdate)hwMgr.GetHardware("FPGAUpdate", "0010");

                Assert.True(board.IsProgramable());
                board.UpdateAssembly(image);

                byte[] port = new byte[2];
                board.m_JTAGPort.Get(2, port);
                Assert.Equal(new byte[] { 5, 6 }, port);
                Assert.Equal(0x0102, board.ControlCodeVersion);
                Exception e = Assert.Throws<Exception>(() => board.UpdateAssembly(image + ".missing"));
                Assert.Equal("ILBControl.AssemblyUpdate() - Error Code: 1", e.Message);
            }
            finally
            {
                File.Delete(image);
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void BoardOnABusWithoutJtagFallsBackToTheBaseUpdate()
        {
            HardwareManager hwMgr = Rig.Start("j06");
            try
            {
                FPGAUpdate board = (FPGAUpdate)hwMgr.GetHardware("FPGAUpdate", "1010");

                Assert.False(board.IsProgramable());
                Exception e = Assert.Throws<Exception>(() => board.UpdateAssembly("image.xsvf"));
                Assert.Equal("LogicalMeasHW.UpdateAssembly() - Derived class implementation does not exist", e.Message);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void StoredImageIsListedInTheDirectoryAndLoadedWordByWordByteSwapped()
        {
            string store = Path.Combine(Rig.ConfigPath, "FPGA");
            if (Directory.Exists(store))
                Directory.Delete(store, true);
            HardwareManager hwMgr = Rig.Start("j06");
            string image = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(image, new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 });
                T2FpgaControl t2 = (T2FpgaControl)hwMgr.GetHardware("T2FpgaControl", "0");
                HadsErrorBuilder.Instance.Clear();

                t2.StoreImage(image, 2, "Image A");
                t2.StoreImage(image, 0, "Factory");

                Hashtable entry = (Hashtable)Assert.Single(t2.getInstalledFpgaImages());
                Assert.Equal("2", entry["ImageNumber"]);
                Assert.Equal("Image A", entry["ImageName"]);
                Assert.Contains("Image A", File.ReadAllText(Path.Combine(store, "Reconfig", "T2", "FpgaInfo.xml")));
                Assert.Equal("slot number is out of range", Assert.Single(HadsErrorBuilder.Instance.Reports).Value);

                Assert.Equal(0, t2.loadFpgaImage(2));
                Assert.Equal(-1, t2.loadFpgaImage(3));
                // Each file word goes out big-endian: its last byte first.
                uint[] words = new uint[1];
                hwMgr.GetLatch("T2ReconfigData_0").Get(1, words, 0);
                Assert.Equal(0x44u, words[0]);
                byte enable = 1;
                hwMgr.GetLatch("T2ReconfigEnable_0").Get(ref enable);
                Assert.Equal(0, enable);
            }
            finally
            {
                File.Delete(image);
                hwMgr.ShutdownHardware();
                Directory.Delete(store, true);
            }
        }
    }
}
