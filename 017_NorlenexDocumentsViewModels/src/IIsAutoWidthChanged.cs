/*
 * Callback contract that is handed the new auto-width state as a boolean.
 */
namespace Norlenex.Documents.ViewModels
{
    public interface IIsAutoWidthChanged
    {
        void OnIsAutoWidthChanged(bool isAutoWidth);
    }
}
