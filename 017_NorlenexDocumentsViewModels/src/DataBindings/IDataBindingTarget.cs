/*
 * Binding target contract: it reports its owning DocumentViewModel, takes a current value, returns
 * an original value, and is notified when the bound value changes.
 */
using Norlenex.Documents.ViewModels;
using Norlenex.Document.Views.ViewModels;

namespace Norlenex.Documents.ViewModels.DataBindings
{
    public interface IDataBindingTarget
    {
        DocumentViewModel OwnerDocument { get; }

        void SetCurrentValue(object value);

        object GetOriginalValue();
        

        void OnBindingValueChanged();
    }
}
