/*
 * Callback signature that takes a sender object and a new Avalonia Rect value.
 */
using Avalonia;

namespace Norlenex.Documents.Views.Edit.AdornerViews;

public delegate void SelectedRectChangedEventHandler(object sender, Rect newRect);
