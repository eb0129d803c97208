/*
 * Contract for a selectable option view model with a name, tip text and icon geometry.
 */
using System;
using Avalonia.Media;
namespace norlenex.Editor.ViewModels.Options
{
    public interface IOptionViewModel
    {
        String Name { set; get; }
        String TipText { set; get; }
        Geometry IconGeo { set; get; }
        bool IsSelected { get; set; }
    }
}
