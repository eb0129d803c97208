/*
 * Callback signature that takes a sender object and ChildrenChangedEventArgs.
 */
using Norlenex.Document.Views;
namespace Norlenex.Documents.Views;

public delegate void ChildrenChangedEventHandler(object sender, ChildrenChangedEventArgs args);
