/*
 * Optional printer capability that returns a material instruction code, which may be null.
 */
namespace norlenex.Print.TubeMarking
{
    public interface IGetMaterialInstructEnabledPrinter
    {
        int? GetMaterialInstruct();
    }
}
