/*
 * Base view model for one barcode symbology. It reads its text from the owning BarCodeViewModel
 * through Parent. Subclasses supply CodeSystem and may replace DefaultText, Initialize,
 * OnTextChanged and IsValid.
 */
using Codes.BarCodes;
using Utils.MVVM;

namespace Norlenex.Documents.ViewModels.Codes
{
    public abstract class BarCodeDetailViewModel : ObservableObject
    {

        public abstract BarCodeSystem CodeSystem { get; }

        public virtual string DefaultText { get { return "12345678"; } }
        /// <summary>
        /// Setting a different parent also raises IsValid, because validity is computed from
        /// Parent.Text. Parent must be set before IsValid is read.
        /// </summary>
        public BarCodeViewModel Parent
        {
            get { return _parent; }
            set
            {
                if (Equals(_parent, value))
                {
                    return;
                }
                _parent = value;
                OnPropertyChanged("IsValid");
                OnPropertyChanged("Parent");
            }
        }

        private BarCodeViewModel _parent;

        public virtual void Initialize()
        {
        }

        public virtual void OnTextChanged()
        {
        }

        /// <summary>
        /// Default rule: the text must be non-empty and contain only the digits 0–9. So "0123"
        /// passes, while "12a" and "" fail.
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                if (string.IsNullOrEmpty(Parent.Text))
                {
                    return false;
                }
                var str = Parent.Text;
                foreach (var ch in str)
                {
                    if (ch < '0' || ch > '9')
                    {
                        return false;
                    }
                }   
                return true;
            }
        }


    }
}
