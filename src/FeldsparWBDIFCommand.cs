/*
 * Runs a shell command on a device through I/O channels opened on its path name and returns the
 * first line of the result. Execute sends "open " plus the command on a control channel and takes
 * the first reply line as a channel name. It then opens a second channel under that name on the
 * same path and returns the first line read from it. If the control channel cannot be created, the
 * constructor swallows the error and Execute returns null. Dispose releases the control channel;
 * the finalizer only marks the object disposed.
 */
using System;
using System.Text;
using Agilent.Physics;

namespace HADS
{
    public class FeldsparWBDIFCommand : IDisposable
    {
        public FeldsparWBDIFCommand(string pathName)
        {
            m_PathName = pathName;
            try
            {
                m_Channel = new FeldsparWBDIFIoChannel(pathName, "hostShell-control");
            }
            catch
            {
                m_Channel = null;
            }
        }

        ~FeldsparWBDIFCommand()
        {
            Dispose(false);
        }

        /// <summary>
        /// When called from the finalizer, disposing is false and the channel is left alone; calls
        /// after the first do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                if (disposing)
                {
                    if (m_Channel != null) m_Channel.Dispose();
                }
                m_Disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns null when there is no channel or either read returns no bytes. A reply with no
        /// line feed in the 128 bytes read makes IndexOf return -1, and GetString then throws.
        /// </summary>
        public string Execute(string command)
        {
            byte[] buffer = ASCIIEncoding.ASCII.GetBytes("open " + command);
            // Two bytes follow the command: a line feed and a zero byte.
            byte[] newline = new byte[2];
            newline[0] = 10; /* line feed */

            byte[] replyBuffer = new byte[128];

            if (m_Channel != null)
            {
                /* write to device */
                m_Channel.Write(buffer, 0, buffer.Length);
                m_Channel.Write(newline, 0, newline.Length);
                m_Channel.Flush();

                /* read answer */
                int n = m_Channel.Read(replyBuffer, 0, replyBuffer.Length);
                if (n > 0)
                {
                    int len = Array.IndexOf<byte>(replyBuffer, newline[0]);
                    // The first reply line is used as the channel name for the second read.
                    string pathName = ASCIIEncoding.ASCII.GetString(replyBuffer, 0, len);

                    using (FeldsparWBDIFIoChannel ioChannel = new FeldsparWBDIFIoChannel(m_PathName, pathName))
                    {
                        n = ioChannel.Read(replyBuffer, 0, 128);
                        if (n > 0)
                        {
                            len = Array.IndexOf<byte>(replyBuffer, newline[0]);
                            return ASCIIEncoding.ASCII.GetString(replyBuffer, 0, len);
                        }
                    }
                }
            }
            return null;
        }

        private FeldsparWBDIFIoChannel m_Channel;
        private string m_PathName;
        private bool m_Disposed;
    }
}
