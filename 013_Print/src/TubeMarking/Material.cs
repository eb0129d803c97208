/*
 * Material codes that pack a category and each name's number into one integer.
 */
namespace Print.TubeMarking
{
    public enum Material
    {
        /// <summary>
        /// Value is category times 1000 plus the number times 100, e.g. Label12 = 100000 + 1200 =
        /// 101200, HeatShrinkTube10 = 301000.
        /// </summary>
        Label6 = 100 * 1000 + 6 * 100,
        Label9 = 100 * 1000 + 9 * 100,
        Label12 = 100 * 1000 + 12 * 100,
        Tube1 = 200 * 1000 + 100,
        Tube2 = 200 * 1000 + 200,
        Tube4 = 200 * 1000 + 400,
        Tube6 = 200 * 1000 + 600,
        Tube8 = 200 * 1000 + 800,
        HeatShrinkTube2 = 300 * 1000 + 200,
        HeatShrinkTube4 = 300 * 1000 + 400,
        HeatShrinkTube6 = 300 * 1000 + 600,
        HeatShrinkTube8 = 300 * 1000 + 800,
        HeatShrinkTube10 = 300 * 1000 + 1000,
        DesignationStrip4 = 400 * 1000 + 400
    }
}
