/*
 * These tests program boards through their updater hardware objects. Each one writes a temporary
 * image file with known bytes, calls UpdateAssembly, then reads back the JTAG port, flash latch or
 * EEPROM window to see what reached the board. The wideband IF board's image slots are installed,
 * listed and loaded through its shell, either on the full model or with replies queued by hand on
 * its bridge channels. The T2 FPGA control stores images in a directory under the config path and
 * loads them into latches word by word. In every test the finally block deletes the temporary file
 * and shuts the hardware down.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Board firmware and FPGA images; the updaters of the boards of the start's model.</summary>
    public class FirmwareTests
    {
        [Fact]
        public void JtagBoardIsProgrammedThroughItsBusAndReportsItsVersion()
        {
            // The "firmware" configuration holds boards at addresses "0010" and "1010", and only
            // the first is on a bus with JTAG.
            HardwareManager hwMgr = Rig.Start("firmware");
            string image = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(image, new byte[] { 1, 2, 3, 4, 5, 6 });
                FPGAUpdate board = (FPGAUpdate)hwMgr.GetHardware("FPGAUpdate", "0010");

                Assert.True(board.IsProgramable());
                board.UpdateAssembly(image);

                byte[] port = new byte[2];
                board.m_JTAGPort.Get(2, port);
                // The two bytes read back equal the image's last two bytes, 5 and 6.
                Assert.Equal(new byte[] { 5, 6 }, port);
                // The expected version 0x0102 equals the image's first two bytes read as a
                // big-endian word.
                Assert.Equal(0x0102, board.ControlCodeVersion);
                Exception e = Assert.Throws<Exception>(() => board.UpdateAssembly(image + ".missing"));
                // A missing image file does not return quietly: it throws with error code 1 in the
                // message.
                Assert.Equal("ILBControl.AssemblyUpdate() - Error Code: 1", e.Message);
            }
            finally
            {
                File.Delete(image);
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void StartModelUpdatersProgramTheirBoardsFromAnImageFile()
        {
            HardwareManager hwMgr = Rig.StartModel();
            string image = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(image, new byte[] { 1, 2, 3, 4, 5, 6 });
                byte[] port = new byte[2];

                // JTAG boards of bus 0: the image goes out through the board's JTAG port.
                foreach (string name in new[] { "T2FPGAUpdate", "ReceiverDiagnostics" })
                {
                    // Both boards are fetched through the common LogicalMeasHW type, so this loop
                    // exercises their UpdateAssembly overrides without casts.
                    LogicalMeasHW board = hwMgr.GetHardware(name);
                    Assert.True(board.IsProgramable());
                    board.UpdateAssembly(image);
                }
                ((T2FPGAUpdate)hwMgr.GetHardware("T2FPGAUpdate")).m_JTAGPort.Get(2, port);
                Assert.Equal(new byte[] { 5, 6 }, port);
                ((ReceiverDiagnostics)hwMgr.GetHardware("ReceiverDiagnostics")).JTAGioPort.Get(2, port);
                Assert.Equal(new byte[] { 5, 6 }, port);

                // The AIF-25.5 FPGA is programmed once all four PSoCs report one version; the board
                // steps down to its linear regulators first and the chain is set back to all devices.
                Aif255PsocUpdate[] psocs = hwMgr.GetHardwareList<Aif255PsocUpdate>("Aif255PsocUpdate").ToArray();
                // All four PSoCs report the same version. The comment above makes this the
                // condition for programming the FPGA.
                Assert.Equal(new ushort[] { 0x105, 0x105, 0x105, 0x105 }, psocs.Select(p => p.ControlCodeVersion).ToArray());
                Aif255FpgaUpdate fpga = (Aif255FpgaUpdate)hwMgr.GetHardware("Aif255FpgaUpdate");
                Assert.True(fpga.IsProgramable());
                fpga.UpdateAssembly(image);
                Aif255PSoCControl psocControl = (Aif255PSoCControl)hwMgr.GetHardware("Aif255PSoCControl");
                Assert.Equal(PSoCRunStates.Linear_Regulators_On, psocControl.CurrentPSoCRunState);
                // After the FPGA update the chain select latch holds 3, the value that selects all
                // devices again.
                Assert.Equal(3ul, hwMgr.GetLatch("Aif255JtagChainSelect_0").Value);
                // A PSoC takes its hex image at its chain position, then the PSoCs are reset.
                Aif255PsocUpdate psocD = psocs.Single(p => p.m_DevicePosition == Aif255JtagUpdate.PSoCJTAGChainDevice.PSoCD);
                Assert.Equal("hex", psocD.UpdateFormat());
                // The port is zeroed first, so finding 5, 6 afterwards proves the PSoC update
                // wrote to it.
                fpga.m_JTAGPort.Set(2, new byte[2]);
                psocD.UpdateAssembly(image);
                fpga.m_JTAGPort.Get(2, port);
                Assert.Equal(new byte[] { 5, 6 }, port);
                // After the PSoC write the chain select is back at 3, and the reset latch holds 1.
                Assert.Equal(new ulong[] { 3, 1 }, new[] { hwMgr.GetLatch("Aif255JtagChainSelect_0").Value, hwMgr.GetLatch("Aif255PSoCsReset_0").Value });

                // The RFIO8 unit takes its bit file, padded to whole words, into its configuration
                // flash at 4 MiB, then soft-reboots.
                RFIO8FpgaUpdate rfio8 = (RFIO8FpgaUpdate)hwMgr.GetHardware("RFIO8FpgaUpdate");
                Assert.True(rfio8.IsProgramable());
                Assert.Equal(0x405, rfio8.ControlCodeVersion);
                rfio8.UpdateAssembly(image);
                byte[] flash = new byte[10];
                ((RFIO8EepromAccess)hwMgr.GetHardware("RFIO8EepromAccess")).m_Rfio8EeFPGAConfig.Get(10, flash, 4194304);
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 0, 0, 0, 0 }, flash);
                // The reboot latch holds this exact value after the update.
                Assert.Equal(0x442E542Eul, hwMgr.GetLatch("Rfio8SoftReboot_0").Value);

                // The wideband IF board's shell copies the bit file to the board, then flashes it.
                FeldsparWBDIFFpgaUpdate wbdif = (FeldsparWBDIFFpgaUpdate)hwMgr.GetHardware("FeldsparWBDIFFpgaUpdate");
                Assert.True(wbdif.IsProgramable());
                wbdif.UpdateAssembly(image);
                ManagedEepromLatch imageFlash = new ManagedEepromLatch("WBDIFFpgaFlash_0");
                // A separate latch object is bound to the same manager to read the board flash.
                // The expected eight bytes are the six image bytes followed by two zeros.
                imageFlash.Bind(hwMgr);
                byte[] programmed = new byte[8];
                imageFlash.Get(8, programmed);
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 0, 0 }, programmed);
            }
            finally
            {
                File.Delete(image);
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void StartModelWidebandIfBoardInstallsListsAndLoadsNumberedImages()
        {
            HardwareManager hwMgr = Rig.StartModel();
            string image = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(image, new byte[] { 0xAA, 0x55, 0x99 });
                FeldsparWBDIFFpgaUpdate board = (FeldsparWBDIFFpgaUpdate)hwMgr.GetHardware("FeldsparWBDIFFpgaUpdate");
                FeldsparWBDIFUtil util = (FeldsparWBDIFUtil)hwMgr.GetHardware("FeldsparWBDIFUtil");
                // The name is quoted and escaped for the board's shell and comes back as given.
                board.UpdateAssembly(image, 4, "Lab \"B\" `x` $HOME\\");
                // Slot 4 is installed before slot 2, yet the list below comes back in slot order
                // 2, 4.
                board.UpdateAssembly(image, 2, "Factory");

                Hashtable[] images = util.getInstalledFpgaImages().Cast<Hashtable>().ToArray();
                Assert.Equal(new[] { "2", "4" }, images.Select(h => (string)h["ImageNumber"]).ToArray());
                Assert.Equal(new[] { "Factory", "Lab \"B\" `x` $HOME\\" }, images.Select(h => (string)h["ImageName"]).ToArray());
                // Installed on the board's clock, which Init set to the host's time.
                Assert.InRange(DateTime.Parse((string)images[0]["InstallDate"]), DateTime.Now.AddMinutes(-2), DateTime.Now);

                Assert.Equal(0, util.loadFpgaImage(4));
                Assert.Equal(4u, util.getCurrentFpgaImage());
                // An empty slot fails and the loaded image stays.
                Assert.NotEqual(0, util.loadFpgaImage(7));
                Assert.Equal(4u, util.getCurrentFpgaImage());
            }
            finally
            {
                File.Delete(image);
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ImageCommandsGiveTheBoardStatusAndOnlyWellFormedImageLines()
        {
            // This start brings up the board shell, so replies can be placed on its channels by
            // hand instead of being produced by a model.
            HardwareManager hwMgr = BusTests.StartWithShell("firmware");
            try
            {
                FeldsparWBDIFUtil util = (FeldsparWBDIFUtil)hwMgr.GetHardware("FeldsparWBDIFUtil", "0");
                // The control channel and the list-1 and current-1 reply channels get their text
                // before any util call is made.
                SendToShell("load-1\nlist-1\ncurrent-1\n");
                // Of these lines, "2: Sa" and "3: Sb" are listed. The header and "short" are
                // skipped, and "1:" ends the list, so the well-formed "4: Sc" after it is never
                // read.
                SendToBoard("list-1", "Image\tPart\tBuilt\tName\tInstalled\n2: Sa\tXC6\t2020-01-02\tFactory\t2021-03-04\nshort\n" +
                    "3: Sb\tXC6\t2022-05-06\tUser\t2023-07-08\n1:\tXC6\tdate\tname\tdate\n4: Sc\tXC6\ta\tb\tc\n");
                SendToBoard("current-1", "2\n");

                // The board's exit status comes back; a failing status gives image 0.
                BusTests.SetExitStatus("WBDIF", "0", 5);
                // With an exit status of 5 queued, loadFpgaImage returns 5.
                Assert.Equal(5, util.loadFpgaImage(2));
                BusTests.SetExitStatus("WBDIF", "0", 0);
                ArrayList images = util.getInstalledFpgaImages();
                BusTests.SetExitStatus("WBDIF", "0", 1);
                // A status of 1 makes getCurrentFpgaImage return 0 even though "2" is waiting on
                // its channel.
                Assert.Equal(0u, util.getCurrentFpgaImage());

                // The load call leaves its command on the shell channel, with the slot number
                // passed as -p 2.
                Assert.StartsWith("open /flash/opt/feldspar/bin/receiverControl -p 2\n", BusTests.Queued("WBDIF", "0", "hostShell-control"));
                // The header and lines without five fields are skipped; a first field too short for
                // a design name ends the list.
                Assert.Equal(new[] { "2", "3" }, images.Cast<Hashtable>().Select(h => (string)h["ImageNumber"]).ToArray());
                Hashtable first = (Hashtable)images[0];
                Assert.Equal("Sa", first["DesignName"]);
                Assert.Equal("Factory", first["ImageName"]);
                Assert.Equal("2021-03-04", first["InstallDate"]);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        private static void SendToShell(string text)
        {
            SendToBoard("hostShell-control", text);
        }

        private static void SendToBoard(string channel, string text)
        {
            ManagedNonTransparentBridgeDeviceInfo info = new ManagedNonTransparentBridgeDeviceInfo("WBDIF", "0");
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(text);
            // The (Array) cast lets the CLR reinterpret the byte[] as sbyte[] without a copy, as
            // it does for element types of the same size. A new channel is opened for each write.
            Assert.True(info.WriteToDevice(info.OpenNewChannel(channel), (sbyte[])(Array)bytes, bytes.Length, 0, IntPtr.Zero));
        }

        [Fact]
        public void BoardOnABusWithoutJtagFallsBackToTheBaseUpdate()
        {
            HardwareManager hwMgr = Rig.Start("firmware");
            try
            {
                FPGAUpdate board = (FPGAUpdate)hwMgr.GetHardware("FPGAUpdate", "1010");

                // The "1010" board reports that it cannot be programmed, and UpdateAssembly falls
                // through to the base class, which throws.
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
        public void StoredImageIsListedInTheDirectoryAndLoadedWordByWordBigEndian()
        {
            string store = Path.Combine(Rig.ConfigPath, "FPGA");
            // The store is deleted before the start so that no image listed in this test comes
            // from an earlier run. The finally block deletes it again.
            if (Directory.Exists(store))
                Directory.Delete(store, true);
            HardwareManager hwMgr = Rig.Start("firmware");
            string image = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(image, new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 });
                T2FpgaControl t2 = (T2FpgaControl)hwMgr.GetHardware("T2FpgaControl", "0");
                // Errors are cleared so the single-report assert below sees only the slot error
                // from these stores.
                HadsErrorBuilder.Instance.Clear();

                t2.StoreImage(image, 2, "Image A");
                // Slot 0 is rejected with "slot number is out of range", which leaves slot 2 as
                // the only listed image.
                t2.StoreImage(image, 0, "Factory");

                Hashtable entry = (Hashtable)Assert.Single(t2.getInstalledFpgaImages());
                Assert.Equal("2", entry["ImageNumber"]);
                Assert.Equal("Image A", entry["ImageName"]);
                Assert.Contains("Image A", File.ReadAllText(Path.Combine(store, "Reconfig", "T2", "FpgaInfo.xml")));
                Assert.Equal("slot number is out of range", Assert.Single(HadsErrorBuilder.Instance.Reports).Value);

                Assert.Equal(0, t2.loadFpgaImage(2));
                // Slot 3 was never stored, so loading it returns -1.
                Assert.Equal(-1, t2.loadFpgaImage(3));
                // Each file word goes out big-endian, one latch element per word.
                uint[] words = new uint[2];
                hwMgr.GetLatch("T2ReconfigData_0").Get(2, words, 0);
                // Bytes 11 22 33 44 become 0x11223344, which confirms that the first file byte
                // goes into the most significant byte of each word.
                Assert.Equal(new uint[] { 0x11223344u, 0x55667788u }, words);
                byte enable = 1;
                // The variable starts at 1, so reading 0 shows the enable latch really holds 0
                // after the load.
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
