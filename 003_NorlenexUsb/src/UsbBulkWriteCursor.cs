/*
 * Offset arithmetic for chunked bulk writes: NextChunkLength caps a chunk by the bytes left, e.g.
 * offset 10000 of 12000 with chunk 5000 gives 2000, and Advance adds only positive counts, never
 * past dataLength.
 */
namespace norlenex.USB
{
    public static class UsbBulkWriteCursor
    {
        public const int DefaultChunkSize = 5000;

        public static int Advance(int offset, int bytesWritten, int dataLength)
        {
            if (bytesWritten <= 0)
            {
                return offset;
            }

            var next = offset + bytesWritten;
            return next > dataLength ? dataLength : next;
        }

        public static int NextChunkLength(int offset, int dataLength, int chunkSize)
        {
            if (offset >= dataLength || chunkSize <= 0)
            {
                return 0;
            }

            return System.Math.Min(chunkSize, dataLength - offset);
        }
    }
}
