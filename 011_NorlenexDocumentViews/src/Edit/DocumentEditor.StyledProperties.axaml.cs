/*
 * Registers the Avalonia styled properties for this part of DocumentEditor: a mirror mode that
 * starts as MirrorType.None, and three command slots for cancelling a draw, finishing a draw with
 * a Rect, and adding a DocumentElement. Styled properties can be set from XAML, styles or
 * bindings, and the three commands read null until one is assigned.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Chrome;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.TextInput;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using Norlenex.Document.Views.Documents;
using System;
using System.Buffers;
using System.Runtime;
using System.Runtime.CompilerServices;
using Avalonia.Markup.Xaml;
using System.Numerics;
using AvaloniaMath = System.Math;
using Norlenex.Documents;

namespace Norlenex.Document.Views.Edit;

/// <summary>
/// 单据设计器 - 鼠标交互核心控件
/// 职责：画布视图容器、选择框、鼠标拖拽/缩放交互
/// 所有单据的设计希望是在这张画布无限畅通
/// </summary>
public partial class DocumentEditor : UserControl
{

    #region MirrorType 镜像设计相关
    /// <summary>
    /// A DocumentEditor that never sets this property reads MirrorType.None.
    /// </summary>
    public static StyledProperty<MirrorType> MirrorTypeProperty =
        AvaloniaProperty.Register<DocumentEditor, MirrorType>(
            nameof(MirrorType),
            defaultValue: MirrorType.None);
    #endregion



    #region 交互命令
    /// <summary>
    /// Typed as plain ICommand, so any command implementation can be bound here, unlike the two
    /// RelayCommand-typed properties below.
    /// </summary>
    public static StyledProperty<System.Windows.Input.ICommand?> CancelDrawCommandProperty =
        AvaloniaProperty.Register<DocumentEditor, System.Windows.Input.ICommand?>(
            nameof(CancelDrawCommand));

    /// <summary>
    /// Only a RelayCommand&lt;Rect&gt; fits this slot, so its handler receives a Rect argument.
    /// </summary>
    public static StyledProperty<RelayCommand<Rect>?> DrawCompletedCommandProperty =
        AvaloniaProperty.Register<DocumentEditor, RelayCommand<Rect>?>(
            nameof(DrawCompletedCommand));

    /// <summary>
    /// Only a RelayCommand&lt;DocumentElement&gt; fits this slot, so its argument is the
    /// DocumentElement to add.
    /// </summary>
    public static StyledProperty<RelayCommand<DocumentElement>?> AddCommandProperty =
        AvaloniaProperty.Register<DocumentEditor, RelayCommand<DocumentElement>?>(
            nameof(AddCommand));
    #endregion



}
