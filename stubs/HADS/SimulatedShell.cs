// Part of the simulated device that stands in for the native hardware layer (outside HADS): the shell
// of a board behind a non-transparent bridge, the board program that reads the board's channel
// "hostShell-control" (<Shell device=".." readDimm=".." dimm=".." imageFlash=".."/> in the device
// file; on a board without one, that channel gives back what was written to it). Each line
// "open COMMAND" written to the control channel opens a reply channel of its own: the shell puts that
// channel's name and a newline on the control channel, runs the command with the reply channel as its
// input and output and, when the command ends, posts its exit status as the board's completion
// message (kept on the device under the completion-message control code, which the driver session
// hands back). Other lines are no requests and are dropped. A command line splits as a shell splits
// it: a double-quoted argument is one argument, with \\, \", \$ and \` unescaped. It runs only the
// board tools HADS calls (ADDR names the board's one DIMM):
//   readDimm -a ADDR -v      the tool's version (readDimm="A.major.minor.release")
//   readDimm -a ADDR -r      one "index hexbyte" line per byte of the DIMM's SPD EEPROM (dimm="...")
//   readDimm -a ADDR         the module size from the SPD's rank count and rank density ("2048MB")
//   dd of=FILE               keeps what is written to its channel up to the end-of-input message
//                            (the host's message on that channel) as the board file FILE
//   progImageFlash -b FILE   programs the board file FILE into the FPGA image flash (the EEPROM
//                            imageFlash="..."), from its first byte
//   progImageFlash -b FILE -n N [-N NAME]
//                            installs the board file FILE as image N under NAME, dated by the board's clock
//   progImageFlash -L        a header line, then "N: DESIGN\tPART\tBUILD DATE\tNAME\tINSTALL DATE" per
//                            installed image (design, part and build date empty: no bit file is read)
//   receiverControl -c       the number of the image loaded (0 before any)
//   receiverControl -p N     loads image N; a slot that holds no image fails and the image loaded stays
//   date -s Y.M.D-H:M        sets the board's clock (until then it is the host's time)
// A tool the board lacks prints "sh: NAME: not found" with status 127; a call a tool does not take
// prints the tool's error with status 1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace HADS
{
    internal class SimulatedShell
    {
        public const string ControlChannel = "hostShell-control";
        private const uint CompletionMessage = Agilent.Physics.RawHardware.NativeDefinitions.DeviceDriverControlCodes.Feldspar_Wbdif_Ioctrl_Get_Iob_Message;
        private readonly SimulatedDevice m_Device;
        private readonly SimulatedChannel m_Control;
        private readonly string m_ReadDimmVersion;
        private readonly SimulatedLatch m_Dimm;
        private readonly SimulatedLatch m_ImageFlash;
        private readonly List<byte> m_Line = new List<byte>();
        private readonly Dictionary<string, byte[]> m_Files = new Dictionary<string, byte[]>();
        /// <summary>The running dd of each channel: the file it writes and the input so far.</summary>
        private readonly Dictionary<SimulatedChannel, KeyValuePair<string, MemoryStream>> m_Copies = new Dictionary<SimulatedChannel, KeyValuePair<string, MemoryStream>>();
        private int m_Opened;
        /// <summary>The installed images by number: their name and install date.</summary>
        private readonly SortedDictionary<uint, KeyValuePair<string, DateTime>> m_Images = new SortedDictionary<uint, KeyValuePair<string, DateTime>>();
        private uint m_LoadedImage;
        /// <summary>The board's clock less the host's, set by date -s.</summary>
        private TimeSpan m_ClockOffset;

        /// <summary>The shell of the device; a null version, DIMM or flash means the board lacks that tool or part.</summary>
        public SimulatedShell(SimulatedDevice device, string readDimmVersion, SimulatedLatch dimm, SimulatedLatch imageFlash)
        {
            m_Device = device;
            m_ReadDimmVersion = readDimmVersion;
            m_Dimm = dimm;
            m_ImageFlash = imageFlash;
            m_Control = device.GetChannel(ControlChannel);
            m_Control.Shell = this;
        }

        /// <summary>Bytes the host wrote: requests on the control channel, or the input of a running dd.</summary>
        public void Receive(SimulatedChannel channel, byte[] buffer, int offset, int count)
        {
            lock (this)
            {
                KeyValuePair<string, MemoryStream> copy;
                if (m_Copies.TryGetValue(channel, out copy))
                {
                    copy.Value.Write(buffer, offset, count);
                    return;
                }
                for (int i = offset; i < offset + count; i++)
                {
                    if (buffer[i] == (byte)'\n')
                    {
                        string line = Encoding.ASCII.GetString(m_Line.ToArray());
                        m_Line.Clear();
                        if (line.StartsWith("open "))
                            Open(line.Substring(5));
                    }
                    else if (buffer[i] != 0)
                    {
                        m_Line.Add(buffer[i]);
                    }
                }
            }
        }

        /// <summary>The host's message on a dd's channel ends its input: the file is written and dd exits 0.</summary>
        public void Message(SimulatedChannel channel, uint message)
        {
            lock (this)
            {
                KeyValuePair<string, MemoryStream> copy;
                if (!m_Copies.TryGetValue(channel, out copy))
                    return;
                m_Files[copy.Key] = copy.Value.ToArray();
                m_Copies.Remove(channel);
                channel.Shell = null;
                Exit(0);
            }
        }

        private void Open(string command)
        {
            string name = "hostShell-" + (++m_Opened);
            SimulatedChannel reply = m_Device.GetChannel(name);
            string[] args = Split(command);
            string tool = args.Length == 0 ? "" : args[0].Substring(args[0].LastIndexOf('/') + 1);
            if (tool == "dd" && args.Length == 2 && args[1].StartsWith("of="))
            {
                m_Copies[reply] = new KeyValuePair<string, MemoryStream>(args[1].Substring(3), new MemoryStream());
                reply.Shell = this;
                Put(m_Control, name + "\n");
                return;
            }

            StringBuilder output = new StringBuilder();
            int status;
            if (tool == "readDimm" && m_ReadDimmVersion != null)
                status = ReadDimm(args, output);
            else if (tool == "progImageFlash" && m_ImageFlash != null)
                status = ProgImageFlash(args, output);
            else if (tool == "receiverControl" && m_ImageFlash != null)
                status = ReceiverControl(args, output);
            else if (tool == "date")
                status = Date(args, output);
            else if (tool == "dd")
                status = Error(output, "dd: usage: dd of=FILE");
            else
                status = Error(output, "sh: " + tool + ": not found", 127);
            Put(reply, output.ToString());
            Put(m_Control, name + "\n");
            Exit(status);
        }

        private int ReadDimm(string[] args, StringBuilder output)
        {
            if (args.Length < 3 || args.Length > 4 || args[1] != "-a")
                return Error(output, "readDimm: usage: readDimm -a ADDR [-r | -v]");
            string option = args.Length == 4 ? args[3] : "";
            if (option == "-v")
            {
                output.Append("readDimm ").Append(m_ReadDimmVersion).Append('\n');
                return 0;
            }
            if (m_Dimm == null)
                return Error(output, "readDimm: no DIMM at " + args[2]);
            byte[] spd = m_Dimm.Memory;
            if (option == "-r")
            {
                for (int i = 0; i < spd.Length; i++)
                    output.AppendFormat("{0} {1:x2}\n", i, spd[i]);
                return 0;
            }
            if (option != "")
                return Error(output, "readDimm: usage: readDimm -a ADDR [-r | -v]");
            // Rank density, one bit: bits 0..4 are 1..16 GB, bits 5..7 are 128..512 MB; byte 5
            // holds the rank count less one in its low three bits.
            int bit = spd.Length < 32 ? -1 : Array.IndexOf(new[] { 1, 2, 4, 8, 16, 32, 64, 128 }, (int)spd[31]);
            if (bit < 0)
                return Error(output, "readDimm: unknown rank density");
            int rankMB = bit < 5 ? 1024 << bit : 128 << (bit - 5);
            output.Append(((spd[5] & 7) + 1) * rankMB).Append("MB\n");
            return 0;
        }

        /// <summary>Splits a command line at blanks; a double-quoted part is one argument with \\, \", \$ and \` unescaped.</summary>
        private static string[] Split(string command)
        {
            List<string> args = new List<string>();
            StringBuilder arg = new StringBuilder();
            bool inArg = false, quoted = false;
            for (int i = 0; i < command.Length; i++)
            {
                char c = command[i];
                if (quoted && c == '\\' && i + 1 < command.Length && "\\\"$`".IndexOf(command[i + 1]) >= 0)
                    arg.Append(command[++i]);
                else if (c == '"')
                    quoted = !quoted;
                else if (c == ' ' && !quoted)
                {
                    if (inArg)
                        args.Add(arg.ToString());
                    arg.Clear();
                    inArg = false;
                    continue;
                }
                else
                    arg.Append(c);
                inArg = true;
            }
            if (inArg)
                args.Add(arg.ToString());
            return args.ToArray();
        }

        private int ProgImageFlash(string[] args, StringBuilder output)
        {
            byte[] image;
            uint number = 0;
            if (args.Length == 2 && args[1] == "-L")
            {
                output.Append("Image: Design\tPart\tBuild date\tName\tInstall date\n");
                foreach (KeyValuePair<uint, KeyValuePair<string, DateTime>> installed in m_Images)
                    output.AppendFormat("{0}: \t\t\t{1}\t{2:yyyy-MM-dd HH:mm}\n", installed.Key, installed.Value.Key, installed.Value.Value);
                return 0;
            }
            bool numbered = (args.Length == 5 || (args.Length == 7 && args[5] == "-N")) && args[3] == "-n" && uint.TryParse(args[4], out number);
            if ((args.Length != 3 && !numbered) || args[1] != "-b")
                return Error(output, "progImageFlash: usage: progImageFlash -b FILE [-n N [-N NAME]] | -L");
            if (!m_Files.TryGetValue(args[2], out image))
                return Error(output, "progImageFlash: " + args[2] + ": No such file or directory");
            if (numbered)
            {
                m_Images[number] = new KeyValuePair<string, DateTime>(args.Length == 7 ? args[6] : "", DateTime.Now + m_ClockOffset);
                return 0;
            }
            if (image.Length > m_ImageFlash.Memory.Length)
                return Error(output, "progImageFlash: " + args[2] + " does not fit the image flash");
            Buffer.BlockCopy(image, 0, m_ImageFlash.Memory, 0, image.Length);
            return 0;
        }

        private int ReceiverControl(string[] args, StringBuilder output)
        {
            uint number;
            if (args.Length == 2 && args[1] == "-c")
            {
                output.Append(m_LoadedImage).Append('\n');
                return 0;
            }
            if (args.Length != 3 || args[1] != "-p" || !uint.TryParse(args[2], out number))
                return Error(output, "receiverControl: usage: receiverControl -c | -p N");
            if (!m_Images.ContainsKey(number))
                return Error(output, "receiverControl: no image " + number);
            m_LoadedImage = number;
            return 0;
        }

        private int Date(string[] args, StringBuilder output)
        {
            DateTime time;
            if (args.Length != 3 || args[1] != "-s")
                return Error(output, "date: usage: date -s Y.M.D-H:M");
            if (!DateTime.TryParseExact(args[2], "yyyy.M.d-H:m", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                return Error(output, "date: invalid date '" + args[2] + "'");
            m_ClockOffset = time - DateTime.Now;
            return 0;
        }

        private static int Error(StringBuilder output, string message, int status = 1)
        {
            output.Append(message).Append('\n');
            return status;
        }

        private static void Put(SimulatedChannel channel, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            channel.Put(bytes, 0, bytes.Length);
        }

        private void Exit(int status)
        {
            lock (m_Device.Controls)
                m_Device.Controls[CompletionMessage] = new[] { (uint)status };
        }
    }
}
