using System.Windows;

namespace Norlenex.Documents.Views.Edit.AdornerViews;

/// <summary>
/// Reports the new selected rectangle.
/// </summary>
public delegate void SelectedRectChangedEventHandler(object sender, System.Windows.Rect newRect);
