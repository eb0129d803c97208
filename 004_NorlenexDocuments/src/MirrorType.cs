/*
 * Mirror direction options, and tail directions numbered from 1, not 0.
 */
namespace Norlenex.Documents
{
	public enum MirrorType
	{
		None,

		UpDown,

		LeftRight,	
	}
}

namespace Norlenex.Documents
{
	public enum TailDirection
	{
        Up = 1,
		Down = 2,
        Left = 3,
		Right = 4,
    }
}
