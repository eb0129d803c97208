/*
 * Stores a numeric step for an auto-increasing binding and wraps it in a view model that derives a
 * per-page value from the target's original value. The view model subscribes to its target's owner
 * document and, when PageNumber changes, tells the target its bound value changed; GetValue adds
 * Increment times the page index to the original value. Dispose must be called to detach the
 * handler from the owner document.
 */
using System.ComponentModel;
using norlenex.Util;
using Norlenex.Documents.DataBindings;
using Norlenex.Documents.ViewModels.DataBindings;

namespace Norlenex.Document.Views.DataBindings
{
    public class AutoIncreaseDataBinding : DataBinding
    {
        public AutoIncreaseDataBinding() : base()
        {
            // Default step of 1, so page n adds n to the original value unless it is changed.
            this.Increment = 1;
        }

        public double Increment
        {
            get;
            set;
        }

        public override DataBindingType GetBindingType()
        {
            return DataBindingType.AutoIncrease;
        }
    }

    public class AutoIncreaseDataBindingViewModel :
        DataBindingViewModel
    {
        public AutoIncreaseDataBindingViewModel(AutoIncreaseDataBinding dataBinding, IDataBindingTarget target) :
            base(dataBinding, target)
        {
            // The typed Model hides the base property; the base constructor has already stored
            // this same object as the untyped Model.
            this.Model = dataBinding;
            target.OwnerDocument.PropertyChanged +=
                    OwnerDocument_PropertyChanged;
        }

        private void OwnerDocument_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageNumber")
            {
                // Only signals the target; no value is computed in this handler.
                this.Target.OnBindingValueChanged();
            }
        }

        public new AutoIncreaseDataBinding Model
        {
            get;
            private set;
        }

        static string GetFormat(string valueString)
        {
            string format = "";

            foreach (var c in valueString)
            {
                if (c != '.')
                {
                    format += '0';
                }
                else
                {
                    format += '.';
                }
            }

            return format;
        }
        public virtual object? GetValue(int pageIndex)
        {
            var value = this.Target.GetOriginalValue();
            if (value == null)
            {
                return null;
            }

            // Page 0 and negative indexes return the original value unchanged. For page 3,
            // Increment 1 and an original value of 10, the string "10" and 3.0 go to
            // BigValueUtil.Add.
            if (pageIndex > 0)
            {
                var valueString = value.ToString();
                return (new BigValueUtil()).Add(valueString!, Increment * pageIndex);
            }
            else
            {
                return value;
            }
        }
        public double Increment
        {
            get
            {
                return this.Model.Increment;
            }
            set
            {
                // Raises PropertyChanged only on a real change.
                if (this.Model.Increment != value)
                {
                    this.Model.Increment = value;
                    OnPropertyChanged(nameof(Increment));
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            this.Target.OwnerDocument.PropertyChanged -=
                    OwnerDocument_PropertyChanged;
        }

        ~AutoIncreaseDataBindingViewModel()
        {
        }
    }
}
