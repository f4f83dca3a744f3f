// Part of the simulated device that stands in for the native hardware layer (outside HADS): a named
// channel of a device extension (bridge channel, board shell, RPC or data channel) as a byte queue:
// what is written is kept and read back in order, unless a board shell (SimulatedShell) reads the
// channel: then what the host writes goes to the shell, and the host reads what the shell puts there.
using System;
using System.Collections.Generic;
using System.Threading;

namespace HADS
{
    internal class SimulatedChannel
    {
        public readonly SimulatedDevice Device;
        public readonly string Name;
        /// <summary>Set while bytes are waiting to be read.</summary>
        public readonly ManualResetEvent HasData = new ManualResetEvent(false);
        private readonly Queue<byte> m_Bytes = new Queue<byte>();

        public SimulatedChannel(SimulatedDevice device, string name)
        {
            Device = device;
            Name = name;
        }

        public int Available
        {
            get { lock (m_Bytes) return m_Bytes.Count; }
        }

        /// <summary>The board shell that reads what the host writes to this channel, or null.</summary>
        public SimulatedShell Shell;

        /// <summary>The host writes: to the shell that reads the channel, else kept to be read back.</summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            SimulatedShell shell = Shell;
            if (shell != null)
                shell.Receive(this, buffer, offset, count);
            else
                Put(buffer, offset, count);
        }

        /// <summary>The host's message (four bytes, low byte first, where no shell reads the channel).</summary>
        public void Message(uint message)
        {
            SimulatedShell shell = Shell;
            if (shell != null)
                shell.Message(this, message);
            else
                Put(BitConverter.GetBytes(message), 0, 4);
        }

        /// <summary>Bytes for the host to read.</summary>
        public void Put(byte[] buffer, int offset, int count)
        {
            lock (m_Bytes)
            {
                for (int i = 0; i < count; i++)
                    m_Bytes.Enqueue(buffer[offset + i]);
                if (m_Bytes.Count > 0)
                    HasData.Set();
            }
        }

        /// <summary>Takes up to count bytes that are there now.</summary>
        public int Take(byte[] buffer, int offset, int count)
        {
            lock (m_Bytes)
            {
                int n = Math.Min(count, m_Bytes.Count);
                for (int i = 0; i < n; i++)
                    buffer[offset + i] = m_Bytes.Dequeue();
                if (m_Bytes.Count == 0)
                    HasData.Reset();
                return n;
            }
        }

        /// <summary>
        /// Takes up to count bytes, waiting up to timeoutMs (negative: no limit) for them; with fill
        /// it waits for all of them, else for the first. Returns the number taken.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count, int timeoutMs, bool fill)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(Math.Max(timeoutMs, 0));
            int total = 0;
            while (total < count)
            {
                total += Take(buffer, offset + total, count - total);
                if (total == count || (!fill && total > 0))
                    break;
                int left = timeoutMs < 0 ? Timeout.Infinite : (int)Math.Max(0, (end - DateTime.UtcNow).TotalMilliseconds);
                if (left == 0 || !HasData.WaitOne(left))
                    break;
            }
            return total;
        }

        public void Drain()
        {
            lock (m_Bytes)
            {
                m_Bytes.Clear();
                HasData.Reset();
            }
        }
    }
}
