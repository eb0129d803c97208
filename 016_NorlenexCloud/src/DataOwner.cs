/*
 * Names the two owner values; with Public, every cloud copy counts as changed during refresh.
 */
using System.Runtime;

namespace Norlenex.Cloud
{
    public class DataOwner
    {
        public readonly static string Public = "Public";
        public readonly static string Default = "Default";
    }
}
