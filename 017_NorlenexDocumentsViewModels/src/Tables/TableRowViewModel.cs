/*
 * Exposes one TableRow model to a WPF grid, turning its stored height into a proportional star
 * length and applying property values by reflection.
 */
namespace Norlenex.Documents.ViewModels.Tables
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Norlenex.Documents.Elements.Tables;
    using Utils.MVVM;

    /// <summary>
    /// 表格行业务数据类
    /// </summary>
    public class TableRowViewModel : ObservableObject
    {
        private TableViewModel _owner;
        private TableRow _model;

        /// <summary>
        /// 表格行业务数据类构造方法
        /// </summary>
        /// <param name="row">表格行实体类</param>
        /// <param name="owner">表格实体类</param>
        public TableRowViewModel(TableRow row, TableViewModel owner)
        {
            this.Model = row;
            this.Owner = owner;
        }

        /// <summary>
        /// 行所在表实体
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
        /// 行的数据类
        /// </summary>
        public TableRow Model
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
                // Height is computed from the model, so it is announced when the model is
                // replaced.
                this.OnPropertyChanged("Height");
                this.OnPropertyChanged("Model");
            }
        }

        #region 布局
        /// <summary>
        /// 行的高度
        /// </summary>
        public GridLength Height
        {
            get
            {
                // Heights act as star weights: rows with heights 1 and 3 take a quarter and three
                // quarters of the space.
                return new GridLength(this.Model.Height, GridUnitType.Star);
            }

            set
            {
                if (this.Height != value)
                {
                    // Only the numeric part of the GridLength is stored, so its unit is not kept.
                    this.Model.Height = value.Value;
                    this.OnPropertyChanged(() => this.Height);
                }

                // Raised even when the height is unchanged.
                this.OnPropertyChanged("Height");
            }
        }
        #endregion

        /// <summary>
        /// 更新当前布局属性
        /// </summary>
        /// <param name="values">要设置的值集合</param>
        public void SetCurrentValues(Dictionary<string, object> values)
        {
            Type type = this.GetType();
            foreach (KeyValuePair<string, object> item in values)
            {
                // Each key must name a public, publicly settable property such as Height; unlike
                // the column version, no snapshot is saved afterwards.
                type.GetProperty(item.Key).SetValue(this, item.Value, null);
            }
        }
    }
}
