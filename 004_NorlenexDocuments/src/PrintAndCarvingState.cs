/*
 * Print, carving, or both; Both is value zero and the default.
 */
namespace Norlenex.Documents
{
	public enum PrintAndCarvingState
	{
		Both,
		CarvingOnly,
		PrintOnly
	}
}
