/*
 * Wraps an ellipse element that can be either a true circle or a free ellipse, keeping width and
 * height equal whenever the type is Circle. The type decides the drawn geometry, the resize mode
 * reported through SizeType and the cursor, so changing it raises change notices for each of
 * those.
 */
using Avalonia;
using Avalonia.Media;

using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Paths;
using norlenex.util;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Input;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels.Carving;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    /// <summary>
    /// 椭圆视图模型
    /// </summary>
    public class EllipseViewModel : PathViewModel, ICarvingViewModel
    {
        /// <summary>
        /// Shared, fixed list of the two selectable types, exposed through EllipseTypes.
        /// </summary>
        private static List<EllipseType> _ellipseTypes = new List<EllipseType>()
        {
            EllipseType.Circle,
            EllipseType.Ellipse
        };
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parent"></param>
        public EllipseViewModel(EllipseElement element, DocumentViewModel parent) : base(element, parent)
        {
            // Must be set before EllipseType is read on the next line, because that getter reads
            // Model.
            Model = element;
            if (EllipseType == EllipseType.Circle)
            {
                // A circle loaded with unequal sides is shrunk to its shorter side and re-centred.
                // For example, Left 0, Top 0 and 100 by 60 becomes Left 20, Top 0 and 60 by 60,
                // and the adjusted values are then saved through SaveCurrentValues.
                if (Width != Height)
                {
                    double radius = Math.Min(Width, Height);
                    var left = Left + (Width - radius) / 2;
                    var top = Top + (Height - radius) / 2;
                    Model.Left = left;
                    Model.Top = top;
                    Model.Width = radius;
                    Model.Height = radius;
                    SaveCurrentValues();
                }
            }
        }
        public EllipseElement Model { get; private set; }

        public EllipseType EllipseType
        {
            get
            {
                return Model.EllipseType;
            }
            set
            {
                if (Model.EllipseType != value)
                {
                    Model.EllipseType = value;
                    // Switching to Circle grows the box to its longer side, so 100 by 60 becomes
                    // 100 by 100.
                    if (value == EllipseType.Circle)
                    {
                        Width = Math.Max(Width, Height);
                        Height = Width;
                    }
                    OnPropertyChanged(nameof(EllipseType));
                    OnPropertyChanged(nameof(Geometry));
                    OnPropertyChanged(nameof(SizeType));
                }
            }
        }

        public static List<EllipseType> EllipseTypes
        {
            get
            {
                return _ellipseTypes;
            }
        }

        protected override Geometry GetGeometry()
        {
            Geometry geometry = null;
            // Both shapes are inset by 1 on each side, and a circle uses the shorter side, so at
            // 100 by 60 it is drawn in Rect(1, 1, 58, 58).
            if (EllipseType == EllipseType.Circle)
            {
                var r = Math.Min(Width, Height) - 2;
                geometry = new EllipseGeometry(new Rect(1, 1, r, r));
            }
            else
            {
                geometry = new EllipseGeometry(new Rect(1, 1, Width - 2, Height - 2));
            }
            return geometry;
        }

        public override SizeType SizeType
        {
            get 
            {
                // Circle forces square resizing; otherwise the aspect-ratio lock chooses between
                // uniform and free resizing.
                if (EllipseType == EllipseType.Circle)
                {
                    return SizeType.Square;
                }
                else
                {
                    if(IsLockAspectRatio)
                    {
                        return SizeType.Uniform;
                    }
                    else
                    {
                        return SizeType.Any;
                    }
                    
                }
            }
        }

        public override Cursor GetCursor()
        {
            if (EllipseType == EllipseType.Circle)
                return CursorFactory.GetImageCursor("Circle",0,0);
            else
                return CursorFactory.GetImageCursor("Ellipse", 0, 0);
        }
    }

}
