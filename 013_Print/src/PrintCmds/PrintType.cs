/*
 * Marks a print as a normal job or a change job.
 */
namespace Print.PrintCmds
{
    public enum PrintType
    {
        Normal = 0x00,
        Change = 0x01
    }
}
