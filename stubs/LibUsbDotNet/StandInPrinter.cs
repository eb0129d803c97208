// Stand-in for a USB label printer behind the LibUsbDotNet stand-in; not a printer emulation.
// Settings (environment variables):
//   NORLENEX_STUB_USB_VID / NORLENEX_STUB_USB_PID  hex ids of the one device presented (e.g. 195F / 0001);
//                                                  unset: no device is presented.
//   NORLENEX_STUB_USB_FILE                         file that every byte the device receives is appended to.
//   NORLENEX_STUB_USB_NAME                         name the device reports to a name query.
//   NORLENEX_STUB_USB_ERROR                        hex error byte of an ESC printer (e.g. 04: out of
//                                                  paper); set: the device reports an error to the
//                                                  state query and this byte to the error query.
//   NORLENEX_STUB_USB_TYPE                         a GarviMex printer's type (decimal, e.g. 19: PTM_300HC),
//                                                  its answer to the type query; unset: no answer.
//   NORLENEX_STUB_USB_RIBBON                       a GarviMex printer's ribbon colour code (hex, e.g. 0B:
//                                                  black), its answer to the ribbon query; unset: no answer.
//   NORLENEX_STUB_USB_PAPER                        a PT3100's tape width in mm (6, 9, 12, 18, 24; another
//                                                  value or unset: no tape), its answer to the paper-size query.
// It answers the status and name queries of the printers' protocols and a GarviMex print's finish
// command (Replies), a PT3100's command frames (Pt3100Replies), a carving printer's carving data
// with its carving-finished reply (CarvingReplies), and nothing else.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace LibUsbDotNet
{
    public sealed class StandInPrinter
    {
        private static readonly object Sync = new object();
        private static StandInPrinter _current;
        private readonly Queue<byte[]> _replies = new Queue<byte[]>();
        private readonly List<byte> _frame = new List<byte>();
        private int _carvingLeft;

        private StandInPrinter(int vid, int pid, string file, string name, string error)
        {
            VendorId = vid;
            ProductId = pid;
            FilePath = file;
            Name = name;
            Error = error;
        }

        public int VendorId { get; }
        public int ProductId { get; }
        public string FilePath { get; }
        public string Name { get; }
        public string Error { get; }

        /// <summary>The device the settings describe now, or null when no ids are set.</summary>
        public static StandInPrinter Current
        {
            get
            {
                string vid = Environment.GetEnvironmentVariable("NORLENEX_STUB_USB_VID");
                string pid = Environment.GetEnvironmentVariable("NORLENEX_STUB_USB_PID");
                string file = Environment.GetEnvironmentVariable("NORLENEX_STUB_USB_FILE");
                string name = Environment.GetEnvironmentVariable("NORLENEX_STUB_USB_NAME");
                string error = Environment.GetEnvironmentVariable("NORLENEX_STUB_USB_ERROR");
                lock (Sync)
                {
                    if (string.IsNullOrWhiteSpace(vid) || string.IsNullOrWhiteSpace(pid))
                    {
                        _current = null;
                        return null;
                    }
                    int v = Convert.ToInt32(vid, 16), p = Convert.ToInt32(pid, 16);
                    if (_current == null || _current.VendorId != v || _current.ProductId != p
                        || _current.FilePath != file || _current.Name != name || _current.Error != error)
                    {
                        _current = new StandInPrinter(v, p, file, name, error);
                    }
                    return _current;
                }
            }
        }

        /// <summary>Queries of the printers' protocols and the reply of a ready device.</summary>
        private IEnumerable<(byte[] Query, byte[] Reply)> Replies()
        {
            byte[] name = Encoding.ASCII.GetBytes((Name ?? string.Empty) + "\0");
            // Wide printers (&ER&): 0x0D, -, 0x63, -, error 0, state 0 (not busy), -.
            yield return (Encoding.ASCII.GetBytes("&ER&"), new byte[] { 0x0D, 0x00, 0x63, 0x00, 0x00, 0x00, 0x00 });
            // TSPL status (ESC ! ?): 0 = ready.
            yield return (new byte[] { 0x1B, 0x21, 0x3F }, new byte[] { 0x00 });
            if (!string.IsNullOrEmpty(Name))
            {
                // Name queries (PrintCmdBytes.GetNameCmd / GetNameCmd2, see the README).
                yield return (new byte[] { 0x1D, 0x49, 0x43 }, name);
                yield return (new byte[] { 0x1B, 0x40, 0x1D, 0x49, 0x43 }, name);
            }
            // ESC state query (ESCCommandBytes.GetState, see the README): bit 4 error, bit 5 busy;
            // the error query (GetError): the error's bit (bit n: PrinterError n).
            if (string.IsNullOrWhiteSpace(Error))
            {
                yield return (new byte[] { 0x10, 0x04, 0x01 }, new byte[] { 0x00 });
            }
            else
            {
                yield return (new byte[] { 0x10, 0x04, 0x01 }, new byte[] { 0x10 });
                yield return (new byte[] { 0x10, 0x04, 0x03 }, new byte[] { Convert.ToByte(Error, 16) });
            }
            // Tube printers' state and error queries (CustomCommandBytes, see the README): bit 4
            // ready, no error bits.
            yield return (new byte[] { 0x1F, 0x3E, 0x03 }, new byte[] { 0x10 });
            yield return (new byte[] { 0x1F, 0x3E, 0x04 }, new byte[] { 0x00 });
            // GarviMex printers (GarviMexPrinter): the type query echoes its first three bytes and
            // the type; the ribbon query 81 and the colour code; the state query (10 04 04) two
            // bytes with the sensor bits 7 set (idle, lid closed, paper in).
            string type = Environment.GetEnvironmentVariable("NORLENEX_STUB_USB_TYPE");
            string ribbon = Environment.GetEnvironmentVariable("NORLENEX_STUB_USB_RIBBON");
            if (!string.IsNullOrWhiteSpace(type))
            {
                yield return (new byte[] { 0x12, 0x53, 0x41, 0x1B, 0x40 }, new byte[] { 0x12, 0x53, 0x41, Convert.ToByte(type) });
            }
            if (!string.IsNullOrWhiteSpace(ribbon))
            {
                yield return (new byte[] { 0x1D, 0x49, 0x36, 0x22 }, new byte[] { 0x81, Convert.ToByte(ribbon, 16) });
            }
            yield return (new byte[] { 0x10, 0x04, 0x04 }, new byte[] { 0x80, 0x80 });
            // The finish command (1D 56 42 00) that ends a GarviMex print, whose reply the carving
            // printer waits for: the state's two bytes with bits 3-4 at 2 (print finished).
            yield return (new byte[] { 0x1D, 0x56, 0x42, 0x00 }, new byte[] { 0x90, 0x80 });
        }

        /// <summary>
        /// A PT3100 (0483/5054) answers each command frame it receives (53, then sequence,
        /// command, status, parameters and checksum with 53/5E/50 escaped as 5E 03/0E/00, then
        /// 50) with a frame of the same sequence and command, status normal: the paper-size query
        /// (51) with the tape's code, the state query (52) with 0 0 (idle); image rows (22) are
        /// not answered.
        /// </summary>
        private IEnumerable<byte[]> Pt3100Replies(byte[] data)
        {
            if (VendorId != 0x0483 || ProductId != 0x5054)
            {
                yield break;
            }
            foreach (byte b in data)
            {
                if (b == 0x53)
                {
                    _frame.Clear();
                }
                _frame.Add(b);
                if (b != 0x50 || _frame[0] != 0x53)
                {
                    continue;
                }
                var body = new List<byte>();
                for (int i = 1; i < _frame.Count - 1; i++)
                {
                    body.Add(_frame[i] != 0x5E ? _frame[i] : _frame[++i] == 0x03 ? (byte)0x53 : _frame[i] == 0x0E ? (byte)0x5E : (byte)0x50);
                }
                _frame.Clear();
                if (body.Count < 4 || body[1] == 0x22)
                {
                    continue;
                }
                string paper = Environment.GetEnvironmentVariable("NORLENEX_STUB_USB_PAPER");
                int tape = Array.IndexOf(new[] { "6", "9", "12", "18", "24" }, paper);
                var reply = new List<byte> { body[0], body[1], 0x00 };
                reply.AddRange(body[1] == 0x51 ? new[] { (byte)(tape < 0 ? 5 : tape) } : body[1] == 0x52 ? new byte[] { 0, 0 } : new byte[0]);
                reply.Add((byte)reply.Sum(v => v));
                var frame = new List<byte> { 0x53 };
                foreach (byte v in reply)
                {
                    frame.AddRange(v == 0x53 ? new byte[] { 0x5E, 0x03 } : v == 0x5E ? new byte[] { 0x5E, 0x0E } : v == 0x50 ? new byte[] { 0x5E, 0x00 } : new[] { v });
                }
                frame.Add(0x50);
                yield return frame.ToArray();
            }
        }

        /// <summary>
        /// A carving printer switched to carving mode (00 00 1A 3C 4D 5E 6F and the carving data's
        /// length, 4 bytes, low byte first) answers 1D 67 53 00 (carving finished) once it has
        /// received that many bytes of carving data.
        /// </summary>
        private IEnumerable<byte[]> CarvingReplies(byte[] data)
        {
            byte[] switchCmd = { 0x00, 0x00, 0x1A, 0x3C, 0x4D, 0x5E, 0x6F };
            int at = Enumerable.Range(0, Math.Max(0, data.Length - switchCmd.Length - 3)).FirstOrDefault(i => data.Skip(i).Take(switchCmd.Length).SequenceEqual(switchCmd), -1);
            if (at >= 0)
            {
                _carvingLeft = BitConverter.ToInt32(data, at + switchCmd.Length);
                data = data.Skip(at + switchCmd.Length + 4).ToArray();
            }
            else if (_carvingLeft <= 0)
            {
                yield break;
            }
            _carvingLeft -= data.Length;
            if (_carvingLeft <= 0)
            {
                yield return new byte[] { 0x1D, 0x67, 0x53, 0x00 };
            }
        }

        /// <summary>Appends what the device receives to the file and queues the answer to a query.</summary>
        public void Receive(byte[] buffer, int offset, int count)
        {
            byte[] data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);
            lock (Sync)
            {
                if (!string.IsNullOrEmpty(FilePath))
                {
                    using (var stream = new FileStream(FilePath, FileMode.Append, FileAccess.Write))
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
                var answer = Replies().FirstOrDefault(r => r.Query.SequenceEqual(data));
                foreach (var reply in Pt3100Replies(data).Concat(CarvingReplies(data)).Prepend(answer.Reply).Where(r => r != null))
                {
                    _replies.Enqueue(reply);
                    Monitor.PulseAll(Sync);
                }
            }
        }

        /// <summary>Waits up to timeout ms for an answer; 0 bytes when none comes.</summary>
        public int Send(byte[] buffer, int timeout)
        {
            lock (Sync)
            {
                var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
                while (_replies.Count == 0)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(Sync, left))
                    {
                        return 0;
                    }
                }
                byte[] reply = _replies.Dequeue();
                int length = Math.Min(reply.Length, buffer.Length);
                Array.Copy(reply, buffer, length);
                return length;
            }
        }
    }
}
