/*
 * Exposes an auto-increasing data binding to the UI: for a page index n above zero it adds
 * Increment times n to the target's original value, so each page shows a stepped value. The
 * constructor subscribes to the owner document's PropertyChanged and forwards PageNumber changes
 * to the target. Dispose removes that subscription, so it must be called before the view model is
 * dropped while the document lives on.
 */
using Norlenex.Documents.DataBindings;
using System;
using Utils.MVVM;

namespace Norlenex.Documents.ViewModels.DataBindings
{
    public class AutoIncreaseDataBindingViewModel : DataBindingViewModel
    {
        public AutoIncreaseDataBindingViewModel(AutoIncreaseDataBinding dataBinding, IDataBindingTarget target)
            : base(dataBinding, target)
        {
            this.Model = dataBinding;
            target.OwnerDocument.PropertyChanged += OwnerDocument_PropertyChanged;
        }

        void OwnerDocument_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageNumber")
            {
                Target.OnBindingValueChanged();
            }
        }

        /// <summary>
        /// Typed copy of the binding. The base constructor stores the same object as the untyped
        /// Model, and this setter runs right after it. It also raises Increment, because that
        /// property reads through Model.
        /// </summary>
        public AutoIncreaseDataBinding Model
        {
            get { return model; }
            private set
            {
                if (object.Equals(model, value))
                    return;
                model = value;
                this.OnPropertyChanged("Increment");
                this.OnPropertyChanged("Model");
            }
        }
        private AutoIncreaseDataBinding model;

        /// <summary>
        /// 根据最开始的字符串的格式，重新生成格式化字符串
        /// </summary>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private static string GetFormat(string valueString)
        {
            string strFormat = "";
            foreach (var item in valueString)
            {
                if (item != ".".ToCharArray()[0])
                    strFormat += "0";
                else
                    strFormat += ".";
            }
            return strFormat;
        }

        /// <summary>
        /// Page 0 or below returns the original value unchanged. For page 3 with Increment 2, the
        /// string form of the value and 6 go to BigValueUtil.Add, and its string result is returned
        /// in place of the original object. A null original value gives null for every page.
        /// </summary>
        public virtual object GetValue(int pageIndex)
        {

            //处理绑定值
            var value = Target.GetOriginalValue();
            if (value == null)
                return null;
            if (pageIndex > 0)
            {
                string valueString = value.ToString();
                string resultValue = new Utils.BigValueUtil().Add(valueString, Increment * pageIndex);
                return resultValue;
            }
            else
                return value;
        }

        /// <summary>
        /// 自增步长
        /// </summary>
        public double Increment
        {
            get
            {
                return this.Model.Increment;
            }
            set
            {
                // Writes straight into the model, so the new step applies to every later GetValue
                // call without any other refresh.
                if (this.Model.Increment != value)
                {
                    this.Model.Increment = value;
                    this.OnPropertyChanged(() => this.Increment);
                }
                OnPropertyChanged("Increment");
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Detaches the handler attached in the constructor, so document page changes no longer
            // reach this target.
            Target.OwnerDocument.PropertyChanged -= OwnerDocument_PropertyChanged;
        }

        ~AutoIncreaseDataBindingViewModel()
        {
        }
    }
}
