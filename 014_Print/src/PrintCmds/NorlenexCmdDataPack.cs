/*
 * Models a printer reply frame: byte 0 is the callback flag, bytes 1–2 are a little-endian length,
 * byte 3 the callback command, and the last byte a checksum. IsValidData checks a received list
 * against that layout, and Parse then wraps the list without checking it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Print.PrintCmds
{
    /// <summary>
    /// A reply frame from a Norlenex printer: flag byte, 2-byte length, command at byte 3, and a
    /// trailing checksum.
    /// </summary>
    public class NorlenexCmdDataPack
    {
        public NorlenexCmdDataPack()
        {
            Data = new List<byte>();
        }
        public NorlenexCallbackCmd CallbackCmd
        {
            get;
            set;
        }
        public List<byte> Data
        {
            get;
            set;
        }
        public int ReceivedLength
        {
            get;
            set;
        }
        public int Length
        {
            get;
            set;
        }

        /// <summary>
        /// Sums the first length bytes. Byte addition wraps modulo 256, so 0xF0 + 0x20 gives 0x10.
        /// </summary>
        public static byte GetVerifyCode(List<byte> data, int length)
        {
            byte result = 0;
            for (int i = 0; i < length; i++)
            {
                result += data[i];
            }
            return result;
        }

        /// <summary>
        /// Reads data[3] without checks, so the list needs at least four bytes; run IsValidData
        /// first. The pack keeps the caller's list itself, and Length excludes the checksum.
        /// </summary>
        public static NorlenexCmdDataPack Parse(List<byte> data)
        {
            NorlenexCmdDataPack pack = new NorlenexCmdDataPack();
            pack.Data = data;
            pack.CallbackCmd = (NorlenexCallbackCmd)data[3];
            pack.Length = data.Count - 1;
            return pack;
        }

        public static bool IsValidData(List<byte> data)
        {
            if (data == null || data.Count < 5)
                return false;
            if (data[0] != NorlenexPrintCmdBytes.CallbackFlag)
                return false;
            // Example: {0x0A, 0x04, 0x00, 0x01, 0x0F} gives length 4, which equals Count - 1, and
            // 0x0A+0x04+0x00+0x01 = 0x0F matches the last byte, so the frame is valid.
            int length = data[1] + data[2] * 256;
            if (length != data.Count - 1)
                return false;
            if (GetVerifyCode(data, length) != data.Last())
                return false;

            return true;
        }

    }
}
