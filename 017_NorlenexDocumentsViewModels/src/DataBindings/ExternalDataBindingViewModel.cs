/*
 * Keeps a bound element's value in step with external data. It listens to the owning document's
 * property changes; when the page, the data set, or a row, column or serial index changes, it
 * reads the bound column through the ExternalDataBinding model and pushes the result into the
 * target. The subscription is made in the constructor and removed in Dispose, so every instance
 * must be disposed to release the document's reference to it.
 */
using Norlenex.Documents.DataBindings;
using System;

namespace Norlenex.Documents.ViewModels.DataBindings
{
    public class ExternalDataBindingViewModel : DataBindingViewModel
    {
        private ExternalDataBinding model;

        #region Constructors

        public ExternalDataBindingViewModel(ExternalDataBinding dataBinding, IDataBindingTarget target)
            : base(dataBinding, target)
        {
            this.Model = dataBinding;
            // The document holds this handler until Dispose runs, which keeps the view model
            // reachable for as long as the document is.
            target.OwnerDocument.PropertyChanged += this.OwnerDocument_PropertyChanged;
          
        }

      

        private void OwnerDocument_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            if ((e.PropertyName == "PageNumber") || (e.PropertyName == "ExternalData") 
                || (e.PropertyName == "ColumnIndex")
                || (e.PropertyName == "RowIndex")
                || (e.PropertyName=="SerialIndex"))
            {
                // With no column chosen there is nothing to look up, so the target keeps whatever
                // value it already has.
                if (string.IsNullOrWhiteSpace(this.ColumnName))
                {
                    return;
                }
                // The owner document is cast to IDataSource, so it must implement that interface
                // or the cast throws; ActualPageIndex selects which page's data is read.
                this.Target.SetCurrentValue(this.Model.GetValue((IDataSource)this.Target.OwnerDocument, this.Target.OwnerDocument.ActualPageIndex));
            }
        }
        #endregion

        #region Public Properties

        public ExternalDataBinding Model
        {
            get
            {
                return this.model;
            }
            private set
            {
                if (object.Equals(this.model, value))
                {
                    return;
                }
                this.model = value;
                OnPropertyChanged("ColumnName");
                OnPropertyChanged("Model");
            }
        }

        public string  ColumnName
        {
            get
            {
                return Model.ColumnName;
            }
            set
            {
                if (this.Model.ColumnName != value)
                {
                    this.Model.ColumnName = value;
                    this.OnPropertyChanged(() => this.ColumnName);
                    // A new column is read at once rather than waiting for the next document
                    // change event.
                    this.Target.SetCurrentValue(this.Model.GetValue((IDataSource)this.Target.OwnerDocument, this.Target.OwnerDocument.ActualPageIndex));

                }
                OnPropertyChanged("ColumnName");
            }
        }

        #endregion
        public override void Dispose()
        {
            base.Dispose();
            this.Target.OwnerDocument.PropertyChanged -= this.OwnerDocument_PropertyChanged;
        }
    }
}
