/*
 * Base for shapes shaped by a single horizontal edit point. The point's X is stored on the model
 * as a fraction of ActualWidth and read back through a clamped percent. Setting EditPoint raises
 * EditPoint and then, through OnEditPointChanged, Geometry; OnSizeChanged raises EditPoint again
 * so the handle moves with the width.
 */
using Avalonia;
using Avalonia.Media;
using Norlenex.Document.Views.EditPointRules;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Paths;
using System.Collections.Generic;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    /// <summary>
    /// 有一个编辑点控制图形变化的ViewModel类（如平行四边形）
    /// </summary>
    public abstract class PathWithEditPointViewModel : PathViewModel
    {
        public PathWithEditPointViewModel(PathWithEditPoint element, DocumentViewModel parent) : base(element, parent)
        {
            Model = element;

            SaveCurrentValues();
        }

        /// <summary>
        /// 获取数据元素
        /// </summary>
        public new PathWithEditPoint Model { get; protected set; }

        /// <summary>
        /// 获取或设置编辑点
        /// </summary>
        public virtual Point EditPoint
        {
            get { return new Point(ActualWidth * ActualEditPointPercent, 0); }
            // Stores the raw fraction without clamping; for example, ActualWidth 200 and X 50
            // store 0.25. The clamp applies only when ActualEditPointPercent is read.
            set
            {
                Model.EditPointPercent = value.X / ActualWidth;
                OnPropertyChanged(nameof(EditPoint));
                OnEditPointChanged();
            }
        }


        /// <summary>
        /// The default range is −0.99 to 1.99; derived shapes may narrow it, as the parallelogram
        /// does.
        /// </summary>
        public virtual double ActualEditPointPercent
        {
            get
            {
                if (Model.EditPointPercent < -0.99)
                {
                    return -0.99;
                }
                if (Model.EditPointPercent > 1.99)
                {
                    return 1.99;
                }
                return Model.EditPointPercent;
            }
        }


        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            OnPropertyChanged(nameof(EditPoint));
        }


        public virtual void OnEditPointChanged()
        {
            OnPropertyChanged(nameof(Geometry));
        }

        protected override List<EditPointRule> GetEditPointRules()
        {
            return new List<EditPointRule>();
        }

        /// <summary>
        /// Saves the handle position, which is computed from the clamped percent, rather than the
        /// raw percent.
        /// </summary>
        public override Dictionary<string, object> GetCurrentValues()
        {
            if (Model == null)
            {
                return null;
            }
            var prop = base.GetCurrentValues();
            prop["EditPoint"] = EditPoint;
            return prop;
        }
    }
}
