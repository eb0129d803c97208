/*
 * Reads and writes text formatting on the text elements a collection yields, as extension methods
 * on ITextElementViewModelCollection. Each getter reports the value of the first element only, or
 * null when the collection yields none. Each setter snapshots an element with GetCurrentValues,
 * assigns the new value, and passes the snapshot to AddOperationRecord, which takes a second
 * snapshot and appends an UpdatePropertysOperation to a shared list. After the loop, the whole
 * list goes to the first element's Parent document in one AddOperationRecord call. An empty
 * collection returns before anything is changed or recorded.
 */
using System.Collections.Generic;
using System.Linq;
using Norlenex.Document.Views.Operations;
using norlenex.Util;
using Norlenex.Documents.ViewModels;

namespace Norlenex.Document.Views.ViewModels;

public static class TextElementViewModelCollectionUtil
{
    /// <summary>
    /// Only the first element counts: with two elements at sizes 12 and 14, this returns 12, so a
    /// mixed selection reports the first element's size rather than null.
    /// </summary>
    public static double? GetFontSize(this ITextElementViewModelCollection textElementCollection)
    {
        var textElementFirst = textElementCollection.GetTextElementViewModels();
        // The guard stops First from running on an empty sequence, where LINQ's First would throw.
        if (textElementFirst.Count() == 0)
        {
            return null;

        }
        return textElementFirst.First().FontSize;

    }
    /// <summary>
    /// Changes FontSize on every element and records the change; the other setters below repeat
    /// these same steps for their own property.
    /// </summary>
    public static void SetFontSize(this ITextElementViewModelCollection textElementCollection, double fontSize)
    {
        var textElement = textElementCollection.GetTextElementViewModels();
        // One list gathers the operations for all elements so they reach the document together.
        var updatePropertysOperationList = new UpdatePropertysOperationList();
        // With no elements nothing is changed and nothing is recorded; the list created above is
        // simply dropped.
        if (textElement.Count() == 0)
        {
            return;
        
        }
        
        // The document comes from the first element and receives the record for all of them.
        DocumentViewModel documentViewModel = textElement.First().Parent;
        foreach (var item in textElement)
        {
            // The snapshot must come before the assignment; taken afterwards, the old and new
            // dictionaries would hold the same values.
            var oldValues = item.GetCurrentValues();
            item.FontSize = fontSize;
            
            // Example: an element at 12 set to 16 gives an operation whose old snapshot was taken
            // at 12 and whose new snapshot was taken at 16.
            AddOperationRecord(updatePropertysOperationList, item, oldValues);
        }
        
        // Handed over once, after the loop, so the list now holds one operation per element; two
        // elements give two operations in one call.
        documentViewModel.AddOperationRecord(updatePropertysOperationList);
    }
    /// <summary>
    /// Returns the first element's LineSpacing, or null for an empty collection.
    /// </summary>
    public static double? GetLineSpacing(this ITextElementViewModelCollection textElementCollection)
    {
        var textElementFirst = textElementCollection.GetTextElementViewModels();
        if (textElementFirst.Count() == 0)
        {
            return null;

        }
        return textElementFirst.First().LineSpacing;

    }
    public static void SetLineSpacing(this ITextElementViewModelCollection textElementCollection, double LineSpacing)
    {
        var textElement = textElementCollection.GetTextElementViewModels();

        var updatePropertysOperationList = new UpdatePropertysOperationList();

        if (textElement.Count() == 0)
        {
            return;

        }

        // Elements whose Parent is another document still have their operations recorded on the
        // first element's Parent.
        DocumentViewModel documentViewModel = textElement.First().Parent;
        foreach (var item in textElement)
        {
            var oldValues = item.GetCurrentValues();
            item.LineSpacing = LineSpacing;

            AddOperationRecord(updatePropertysOperationList, item, oldValues);
        }

        documentViewModel.AddOperationRecord(updatePropertysOperationList);
    }
    /// <summary>
    /// Null here means there are no elements, not a spacing of zero; a first element with spacing 0
    /// returns 0.
    /// </summary>
    public static double? GetCharacterSpacing(this ITextElementViewModelCollection textElementCollection)
    {
        var textElementFirst = textElementCollection.GetTextElementViewModels();

        if (textElementFirst.Count() == 0)
        {
            return null;

        }

        return textElementFirst.First().CharacterSpacing;

    }
    /// <summary>
    /// Applies CharSpacing to each element and records the change even when an element already had
    /// that value, since the two snapshots are never compared.
    /// </summary>
    public static void SetCharacterSpacing(this ITextElementViewModelCollection textElementCollection, double CharSpacing)
    {
        var textElement = textElementCollection.GetTextElementViewModels();

        var updatePropertysOperationList = new UpdatePropertysOperationList();
        if (textElement.Count() == 0)
        {
            return;

        }

        DocumentViewModel documentViewModel = textElement.First().Parent;
        foreach (var item in textElement)
        {
            var oldValues = item.GetCurrentValues();
            item.CharacterSpacing = CharSpacing;

            AddOperationRecord(updatePropertysOperationList, item, oldValues);
        }

        documentViewModel.AddOperationRecord(updatePropertysOperationList);
    }
    /// <summary>
    /// Returns the first element's FontFamily object as it is, or null when there are no elements.
    /// </summary>
    public static Avalonia.Media.FontFamily? GetFontFamily(this ITextElementViewModelCollection textElementCollection)
    {
        var textElementFirst = textElementCollection.GetTextElementViewModels();
        if (textElementFirst.Count() == 0)
        {
            return null;

        }
        
        return textElementFirst.First().FontFamily;

    }
    /// <summary>
    /// Assigns the same FontFamily instance to each element and records one operation per element.
    /// </summary>
    public static void SetFontFontFamily(this ITextElementViewModelCollection textElementCollection, Avalonia.Media.FontFamily fontFamily)
    {
        var textElement = textElementCollection.GetTextElementViewModels();
        var updatePropertysOperationList = new UpdatePropertysOperationList();

        if (textElement.Count() == 0)
        {
            return;

        }

        DocumentViewModel documentViewModel = textElement.First().Parent;
        foreach (var item in textElement)
        {
            var oldValues = item.GetCurrentValues();
            item.FontFamily = fontFamily;

            AddOperationRecord(updatePropertysOperationList, item, oldValues);
        }

        documentViewModel.AddOperationRecord(updatePropertysOperationList);
    }
    /// <summary>
    /// The nullable return lets a caller tell an empty collection apart from any actual alignment
    /// value.
    /// </summary>
    public static Avalonia.Media.TextAlignment? GetTextAlignment(this ITextElementViewModelCollection textElementCollection)
    {
        var textElementFirst = textElementCollection.GetTextElementViewModels();

        if (textElementFirst.Count() == 0)
        {
            return null;

        }
        return textElementFirst.First().TextAlignment;

    }
    public static void SetTextAlignment(this ITextElementViewModelCollection textElementCollection, Avalonia.Media.TextAlignment textAlignment)
    {
        var textElement = textElementCollection.GetTextElementViewModels();

        var updatePropertysOperationList = new UpdatePropertysOperationList();

        if (textElement.Count() == 0)
        {
            return;

        }

        DocumentViewModel documentViewModel = textElement.First().Parent;
        foreach (var item in textElement)
        {
            var oldValues = item.GetCurrentValues();
            
            item.TextAlignment = textAlignment;

            AddOperationRecord(updatePropertysOperationList, item, oldValues);
        }

        // Recording happens only after every element has its new alignment, so the document
        // receives the complete list.
        documentViewModel.AddOperationRecord(updatePropertysOperationList);
    }
    /// <summary>
    /// Returns the first element's TextDirection, or null when there are no elements.
    /// </summary>
    public static TextDirection? GetTextDirection(this ITextElementViewModelCollection textElementCollection)
    {
        var textElementFirst = textElementCollection.GetTextElementViewModels();

        if (textElementFirst.Count() == 0)
        {
            return null;

        }
        return textElementFirst.First().TextDirection;

    }
    public static void SetTextDirection(this ITextElementViewModelCollection textElementCollection, TextDirection textDirection)
    {
        var textElement = textElementCollection.GetTextElementViewModels();

        var updatePropertysOperationList = new UpdatePropertysOperationList();

        if (textElement.Count() == 0)
        {
            return;

        }


        DocumentViewModel documentViewModel = textElement.First().Parent;
        foreach (var item in textElement)
        {
            var oldValues = item.GetCurrentValues();


            item.TextDirection = textDirection;

            AddOperationRecord(updatePropertysOperationList, item, oldValues);
        }

        documentViewModel.AddOperationRecord(updatePropertysOperationList);
    }
    /// <summary>
    /// The result is true, false or null, and null means there are no elements, not a mixed state.
    /// </summary>
    public static bool? GetIsBold(this ITextElementViewModelCollection textElementCollection)
    {
        var textElementFirst = textElementCollection.GetTextElementViewModels();

        if (textElementFirst.Count() == 0)
        {
            return null;

        }

        return textElementFirst.First().IsBold;

    }
    /// <summary>
    /// Sets IsBold to the same value on all elements, so a mixed selection becomes uniform; each
    /// element still gets its own operation.
    /// </summary>
    public static void SetIsBold(this ITextElementViewModelCollection textElementCollection, bool isBold)
    {
        var textElement = textElementCollection.GetTextElementViewModels();
        var updatePropertysOperationList = new UpdatePropertysOperationList();
        if (textElement.Count() == 0)
        {
            return;

        }


        DocumentViewModel documentViewModel = textElement.First().Parent;
        foreach (var item in textElement)
        {
            var oldValues = item.GetCurrentValues();
            
            item.IsBold = isBold;

            AddOperationRecord(updatePropertysOperationList, item, oldValues);
        }

        documentViewModel.AddOperationRecord(updatePropertysOperationList);
    }
    public static bool? GetIsItalics(this ITextElementViewModelCollection textElementCollection)
    {
        var textElementFirst = textElementCollection.GetTextElementViewModels();

        if (textElementFirst.Count() == 0)
        {
            return null;

        }

        return textElementFirst.First().IsItalics;

    }
    /// <summary>
    /// Follows the same snapshot, assign and record sequence as the other setters, applied to
    /// IsItalics.
    /// </summary>
    public static void SetIsItalics(this ITextElementViewModelCollection textElementCollection, bool isItalics)
    {
        var textElement = textElementCollection.GetTextElementViewModels();

        
        var updatePropertysOperationList = new UpdatePropertysOperationList();

        if (textElement.Count() == 0)
        {
            return;

        }

        DocumentViewModel documentViewModel = textElement.First().Parent;
        foreach (var item in textElement)
        {
            var oldValues = item.GetCurrentValues();
            
            item.IsItalics = isItalics;

            AddOperationRecord(updatePropertysOperationList, item, oldValues);
        }

        documentViewModel.AddOperationRecord(updatePropertysOperationList);
    }
    /// <summary>
    /// Reports the underline state of the first element only; later elements are not consulted.
    /// </summary>
    public static bool? GetIsUnderLine(this ITextElementViewModelCollection textElementCollection)
    {
        var textElementFirst = textElementCollection.GetTextElementViewModels();

        if (textElementFirst.Count() == 0)
        {
            return null;

        }

        return textElementFirst.First().IsUnderLine;

    }
    public static void SetIsUnderLine(this ITextElementViewModelCollection textElementCollection, bool isUnderLine)
    {
        var textElement = textElementCollection.GetTextElementViewModels();

        var updatePropertysOperationList = new UpdatePropertysOperationList();

        if (textElement.Count() == 0)
        {
            return;

        }

        DocumentViewModel documentViewModel = textElement.First().Parent;
        foreach (var item in textElement)
        {
            var oldValues = item.GetCurrentValues();
            
            item.IsUnderLine = isUnderLine;

            AddOperationRecord(updatePropertysOperationList, item, oldValues);
        }

        documentViewModel.AddOperationRecord(updatePropertysOperationList);
    }
    /// <summary>
    /// Reports the strikethrough state of the first element, or null for an empty collection.
    /// </summary>
    public static bool? GetIsStrikethrough(this ITextElementViewModelCollection textElementCollection)
    {
        var textElementFirst = textElementCollection.GetTextElementViewModels();
        if (textElementFirst.Count() == 0)
        {
            return null;
        }

        return textElementFirst.First().IsStrikethrough;

    }
    /// <summary>
    /// Like the other setters, it changes the elements one by one, so an exception from an
    /// assignment would leave the earlier elements changed and the list never handed to the
    /// document.
    /// </summary>
    public static void SetIsStrikethrough(this ITextElementViewModelCollection textElementCollection, bool isStrikethrough)
    {
        var textElement = textElementCollection.GetTextElementViewModels();
        var updatePropertysOperationList = new UpdatePropertysOperationList();

        if (textElement.Count() == 0)
        {
            return;

        }


        DocumentViewModel documentViewModel = textElement.First().Parent;
        foreach (var item in textElement)
        {
            var oldValues = item.GetCurrentValues();
            
            
            item.IsStrikethrough = isStrikethrough;


            AddOperationRecord(updatePropertysOperationList, item, oldValues);
        }

        documentViewModel.AddOperationRecord(updatePropertysOperationList);
    }
    /// <summary>
    /// Pairs the snapshot taken before the assignment with one taken now and appends the resulting
    /// UpdatePropertysOperation to the shared list; callers must assign the property between the
    /// two snapshots.
    /// </summary>
    private static void AddOperationRecord(UpdatePropertysOperationList updatePropertysOperationList, DocumentElementViewModel item, Dictionary<string, object> oldValues)
    {
        // Taken after the caller's assignment, so this dictionary holds the new value.
        var currentValues = item.GetCurrentValues();
        var operation = new UpdatePropertysOperation(item, oldValues, currentValues);
        updatePropertysOperationList.Add(operation);
    }
}
