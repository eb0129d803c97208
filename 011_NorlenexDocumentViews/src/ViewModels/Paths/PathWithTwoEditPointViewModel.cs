/*
 * Base for shapes controlled by two handles. EditPoint1 slides along the top edge and EditPoint2
 * along the right edge. Each is stored on the model as a fraction of the element size and read
 * back clamped to 0.01–0.99. Setting either point raises its own change and Geometry, and resizing
 * raises both points so they keep their relative positions. The edit-point rules pair each handle
 * with the edge it moves along.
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
    /// 有两个编辑点控制图形变化的ViewModel类（如直角梯形）
    /// </summary>
    public abstract class PathWithTwoEditPointViewModel : PathViewModel
    {
        public PathWithTwoEditPointViewModel(PathWithTwoEditPoint pathWithTwoEditPoint, DocumentViewModel parent) : base(pathWithTwoEditPoint, parent)
        {
            Model = pathWithTwoEditPoint;
            SaveCurrentValues();
        }

        public override Dictionary<string, object> GetCurrentValues()
        {
            if (Model == null)
            {
                return null;
            }
            var prop = base.GetCurrentValues();
            prop["EditPoint1"] = EditPoint1;
            prop["EditPoint2"] = EditPoint2;
            return prop;
        }


        /// <summary>
        /// Keeps the handle at least 1% of the width away from either corner of the top edge.
        /// </summary>
        public virtual double ActualEditPoint1Percent
        {
            get
            {
                if (Model.EditPoint1Percent < 0.01)
                {
                    return 0.01;
                }
                if (Model.EditPoint1Percent > 0.99)
                {
                    return 0.99;
                }
                return Model.EditPoint1Percent;
            }
        }

        public virtual double ActualEditPoint2Percent
        {
            get
            {
                if (Model.EditPoint2Percent < 0.01)
                {
                    return 0.01;
                }
                if (Model.EditPoint2Percent > 0.99)
                {
                    return 0.99;
                }
                return Model.EditPoint2Percent;
            }
        }

        /// <summary>
        /// 获取数据元素
        /// </summary>
        public new PathWithTwoEditPoint Model { get; protected set; }

        /// <summary>
        /// 获取编辑点1
        /// </summary>
        public virtual Point EditPoint1
        {
            // X is the clamped fraction of Width. The setter divides by ActualWidth without
            // clamping; for example, X 30 over 120 stores 0.25.
            get { return new Point(ActualEditPoint1Percent * Width, 0); }
            set
            {
                Model.EditPoint1Percent = value.X / ActualWidth;
                OnPropertyChanged(nameof(EditPoint1));
                OnPropertyChanged(nameof(Geometry));
            }
        }

        /// <summary>
        /// 获取编辑点2
        /// </summary>
        public virtual Point EditPoint2
        {
            // Fixed at the right edge, with Y as the clamped fraction of Height. With Height and
            // ActualHeight both 80, a drag to Y 20 stores 0.25; a drag to Y 100 stores 1.25, which
            // reads back as 0.99 × 80 = 79.2.
            get { return new Point(Width, ActualEditPoint2Percent * Height); }
            set
            {
                // Compared against the clamped position, so a drag that lands where the handle is
                // already shown changes nothing.
                if (EditPoint2 != value)
                {
                    Model.EditPoint2Percent = value.Y / ActualHeight;
                    OnPropertyChanged(nameof(EditPoint2));
                    OnPropertyChanged(nameof(Geometry));
                }
            }
        }

        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            OnPropertyChanged(nameof(EditPoint1));
            OnPropertyChanged(nameof(EditPoint2));
        }

        /// <summary>
        /// EditPoint1 gets a top-edge rule with CanOutOfBounds set to false; EditPoint2 gets a
        /// right-edge rule with default settings.
        /// </summary>
        protected override List<EditPointRule> GetEditPointRules()
        {
            return new List<EditPointRule>
            {
                new TopEditPointRule(this,nameof(EditPoint1))
                {
                    CanOutOfBounds=false
                },
                new RightEditPointRule(this,nameof(EditPoint2)),
            };
        }
    }
}
