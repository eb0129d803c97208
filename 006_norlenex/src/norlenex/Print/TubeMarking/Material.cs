/*
 * Tube-marking media. Material uses six-digit codes whose leading digit groups the kinds: 1
 * labels, 2 tubes, 3 heat-shrink tubes, 4 designation strips.
 */
namespace norlenex.Print.TubeMarking
{
    public enum Material
    {
        Label6 = 100600,
        Label9 = 100900,
        Label12 = 101200,
        Tube1 = 200100,
        Tube2 = 200200,
        Tube4 = 200400,
        Tube6 = 200600,
        Tube8 = 200800,
        HeatShrinkTube2 = 300200,
        HeatShrinkTube4 = 300400,
        HeatShrinkTube6 = 300600,
        HeatShrinkTube8 = 300800,
        HeatShrinkTube10 = 301000,
        DesignationStrip4 = 400400
    }

    /// <summary>
    /// P800Material counts from 0 and lacks Tube2, Tube8, HeatShrinkTube8, HeatShrinkTube10 and
    /// DesignationStrip4, so a value cast to Material does not name the same medium.
    /// </summary>
    public enum P800Material
    {
        Label6,
        Label9,
        Label12,
        Tube1,
        Tube4,
        Tube6,
        HeatShrinkTube2,
        HeatShrinkTube4,
        HeatShrinkTube6,
    }
}
