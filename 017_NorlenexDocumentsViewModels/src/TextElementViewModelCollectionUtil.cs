/*
 * Extension methods that read or set one text formatting property across all text element view
 * models of a collection. Each getter reports the value of the first text element only, or null
 * when there is none. Each setter snapshots every element's current values, assigns the new value,
 * snapshots again, and stores the before and after pairs as one operation list in the first
 * element's document. It then raises a change notification on the collection when that collection
 * is an ObservableObject.
 */
namespace Norlenex.Documents.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    public static class TextElementViewModelCollectionUtil
    {
        /// <summary>
        /// The first element stands for the whole set, so mixed sizes are not detected. Example:
        /// sizes 12 and 16 report 12.
        /// </summary>
        public static double? GetFontSize(this ITextElementViewModelCollection textElementCollection)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();

            // An empty collection yields null, which callers can show as no value.
            if (textElements.Count() == 0)
            {
                return null;
            }

            return textElements.First().FontSize;
        }

        /// <summary>
        /// Applies one size to every text element and records the whole change as a single
        /// operation list.
        /// </summary>
        public static void SetFontSize(this ITextElementViewModelCollection textElementCollection, double fontSize)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();
            // Built before the empty check; with no text elements nothing is recorded and no
            // notification is raised.
            Operations.UpdatePropertysOperationList updatePropertysOperationList = new Operations.UpdatePropertysOperationList();
            if (textElements.Count() == 0)
            {
                return;
            }

            // Every element is taken to share the first one's document, and the record goes only
            // there.
            DocumentViewModel documentViewModel = textElements.First().Parent;
            Utils.MVVM.ObservableObject observeableObject = textElementCollection as Utils.MVVM.ObservableObject;

            foreach (var item in textElements)
            {
                // Snapshot taken before the assignment; AddOperationRecord takes the after
                // snapshot. Example: FontSize 12 set to 16 stores old 12 and new 16 for that item.
                var oldValues = item.GetCurrentValues();
                item.FontSize = fontSize;
                AddOperationRecord(updatePropertysOperationList, item, oldValues);
            }

            // One list for the whole batch, so all items' changes are recorded together as one
            // entry.
            documentViewModel.AddOperationRecord(updatePropertysOperationList);

            // Notifies the collection's own FontSize property so bindings read GetFontSize again.
            if (observeableObject != null)
            {
                observeableObject.OnPropertyChanged("FontSize");
            }
        }

        /// <summary>
        /// Same first-element rule as GetFontSize; spacing 1.5 on the first and 2 on the second
        /// reports 1.5.
        /// </summary>
        public static double? GetLineSpacing(this ITextElementViewModelCollection textElementCollection)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();

            if (textElements.Count() == 0)
            {
                return null;
            }

            return textElements.First().LineSpacing;
        }

        /// <summary>
        /// Same snapshot, assign, snapshot and record pattern as SetFontSize, applied to
        /// LineSpacing.
        /// </summary>
        public static void SetLineSpacing(this ITextElementViewModelCollection textElementCollection, double LineSpacing)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();
            Operations.UpdatePropertysOperationList updatePropertysOperationList = new Operations.UpdatePropertysOperationList();
            if (textElements.Count() == 0)
            {
                return;
            }

            // The document comes from the first element only.
            DocumentViewModel documentViewModel = textElements.First().Parent;
            Utils.MVVM.ObservableObject observeableObject = textElementCollection as Utils.MVVM.ObservableObject;

            foreach (var item in textElements)
            {
                var oldValues = item.GetCurrentValues();
                item.LineSpacing = LineSpacing;
                AddOperationRecord(updatePropertysOperationList, item, oldValues);
            }

            // Recorded even when every element already had this spacing, since old and new values
            // are stored without being compared.
            documentViewModel.AddOperationRecord(updatePropertysOperationList);

            if (observeableObject != null)
            {
                // The raised name must match the collection's property name for bindings to
                // refresh.
                observeableObject.OnPropertyChanged("LineSpacing");
            }
        }

        /// <summary>
        /// Reports the first element's CharacterSpacing, or null when the collection has no text
        /// elements.
        /// </summary>
        public static double? GetCharacterSpacing(this ITextElementViewModelCollection textElementCollection)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();

            if (textElements.Count() == 0)
            {
                return null;
            }

            return textElements.First().CharacterSpacing;
        }

        /// <summary>
        /// Writes CharSpacing to each element in enumeration order, pairing before and after
        /// snapshots per item.
        /// </summary>
        public static void SetCharacterSpacing(this ITextElementViewModelCollection textElementCollection, double CharSpacing)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();
            Operations.UpdatePropertysOperationList updatePropertysOperationList = new Operations.UpdatePropertysOperationList();
            if (textElements.Count() == 0)
            {
                return;
            }

            DocumentViewModel documentViewModel = textElements.First().Parent;
            Utils.MVVM.ObservableObject observeableObject = textElementCollection as Utils.MVVM.ObservableObject;

            foreach (var item in textElements)
            {
                var oldValues = item.GetCurrentValues();
                // Assigned between the two snapshots, so the recorded pair captures this property
                // and whatever else the assignment changes.
                item.CharacterSpacing = CharSpacing;
                AddOperationRecord(updatePropertysOperationList, item, oldValues);
            }

            documentViewModel.AddOperationRecord(updatePropertysOperationList);

            if (observeableObject != null)
            {
                // Notification is raised only after the operation list has been stored.
                observeableObject.OnPropertyChanged("CharacterSpacing");
            }
        }

        /// <summary>
        /// A null result means no text elements, not a missing font family.
        /// </summary>
        public static FontFamily GetFontFamily(this ITextElementViewModelCollection textElementCollection)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();

            if (textElements.Count() == 0)
            {
                return null;
            }

            return textElements.First().FontFamily;
        }

        /// <summary>
        /// The notification is raised as "FontFamily", not under this method's name.
        /// </summary>
        public static void SetFontFontFamily(this ITextElementViewModelCollection textElementCollection, FontFamily fontFamily)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();
            Operations.UpdatePropertysOperationList updatePropertysOperationList = new Operations.UpdatePropertysOperationList();
            if (textElements.Count() == 0)
            {
                return;
            }

            DocumentViewModel documentViewModel = textElements.First().Parent;
            Utils.MVVM.ObservableObject observeableObject = textElementCollection as Utils.MVVM.ObservableObject;

            foreach (var item in textElements)
            {
                var oldValues = item.GetCurrentValues();
                // Every element receives the same FontFamily instance.
                item.FontFamily = fontFamily;
                AddOperationRecord(updatePropertysOperationList, item, oldValues);
            }

            documentViewModel.AddOperationRecord(updatePropertysOperationList);

            if (observeableObject != null)
            {
                observeableObject.OnPropertyChanged("FontFamily");
            }
        }

        /// <summary>
        /// The first element's alignment, or null for an empty collection.
        /// </summary>
        public static TextAlignment? GetTextAlignment(this ITextElementViewModelCollection textElementCollection)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();

            if (textElements.Count() == 0)
            {
                return null;
            }

            return textElements.First().TextAlignment;
        }

        /// <summary>
        /// Aligns all text elements alike and records one operation list for the change.
        /// </summary>
        public static void SetTextAlignment(this ITextElementViewModelCollection textElementCollection, TextAlignment textAlignment)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();
            Operations.UpdatePropertysOperationList updatePropertysOperationList = new Operations.UpdatePropertysOperationList();

            if (textElements.Count() == 0)
            {
                return;
            }

            DocumentViewModel documentViewModel = textElements.First().Parent;
            Utils.MVVM.ObservableObject observeableObject = textElementCollection as Utils.MVVM.ObservableObject;

            foreach (var item in textElements)
            {
                var oldValues = item.GetCurrentValues();
                // Each item is snapshotted before and after this assignment, so its own change is
                // recorded.
                item.TextAlignment = textAlignment;
                AddOperationRecord(updatePropertysOperationList, item, oldValues);
            }

            documentViewModel.AddOperationRecord(updatePropertysOperationList);

            if (observeableObject != null)
            {
                observeableObject.OnPropertyChanged("TextAlignment");
            }
        }

        /// <summary>
        /// Returns the first element's direction; null only when there are no text elements.
        /// </summary>
        public static Utils.TextDirection? GetTextDirection(this ITextElementViewModelCollection textElementCollection)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();

            if (textElements.Count() == 0)
            {
                return null;
            }

            return textElements.First().TextDirection;
        }

        /// <summary>
        /// Sets one direction on every element and records the batch in the first element's
        /// document.
        /// </summary>
        public static void SetTextDirection(this ITextElementViewModelCollection textElementCollection, Utils.TextDirection textDirection)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();
            Operations.UpdatePropertysOperationList updatePropertysOperationList = new Operations.UpdatePropertysOperationList();
            if (textElements.Count() == 0)
            {
                return;
            }

            DocumentViewModel documentViewModel = textElements.First().Parent;
            Utils.MVVM.ObservableObject observeableObject = textElementCollection as Utils.MVVM.ObservableObject;

            foreach (var item in textElements)
            {
                var oldValues = item.GetCurrentValues();
                item.TextDirection = textDirection;
                AddOperationRecord(updatePropertysOperationList, item, oldValues);
            }

            documentViewModel.AddOperationRecord(updatePropertysOperationList);

            if (observeableObject != null)
            {
                observeableObject.OnPropertyChanged("TextDirection");
            }
        }

        /// <summary>
        /// Null means there are no text elements; a mix of bold and regular still reports the first
        /// element's value.
        /// </summary>
        public static bool? GetIsBold(this ITextElementViewModelCollection textElementCollection)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();

            if (textElements.Count() == 0)
            {
                return null;
            }

            return textElements.First().IsBold;
        }

        /// <summary>
        /// Sets every text element bold or not bold alike; there is no per-item toggle.
        /// </summary>
        public static void SetIsBold(this ITextElementViewModelCollection textElementCollection, bool isBold)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();
            Operations.UpdatePropertysOperationList updatePropertysOperationList = new Operations.UpdatePropertysOperationList();
            if (textElements.Count() == 0)
            {
                return;
            }

            DocumentViewModel documentViewModel = textElements.First().Parent;
            Utils.MVVM.ObservableObject observeableObject = textElementCollection as Utils.MVVM.ObservableObject;

            foreach (var item in textElements)
            {
                var oldValues = item.GetCurrentValues();
                item.IsBold = isBold;
                AddOperationRecord(updatePropertysOperationList, item, oldValues);
            }

            documentViewModel.AddOperationRecord(updatePropertysOperationList);

            if (observeableObject != null)
            {
                observeableObject.OnPropertyChanged("IsBold");
            }
        }

        /// <summary>
        /// Reports the first element's italic state only.
        /// </summary>
        public static bool? GetIsItalics(this ITextElementViewModelCollection textElementCollection)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();

            if (textElements.Count() == 0)
            {
                return null;
            }

            return textElements.First().IsItalics;
        }

        /// <summary>
        /// Applies one italic state to all elements and records the change.
        /// </summary>
        public static void SetIsItalics(this ITextElementViewModelCollection textElementCollection, bool isItalics)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();
            Operations.UpdatePropertysOperationList updatePropertysOperationList = new Operations.UpdatePropertysOperationList();
            if (textElements.Count() == 0)
            {
                return;
            }

            DocumentViewModel documentViewModel = textElements.First().Parent;
            Utils.MVVM.ObservableObject observeableObject = textElementCollection as Utils.MVVM.ObservableObject;

            foreach (var item in textElements)
            {
                var oldValues = item.GetCurrentValues();
                item.IsItalics = isItalics;
                AddOperationRecord(updatePropertysOperationList, item, oldValues);
            }

            documentViewModel.AddOperationRecord(updatePropertysOperationList);

            if (observeableObject != null)
            {
                observeableObject.OnPropertyChanged("IsItalics");
            }
        }

        /// <summary>
        /// Reports the first element's underline state, or null when the collection is empty.
        /// </summary>
        public static bool? GetIsUnderLine(this ITextElementViewModelCollection textElementCollection)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();

            if (textElements.Count() == 0)
            {
                return null;
            }

            return textElements.First().IsUnderLine;
        }

        /// <summary>
        /// Underline is set on each element and the before and after values are recorded as one
        /// list.
        /// </summary>
        public static void SetIsUnderLine(this ITextElementViewModelCollection textElementCollection, bool isUnderLine)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();
            Operations.UpdatePropertysOperationList updatePropertysOperationList = new Operations.UpdatePropertysOperationList();
            if (textElements.Count() == 0)
            {
                return;
            }

            DocumentViewModel documentViewModel = textElements.First().Parent;
            Utils.MVVM.ObservableObject observeableObject = textElementCollection as Utils.MVVM.ObservableObject;

            foreach (var item in textElements)
            {
                var oldValues = item.GetCurrentValues();
                item.IsUnderLine = isUnderLine;
                AddOperationRecord(updatePropertysOperationList, item, oldValues);
            }

            documentViewModel.AddOperationRecord(updatePropertysOperationList);

            if (observeableObject != null)
            {
                observeableObject.OnPropertyChanged("IsUnderLine");
            }
        }

        /// <summary>
        /// Reports the first element's strikethrough state, or null with no text elements.
        /// </summary>
        public static bool? GetIsStrikethrough(this ITextElementViewModelCollection textElementCollection)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();

            if (textElements.Count() == 0)
            {
                return null;
            }

            return textElements.First().IsStrikethrough;
        }

        /// <summary>
        /// Strikethrough is applied to all elements, recorded, and then announced on the
        /// collection.
        /// </summary>
        public static void SetIsStrikethrough(this ITextElementViewModelCollection textElementCollection, bool isStrikethrough)
        {
            IEnumerable<TextElementViewModel> textElements = textElementCollection.GetTextElementViewModels();
            Operations.UpdatePropertysOperationList updatePropertysOperationList = new Operations.UpdatePropertysOperationList();
            if (textElements.Count() == 0)
            {
                return;
            }

            DocumentViewModel documentViewModel = textElements.First().Parent;
            Utils.MVVM.ObservableObject observeableObject = textElementCollection as Utils.MVVM.ObservableObject;

            foreach (var item in textElements)
            {
                var oldValues = item.GetCurrentValues();
                item.IsStrikethrough = isStrikethrough;
                AddOperationRecord(updatePropertysOperationList, item, oldValues);
            }

            documentViewModel.AddOperationRecord(updatePropertysOperationList);

            if (observeableObject != null)
            {
                observeableObject.OnPropertyChanged("IsStrikethrough");
            }
        }

        /// <summary>
        /// Takes the after snapshot and pairs it with the given before snapshot. Both come from
        /// GetCurrentValues, so each operation holds whole value sets rather than only the changed
        /// property.
        /// </summary>
        private static void AddOperationRecord(Operations.UpdatePropertysOperationList updatePropertysOperationList, DocumentElementViewModel item, Dictionary<string, object> oldValues)
        {
            var newValues = item.GetCurrentValues();
            Operations.UpdatePropertysOperation operation = new Operations.UpdatePropertysOperation(
                item,
                oldValues,
                newValues);
            updatePropertysOperationList.Add(operation);
        }
    }
}
