/*
 * Records a property edit as two dictionaries that hold only the keys whose value changed, and
 * applies one or the other through SetCurrentValues. A list type bundles several such edits into
 * one undoable step.
 */
using Avalonia.Media;
using Norlenex.Documents.ViewModels.Operations;
using System.Collections.Generic;

namespace Norlenex.Document.Views.Operations;
public class UpdatePropertysOperation : IOperation {

    public UpdatePropertysOperation(IUpdatePropertysObject target, Dictionary<string, object?> oldValues, Dictionary<string, object?> newValues) {
        var newDic = new Dictionary<string, object?>();
        var oldDic = new Dictionary<string, object?>();
        // Walks the keys of oldValues and reads newValues by the same key, so every old key must
        // exist in newValues or the indexer throws KeyNotFoundException.
        foreach (var newItem in oldValues) {
            var propertyValue = newValues[newItem.Key];
            // A brush counts as changed when the old value is not a SolidColorBrush or when Color
            // or Opacity differ, so two brush instances with the same colour and opacity are
            // dropped.
            if (propertyValue is SolidColorBrush) {
                SolidColorBrush? newBrush = propertyValue as SolidColorBrush;
                SolidColorBrush? oldBrush = newItem.Value as SolidColorBrush;
                if (oldBrush == null || newBrush!.Color != oldBrush.Color || newBrush.Opacity != oldBrush.Opacity) {
                    newDic[newItem.Key] = propertyValue;
                    oldDic[newItem.Key] = newItem.Value;
                }
            } else {
                // Other values are compared with dynamic !=, which uses the operator of the
                // runtime types; two boxed ints of value 5 count as equal and are skipped.
                if ((dynamic?)newItem.Value != (dynamic?)propertyValue) {
                    newDic[newItem.Key] = propertyValue;
                    oldDic[newItem.Key] = newItem.Value;
                }
            }
        }
        this.OldValues = oldDic;
        this.NewValues = newDic;
        this.Target = target;
    }
    public virtual void Dispose() {
    }

    public Dictionary<string, object?> OldValues {
        get;
        private set;
    }

    public Dictionary<string, object?> NewValues {
        get;
        private set;
    }

    public IUpdatePropertysObject Target {
        get;
        private set;
    }

    public virtual void Do() {
        this.Target.SetCurrentValues(this.NewValues);
    }

    public virtual void Undo() {
        this.Target.SetCurrentValues(this.OldValues);
    }
}

/// <summary>
/// Do applies each edit in list order, so a later edit to the same key on the same target wins.
/// </summary>
public class UpdatePropertysOperationList : List<UpdatePropertysOperation>, IOperation {
    public void Do() {
        foreach (var item in this) {
            item.Do();
        }
    }

    /// <summary>
    /// Undo walks the list in the reverse order of Do.
    /// </summary>
    public void Undo() {
        for (int i = this.Count - 1; i >= 0; i--) {
            this[i].Undo();
        }
    }

    public void Dispose()
    {
    }
}
