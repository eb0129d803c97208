using Avalonia;
using Avalonia.Controls;
using Avalonia.Themes.Fluent;
using Avalonia.Controls.DataGridHelper;
using Avalonia.Media;
using norlenex.Class;
using norlenex.ViewModels;
using Norlenex.Document.Views;
using Norlenex.Print;
using Norlenex.Util;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Threading;
using Microsoft.Extensions.Hosting;
using norlenex.UserControls;
using norlenex.ViewModels.Class;
using Avalonia.Media.Imaging;
using norlenex.Controls;
using norlenex.Languages;
using Norlenex.Document.Views.Class;
using norlenex.util.Svg;
using Norlenex.Templates.Json;
using Norlenex.Util.Inventory;
using static System.Runtime.InteropServices.JavaScript.JSType;
using norlenex.util.Licensing;
using Avalonia.Platform;
using Avalonia.Interactivity;
using norlenex.ViewModels.Compoents;
using Norlenex.Document;
using CommunityToolkit.Mvvm.Messaging;
using norlenex.Class.Message;
using Avalonia.Controls.ApplicationLifetimes;
using norlenex.Util.Profession;
using Norlenex.Util;
using norlenex.webApi;
using Norlenex.Document.Views.Controls;
using ReactiveUI;
using norlenex.Editor.Converter;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Svg.Skia;
using Norlenex.WebApi;
using Norlenex.Document.Page.RightMenu;
using Norlenex.Util.Translation;
using Norlenex.Application; 

namespace norlenex.Editor;
/// <summary>
/// 应用程序类，继承自Avalonia应用程序基类
/// </summary>
public partial class App : global::Avalonia.Application
{
    //背景画笔
    public static IBrush BACKGROUND_COLOR = new SolidColorBrush(Colors.Lime); 
    //不可编辑画笔
    public static IBrush UNEDITABLE_BRUSH = new SolidColorBrush(Color.FromArgb(128,0,0,0));

    //本软件授权企业
    public static string CommpanyName = "示例企业";
}
