/*
 * Exposes one TableColumn model to a WPF grid and turns its stored width into a proportional star
 * length. The constructor links the model and the owner table, then records a snapshot of the
 * current values. SetCurrentValues applies a dictionary of property values by reflection and then
 * refreshes that snapshot. GetCurrentValues builds that dictionary, which holds only Width.
 */
namespace Norlenex.Documents.ViewModels.Tables
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Norlenex.Documents.Elements.Tables;
    using Norlenex.Documents.ViewModels.Operations;
    using Utils.MVVM;

    /// <summary>
    /// 表格列业务数据类
    /// </summary>
    public class TableColumnViewModel : ObservableObject, IUpdatePropertysObject
    {
        /// <summary>
        /// Owning table, set once by the constructor.
        /// </summary>
        private TableViewModel _owner;
        private TableColumn _model;

        /// <summary>
        /// 表格列业务数据类构造方法
        /// </summary>
        /// <param name="Column">表格列实体类</param>
        /// <param name="owner">表格实体类</param>
        public TableColumnViewModel(TableColumn Column, TableViewModel owner)
        {
            this.Model = Column;
            this.Owner = owner;
            // The snapshot is taken after Model is assigned, because Width reads the model.
            this._values = this.GetCurrentValues();
        }

        /// <summary>
        /// 列所在表实体
        /// </summary>
        public TableViewModel Owner
        {
            get
            {
                return this._owner;
            }

            private set
            {
                if (Equals(this._owner, value))
                {
                    return;
                }

                this._owner = value;
                this.OnPropertyChanged("Owner");
            }
        }

        /// <summary>
        /// 列的数据类
        /// </summary>
        public TableColumn Model
        {
            get
            {
                return this._model;
            }

            private set
            {
                if (Equals(this._model, value))
                {
                    return;
                }

                this._model = value;
                // Width is computed from the model, so it is announced when the model changes.
                this.OnPropertyChanged("Width");
                this.OnPropertyChanged("Model");
            }
        }

        #region 布局
        /// <summary>
        /// 列的宽度
        /// </summary>
        public GridLength Width
        {
            get
            {
                // The model width acts as a star weight: two columns with widths 2 and 1 get two
                // thirds and one third of the space.
                return new GridLength(this.Model.Width, GridUnitType.Star);
            }

            set
            {
                if (this.Width != value)
                {
                    // Only the numeric part is stored, so a pixel or Auto length is read back as a
                    // star weight.
                    this.Model.Width = value.Value;
                    this.OnPropertyChanged(() => this.Width);
                }

                // Raised even when the width is unchanged.
                this.OnPropertyChanged("Width");
            }
        }
        #endregion

        // 记录上一次保存时候的属性值，用于在属性改变处理时当做来源参数。
        private Dictionary<string, object> _values;

        #region IUpdatePropertysObject 成员

        #region IGetCurrentValues 成员
        /// <summary>
        /// 将当前属性集合设置为传入值。
        /// </summary>
        /// <param name="values">要设置的值集合</param>
        public void SetCurrentValues(Dictionary<string, object> values)
        {
            Type type = this.GetType();
            foreach (KeyValuePair<string, object> item in values)
            {
                // Each key must name a public property of this type that has a public setter and
                // accepts the value's type, such as a GridLength for Width; otherwise this call
                // throws.
                type.GetProperty(item.Key).SetValue(this, item.Value, null);
            }

            // The snapshot is refreshed only after every value has been applied.
            this.SaveCurrentValues();
        }

        /// <summary>
        /// 保存当前属性值。
        /// </summary>
        public void SaveCurrentValues()
        {
            this._values = this.GetCurrentValues();
        }

        /// <summary>
        /// 获取当前属性集合。
        /// </summary>
        /// <returns>属性值组成的字典</returns>
        public Dictionary<string, object> GetCurrentValues()
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values["Width"] = this.Width;
            return values;
        }
        #endregion

        /// <summary>
        /// 内容属性改变时产生的操作
        /// </summary>
        /// <returns>内容属性改变时产生的操作</returns>
        public IOperation OnPropertyChanged()
        {
            // A column change produces no operation; callers receive null.
            return null;
        }
        #endregion
    }
}
