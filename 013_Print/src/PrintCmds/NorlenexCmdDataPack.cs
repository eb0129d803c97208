/*
 * Wraps a reply packet read from the printer. Call IsValidData on the raw bytes before Parse,
 * because Parse does no checks. A valid packet starts with CallbackFlag, holds a little-endian
 * length in bytes 1 and 2 that equals the count minus one, and ends with the byte sum of
 * everything before that last byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Print.PrintCmds
{
    public class NorlenexCmdDataPack
    {
        public NorlenexCmdDataPack()
        {
            this.Data = new List<byte>();
        }

        public NorlenexCallbackCmd CallbackCmd { get; set; }

        public List<byte> Data { get; set; }

        public int ReceivedLength { get; set; }

        public int Length { get; set; }

        /// <summary>
        /// length 应该是有效数据长度 
        /// </summary>
        /// <param name="data"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static byte GetVerifyCode(List<byte> data, int length)
        {
            byte result = 0;
            for (int i = 0; i < length; i++)
            {
                // Byte addition wraps modulo 256. For example, {0x0A,0x04,0x00,0xF8} sums to
                // 0x106, so the code is 0x06.
                result += data[i];
            }
            return result;
        }

        public static NorlenexCmdDataPack Parse(List<byte> data)
        {
            var p = new NorlenexCmdDataPack();
            p.Data = data;
            p.CallbackCmd = (NorlenexCallbackCmd)data[3];
            p.Length = data.Count - 1;      // 除去最后一个校验位
            return p;
        }

        public static bool IsValidData(List<byte> data)
        {
            if (data == null || data.Count < 5) return false;
            if (data[0] != NorlenexPrintCmdBytes.CallbackFlag) return false;
            int lenDef = data[1] + (data[2] * 256);
            if (lenDef != data.Count - 1) return false;
            if (GetVerifyCode(data, lenDef) != data.Last()) return false;

            return true;
        }
    }
}
