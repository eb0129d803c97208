/*
 * Binds an element to one column of external data. The model reads the value for a page from an
 * IDataSource by column name, optionally prefixed with that name. The view model pushes the value
 * into its target whenever the owner document reports a change to paging, external data or the
 * row, column or serial position, and also whenever ColumnName is set. Dispose detaches the
 * handler from the owner document.
 */
using System.ComponentModel;
using Norlenex.Document.Views.Elements.Tables;
using Norlenex.Documents;
using Norlenex.Documents.DataBindings;
using Norlenex.Documents.ViewModels.DataBindings;

namespace Norlenex.Document.Views.DataBindings
{
    public class ExternalDataBinding : DataBinding
    {
        public ExternalDataBinding() : base()
        {
            // A new binding has no column, so the view model's document handler does nothing until
            // ColumnName is set.
            this.ColumnName = string.Empty;
            this.IsPrintHeader = false;
        }

        public string ColumnName
        {
            get;
            set;
        }

        public bool IsPrintHeader
        {
            get;
            set;
        }

        public int ColumnIndex
        {
            get;
            set;
        }

        public virtual object GetValue(IDataSource ds, int pageIndex)
        {
            // With the header on, ColumnName Qty and a value of 5 give "Qty:5"; otherwise the
            // value is returned as the data source gives it.
            if (IsPrintHeader)
            {
                return string.Format("{0}:{1}",
                    ColumnName,
                ds.GetExternalDataBindingValue(pageIndex,
                        this.ColumnName));
            }
            else
            {
                return ds.GetExternalDataBindingValue(pageIndex,
                        this.ColumnName);
            }
        }

        public virtual object? GetClumValues(IDataSource ds, int pageIndex)
        {
            return ds.GetExternalDataBindingClumValues(this.ColumnName);
        }

        public override DataBindingType GetBindingType()
        {
            return DataBindingType.ExternalData;
        }
    }

    public class ExternalDataBindingViewModel :
        DataBindingViewModel
    {
        public ExternalDataBindingViewModel(ExternalDataBinding dataBinding, IDataBindingTarget target) :
            base(dataBinding, target)
        {
            this.Model = dataBinding;
            target.OwnerDocument.PropertyChanged += OwnerDocument_PropertyChanged;

        }

        private void OwnerDocument_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageNumber" ||
                e.PropertyName == "ExternalData"

                || e.PropertyName == "ColumnIndex" ||
                    e.PropertyName == "RowIndex" ||
                    e.PropertyName == "SerialIndex")
            {
                // A blank column name skips the update and leaves the target's current value as it
                // was.
                if (string.IsNullOrWhiteSpace(ColumnName))
                {
                    return;
                }

                // The owner document is passed as the IDataSource, and its ActualPageIndex is
                // passed as the page index.
                this.Target.SetCurrentValue(
                this.Model.GetValue(this.Target.OwnerDocument,
                this.Target.OwnerDocument.ActualPageIndex));
            }
        }

        public new ExternalDataBinding Model
        {
            get;
            private set;
        }

        public string ColumnName
        {
            get
            {
                return this.Model.ColumnName;
            }
            set
            {
                if (this.Model.ColumnName != value)
                {
                    this.Model.ColumnName = value;
                    OnPropertyChanged(nameof(ColumnName));

                    // Unlike the document handler, this refresh also runs when the new name is
                    // blank.
                    this.Target.SetCurrentValue(
                            this.Model.GetValue(this.Target.OwnerDocument,
                            this.Target.OwnerDocument.ActualPageIndex));
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            this.Target.OwnerDocument.PropertyChanged -= OwnerDocument_PropertyChanged;
        }
    }
}
