// Stand-in for the payment check of the base library that 011 DocumentPreviewGrid names
// (Norlenex.Document.Views.Base.BaseLibraryPayment); the library is not in the tree. A billing
// stand-in: it always answers that the advanced version is not paid for.
namespace Norlenex.Document.Views.Base
{
    public static class BaseLibraryPayment
    {
        public static bool IsAdvanceVersion()
        {
            return false;
        }
    }
}
