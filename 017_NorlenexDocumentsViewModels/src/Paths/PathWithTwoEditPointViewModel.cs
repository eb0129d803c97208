/*
 * Base for shapes driven by two drag handles whose positions are stored on the model as fractions
 * of the element size. Each Actual…Percent property clamps the stored fraction before use, and
 * each EditPoint property turns the clamped fraction into a point in element coordinates.
 * GetEditPointRules attaches one rule per handle by property name. Subclasses override the clamps,
 * the point placement, the rules and the geometry. Size changes re-announce both points because
 * they scale with Width and Height.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels.EditPointRules;

namespace Norlenex.Documents.ViewModels.Paths
{
    /// <summary>
    /// 含有两个编辑点的Path元素
    /// </summary>
    public abstract class PathWithTwoEditPointViewModel : PathViewModel
    {
        /// <summary>
        /// 初始化<see cref="PathWithTwoEditPointViewModel"/>的新实例
        /// </summary>
        /// <param name="pathWithTwoEditPoint">该ViewModel层封装的Model</param>
        /// <param name="parent">父容器</param>
        public PathWithTwoEditPointViewModel(PathWithTwoEditPoint pathWithTwoEditPoint, DocumentViewModel parent)
            : base(pathWithTwoEditPoint, parent)
        {
            // Assigned before SaveCurrentValues, since GetCurrentValues returns null and the edit
            // points cannot be read while Model is null.
            Model = pathWithTwoEditPoint;
            SaveCurrentValues();
        }

        /// <summary>
        /// 获取当前属性值字典
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> GetCurrentValues()
        {
            // Returns null, not the base dictionary, while no model is set.
            if (Model == null)
            {
                return null;
            }

            Dictionary<string, object> result = base.GetCurrentValues();
            result["EditPoint1"] = EditPoint1;
            result["EditPoint2"] = EditPoint2;
            return result;
        }

        #region Model

        /// <summary>
        /// 获取实际使用的编辑点1所在比例（X轴百分比）
        /// </summary>
        public virtual double ActualEditPoint1Percent
        {
            get
            {
                // Keeps the handle at least 1% in from either end: a stored 1.2 is used as 0.99
                // and 0.005 as 0.01.
                if (Model.EditPoint1Percent < 0.01)
                {
                    return 0.01;
                }
                else if (Model.EditPoint1Percent > 0.99)
                {
                    return 0.99;
                }
                else
                {
                    return Model.EditPoint1Percent;
                }
            }
        }

        /// <summary>
        /// 获取实际使用的编辑点2所在比例（Y轴百分比）
        /// </summary>
        public virtual double ActualEditPoint2Percent
        {
            get
            {
                // Same 0.01 to 0.99 clamp as the first fraction, applied along the Y axis.
                if (Model.EditPoint2Percent < 0.01)
                {
                    return 0.01;
                }
                if (Model.EditPoint2Percent > 0.99)
                {
                    return 0.99;
                }
                else
                {
                    return Model.EditPoint2Percent;
                }
            }
        }

        private PathWithTwoEditPoint _model;

        /// <summary>
        /// 获取该ViewModel层封装的Model
        /// </summary>
        public PathWithTwoEditPoint Model
        {
            get { return _model; }
            protected set
            {
                // Re-announces both points and both clamped fractions, which all read through the
                // model.
                if (!Equals(_model, value))
                {
                    _model = value;
                    OnPropertyChanged("ActualEditPoint1Percent");
                    OnPropertyChanged("EditPoint1");
                    OnPropertyChanged("ActualEditPoint2Percent");
                    OnPropertyChanged("EditPoint2");
                    OnPropertyChanged("Model");
                }
            }
        }

        #endregion //Model

        #region ViewModel

        /// <summary>
        /// 获取或设置第1个编辑点的位置
        /// </summary>
        public virtual Point EditPoint1
        {
            get
            {
                // Sits on the top edge: with Width 200 and a fraction of 0.25 the point is (50,
                // 0).
                return new Point(ActualEditPoint1Percent * Width, 0);
            }
            // Assignments are ignored here, so this handle moves only through
            // Model.EditPoint1Percent or a subclass override.
            set
            {
                //不可能应用，该元素没有设置百分比1
            }
        }

        /// <summary>
        /// 获取或设置第2个编辑点的位置
        /// </summary>
        public virtual Point EditPoint2
        {
            get
            {
                // Sits on the right edge at the clamped fraction of Height.
                return new Point(Width, ActualEditPoint2Percent * Height);
            }
            set
            {
                if (EditPoint2 != value)
                {
                    // Stores Y divided by ActualHeight, so a drag to Y 50 on an ActualHeight of
                    // 200 saves 0.25. Out-of-range fractions stay on the model and are clamped
                    // only when the getter reads them.
                    Model.EditPoint2Percent = value.Y / ActualHeight;
                    this.OnPropertyChanged(() => EditPoint2);
                    this.OnPropertyChanged(() => Geometry);
                }
                OnPropertyChanged();
            }
        }

        #endregion //ViewModel

        #region Event Handlers

        /// <summary>
        /// 尺寸发生改变时处理的事件
        /// </summary>
        public override void OnSizeChanged()
        {
            // Both points scale with Width and Height, so they are re-announced after every size
            // change.
            base.OnSizeChanged();

            this.OnPropertyChanged(() => EditPoint1);
            this.OnPropertyChanged(() => EditPoint2);
        }

        #endregion //Event Handlers

        protected override List<EditPointRule> GetEditPointRules()
        {
            // Binds one rule to each point by property name: a top-edge rule for EditPoint1 that
            // may not leave the bounds, and a right-edge rule for EditPoint2.
            return new List<EditPointRule>()
            {
                new TopEditPointRule(this, "EditPoint1") {CanOutOfBounds = false},
                new RightEditPointRule(this, "EditPoint2"),
            };
        }
    }
}
