/*
 * Keeps a cached Geometry for the barcode and, by default, treats the text as valid exactly when
 * that geometry is non-null. OnTextChanged rebuilds the geometry through GetGeometry. Initialize
 * calls it once so the cache is filled before first use. Parent must be set before either of them
 * runs.
 */
using System.Linq.Expressions;
using System.Windows.Media;
using Codes.BarCodes;
using Norlenex.CodeEngine.Design;

namespace Norlenex.Documents.ViewModels.Codes
{
    public abstract class DefaultBarCodeDetailViewModel : BarCodeDetailViewModel
    {
        /// <summary>
        /// Passes CodeSystem and the parent's text to the factory without checking validity first.
        /// Overrides that do check return null instead.
        /// </summary>
        public virtual Geometry GetGeometry()
        {
            return BarCodeFactory.GetPathGeometry(new BarCode
                                                      {
                                                          System = CodeSystem,
                                                          Text = Parent.Text
                                                      }, 500, 100);
        }

        private Geometry _geometry;
        public Geometry Geometry
        {
            get { return _geometry; }
            // Notifications fire only when the reference changes. IsValid is raised with them
            // because the default IsValid reads this value.
            set
            {
                if (_geometry != value)
                {
                    _geometry = value;
                    OnPropertyChanged("IsValid");
                    OnPropertyChanged("Geometry");
                    OnPropertyChanged(()=>Geometry);
                }
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            OnTextChanged();
        }

        public override bool IsValid
        {
            get
            {
                return Geometry != null;
            }
        }

        public override void OnTextChanged()
        {
            Geometry = GetGeometry();
            OnPropertyChanged(()=>IsValid);
        }
    }
}
