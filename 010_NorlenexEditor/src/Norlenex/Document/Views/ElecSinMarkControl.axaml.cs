/*
 * A view for an ElecSinMarkWriteModel that keeps the mark's vertical position inside snap-point
 * boundaries. SetModel subscribes the control to the model's FactoryInstalls collection changes
 * and its SnapPointsSetOnCollision event, and binds DataContext to the read model. The collision
 * handler measures the mark against the nearest DrawingBoard and moves its Y. Dispose detaches
 * both handlers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using norlenex.Editor.Services;
using norlenex.Editor.Views.Document;
using norlenex.Util;

namespace norlenex.Document.Views;

public partial class ElecSinMarkControl : ElementControlBase
{
    private ElecSinMarkWriteModel? _model;

    public ElecSinMarkControl()
    {
        InitializeComponent();
    }


    private DrawingBoard? _CurrentDrawingBoard => this.GetVisualAncestor<DrawingBoard>();

    public override void Init(BaseWriteModelBusiness business)
    {
    }
    public override void SetModel(BaseWriteModelBusiness model)
    {
        var elecControlModel = (ElecSinMarkWriteModel)model;
        // Removing the handler before adding it keeps a repeated SetModel with the same model from
        // attaching it twice; the collision event below is handled the same way.
        elecControlModel.FactoryInstalls.CollectionChanged -= OnFactoryInstallChanged;
        elecControlModel.FactoryInstalls.CollectionChanged += OnFactoryInstallChanged;
        _model = elecControlModel;
        elecControlModel.SnapPointsSetOnCollision -= ShortestHoriLine;
        elecControlModel.SnapPointsSetOnCollision += ShortestHoriLine;
        DataContext = model.ReadModel;

    }

    private void ShortestHoriLine(SnapPointContainer container)
    {
        // Marks not placed in a document are left where they are.
        if (!_model.IsExistInDocument)
        {
            return;
        }
        var point = _model.GetOffset(_CurrentDrawingBoard);
        if (container.BottomBoundary is not null)
        {
            var currentBottomBoundary = container.BottomBoundary.GetValueOrDefault();
            var refereBottomBoundary = point.Y + _model.Height;
            //底线是否要与标签底边对齐
            if (_model.IsAliveAsLongAsNeed && _model.IsBottomlineForced && !LogicService.Compare<decimal?>(currentBottomBoundary, refereBottomBoundary, "!="))
            {
                // When both flags hold and the boundary already equals the bottom edge, Y is
                // rewritten with the measured top and IsRelocateingPlacekeeper is raised.
                _model.Y = point.Y;
                _model.IsRelocateingPlacekeeper = true;
            }
            else
            {
                //柜子底线是否最小于标签底边
                var offset = currentBottomBoundary - refereBottomBoundary;

                // A boundary at 180 with the mark's top at 100 and height 100 gives an offset of
                // -20, so Y becomes 80 and the bottom meets the boundary; a boundary below the
                // edge leaves Y alone.
                if (offset < 0)
                {
                    _model.Y = (decimal)(point.Y + offset.Value);
                }
            }
        }

        if (container.TopBoundary is null)
        {
            return;
        }
        var currentTopBoundary = container.TopBoundary.GetValueOrDefault();
        var refereTopBoundary = point.Y;

        //顶线是否要与标签顶边对齐
        if (_model.IsAliveAsLongAsNeed && _model.IsTopLineForced && !LogicService.Compare<decimal?>(currentTopBoundary, refereTopBoundary, "!="))
        {
            _model.Y = point.Y;
            _model.IsRelocateingPlacekeeper = true;
        }
        else
        {
            // With a boundary at 50 and the top at 40, the offset is -10 and Y becomes 50; this
            // check uses the same measured point as the bottom check and runs after it, so its Y
            // is the one kept when both move.
            var offset = refereTopBoundary - currentTopBoundary;

            if (offset < 0)
            {
                _model.Y = (decimal)(point.Y - offset.Value);
            }
        }

    }

    private void OnFactoryInstallChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
    }
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Detaches from the model held so its events no longer reach this control, then drops the
        // reference.
        if (_model is not null)
        {
            _model.FactoryInstalls.CollectionChanged -= OnFactoryInstallChanged;
            _model.SnapPointsSetOnCollision -= ShortestHoriLine;
        }
        _model = null;
    }

    public override void DisConnect()
    {
    }

    public override void Connect()
    {
    }
}
