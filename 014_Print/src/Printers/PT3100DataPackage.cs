/*
 * Builds and parses the framed packets exchanged with the PT-3100P. A frame is the start byte
 * 0x53, then the sequence number, command type, status, parameters and a one-byte checksum, all
 * escaped, then the end byte 0x50. GetCommandData produces a frame from the properties, and
 * GetResponse reverses it by unescaping, checking the checksum and rebuilding a package, or
 * returns null. Escaping replaces any 0x53, 0x5E or 0x50 inside the body with 0x5E followed by a
 * code, so start and end bytes appear only at the frame edges.
 */
using norlenex.Print.Printers;
using System.Collections.Generic;
using System.Linq;

namespace norlenex.Print.Printers
{
    public class PT3100DataPackage
    {
        public const byte CommandStart = 0x53;
        public const byte CommandEnd = 0x50;
        public const byte TransCodeFlag = 0x5E;
        public PT3100DataPackage(PT3100PCommandType commandType)
        {
            CommandType = commandType;
            Parameters = new List<byte>();
        }
        /// <summary>
        /// Stores the given list itself, not a copy, so later changes to it alter the packet.
        /// </summary>
        public PT3100DataPackage(PT3100PCommandType commandType, List<byte> parameters)
        {
            CommandType = commandType;
            Parameters = parameters;
        }
        public byte SequenceNo { get; set; }
        public PT3100PCommandType CommandType { get; set; }
        public PT3100PCommandStatus Status { get; set; }
        public List<byte> Parameters { get; set; }
        /// <summary>
        /// The checksum is computed before escaping, over the raw body bytes, and is then escaped
        /// along with them.
        /// </summary>
        public virtual byte[] GetCommandData()
        {
            List<byte> package = new List<byte>();
            package.Add(CommandStart);
            List<byte> listData = new List<byte>();
            listData.Add(this.SequenceNo);
            listData.Add((byte)CommandType);
            listData.Add((byte)Status);
            if (Parameters != null)
            {
                listData.AddRange(Parameters);
            }
            byte checkSum = GetCheckSum(listData);
            listData.Add(checkSum);
            listData = GetEncodedData(listData);
            package.AddRange(listData);
            package.Add(CommandEnd);
            return package.ToArray();
        }
        public static byte GetCheckSum(List<byte> data)
        {
            return GetCheckSum(data, 0, data.Count - 1);
        }
        /// <summary>
        /// Sums the bytes from startIndex through endIndex inclusive and keeps the low 8 bits, e.g.
        /// 0x20 + 0xF0 = 0x110 gives 0x10; an empty range gives 0.
        /// </summary>
        public static byte GetCheckSum(List<byte> data, int startIndex, int endIndex)
        {
            int value = 0;
            for (int i = startIndex; i <= endIndex; i++)
            {
                value += data[i];
            }
            return (byte)value;
        }
        protected static void AddValue(List<byte> package, byte value)
        {
            switch (value)
            {
                case CommandStart: package.Add(TransCodeFlag); package.Add(0x03); break;
                case TransCodeFlag: package.Add(TransCodeFlag); package.Add(0x0E); break;
                case CommandEnd: package.Add(TransCodeFlag); package.Add(0x00); break;
                default: package.Add(value); break;
            }
        }
        protected static List<byte> GetEncodedData(List<byte> data)
        {
            List<byte> package = new List<byte>();

            foreach (var item in data)
            {
                AddValue(package, item);
            }
            return package;
        }
        /// <summary>
        /// Unescapes a whole frame including its edge bytes; a 0x5E followed by an unlisted code
        /// yields 0x5E itself and drops the code.
        /// </summary>
        protected static List<byte> GetActualData(byte[] data)
        {
            List<byte> package = new List<byte>();
            for (int i = 0; i < data.Length; i++)
            {
                byte value = data[i];
                if (value == TransCodeFlag)
                {
                    i++;                    
                    byte transCode = data[i];
                    switch (transCode)
                    {
                        case 0x03: value = CommandStart; break;
                        case 0x0E: value = TransCodeFlag; break;
                        case 0x00: value = CommandEnd; break;
                    }
                }
                package.Add(value);
            }
            return package;
        }
        /// <summary>
        /// After unescaping, index 0 is the start byte, 1 the sequence number, 2 the command type
        /// and 3 the status; the last two are the checksum and the end byte, and everything from
        /// index 4 up to the checksum is parameters. The minimum length of 6 is checked on the
        /// escaped bytes.
        /// </summary>
        public static PT3100DataPackage GetResponse(byte[] data)
        {
            if (data == null || data.Length < 6)
                return null;
            if (data[0] != CommandStart)
                return null;
            if (data.Last() != CommandEnd)
                return null;
            var dataArray = GetActualData(data);
            var checkSum = GetCheckSum(dataArray, 1, dataArray.Count - 3);
            if (checkSum == dataArray[dataArray.Count - 2])
            {
                var commandType = (PT3100PCommandType)dataArray[2];
                PT3100DataPackage package = new PT3100DataPackage(commandType) { SequenceNo = dataArray[1], Status = (PT3100PCommandStatus)dataArray[3], Parameters = new List<byte>() };
                for (int i = 4; i < dataArray.Count - 2; i++)
                {
                    package.Parameters.Add(dataArray[i]);
                }
                return package;
            }
            return null;
        }
    }
}
