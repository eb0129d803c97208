/*
 * Two repeat orders, named after the sequences they produce: M112233 (0) and M123123 (1).
 */
namespace norlenex.Print.TubeMarking
{
    public enum RepeatMode
    {
        M112233 = 0,
        M123123 = 1
    }
}
