/*
 * Base view model that pairs a DataBinding model with the target element it feeds. Both are set
 * once in the constructor through private setters that raise change notifications only when the
 * value differs. Dispose does nothing here; it is virtual so derived classes can release their
 * event subscriptions.
 */
using System;
using Norlenex.Documents.DataBindings;
using Utils.MVVM;

namespace Norlenex.Documents.ViewModels.DataBindings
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
            get { return model; }
            private set
            {
                if (object.Equals(model, value))
                    return;
                model = value;

                this.OnPropertyChanged("Model");
            }
        }
        private DataBinding model;

        public IDataBindingTarget Target
        {
            get { return target; }
            private set
            {
                if (object.Equals(target, value))
                    return;
                target = value;

                this.OnPropertyChanged("Target");
            }
        }
        private IDataBindingTarget target;

        public virtual void Dispose()
        {
        }
    }
}
