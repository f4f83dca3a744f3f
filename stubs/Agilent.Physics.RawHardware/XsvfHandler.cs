// Stand-in for the native XSVF player (outside HADS; programming a device over JTAG is not rebuilt):
// it reads the image file and shifts its bytes out through the JTAG port latch, one port-width
// block at a time. Returns 0 on success, 1 when the file is missing or empty, 2 when the port
// refuses a write.
using System;
using System.IO;
using HADS;

namespace Agilent.Physics.RawHardware
{
    public class XsvfHandler
    {
        private readonly string m_SourceFile;
        private readonly ManagedEepromLatch m_JtagPort;

        public XsvfHandler(string sourceFile, ManagedEepromLatch jtagPort)
        {
            m_SourceFile = sourceFile;
            m_JtagPort = jtagPort;
        }

        public int XsvfExecute()
        {
            return ShiftOut(m_SourceFile, m_JtagPort);
        }

        internal static int ShiftOut(string sourceFile, ManagedEepromLatch jtagPort)
        {
            if (!File.Exists(sourceFile))
                return 1;
            byte[] image = File.ReadAllBytes(sourceFile);
            if (image.Length == 0)
                return 1;
            int block = Math.Max(1, jtagPort.NumberOfBytes);
            for (int pos = 0; pos < image.Length; pos += block)
            {
                int count = Math.Min(block, image.Length - pos);
                byte[] chunk = new byte[count];
                Buffer.BlockCopy(image, pos, chunk, 0, count);
                if (!jtagPort.Set(count, chunk))
                    return 2;
            }
            return 0;
        }
    }
}
