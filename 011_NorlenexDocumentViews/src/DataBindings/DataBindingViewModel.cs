/*
 * Observable base for binding view models. It keeps the binding model and its target, both fixed
 * by the constructor, and offers a Dispose that does nothing here and that subclasses override to
 * detach their document handlers.
 */
using Norlenex.Document.Views.Elements.Tables;
using Avalonia.Controls.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using Norlenex.Documents.ViewModels.DataBindings;

namespace Norlenex.Document.Views.DataBindings
{
    public class DataBindingViewModel : ObservableObject
    {
        public DataBindingViewModel(DataBinding dataBinding, IDataBindingTarget target)
        {
            this.Model = dataBinding;

            this.Target = target;
        }

        public DataBinding Model
        {
            get;
            private set;
        }

        public IDataBindingTarget Target
        {
            get;
            private set;
        }

        public virtual void Dispose()
        {
        }
    }
}
