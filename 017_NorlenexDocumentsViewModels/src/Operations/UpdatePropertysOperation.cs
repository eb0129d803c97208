/*
 * Undoable property change on an IUpdatePropertysObject that keeps only the entries whose value
 * actually changed. Do applies the new values and Undo the old ones, both through
 * SetCurrentValues.
 */
using System.Collections.Generic;
using Norlenex.Documents.ViewModels.Commands;

namespace Norlenex.Documents.ViewModels.Operations
{

    public class UpdatePropertysOperation : IOperation
    {
        /// <summary>
        /// Every key of oldValues must be present in newValues, or the indexer throws
        /// KeyNotFoundException. Keys present only in newValues are dropped. Brushes are compared
        /// by Color and Opacity, so two distinct red brushes with equal opacity count as unchanged.
        /// Other values use dynamic !=, resolved at runtime.
        /// </summary>
        public UpdatePropertysOperation(IUpdatePropertysObject target,
            Dictionary<string,object> oldValues,Dictionary<string,object> newValues)
        {
            var newValuesDict = new Dictionary<string, object>();
            var oldValuesDict = new Dictionary<string, object>();
            foreach (var key in oldValues)
            {
                var newValue = newValues[key.Key];
                if (newValue is System.Windows.Media.SolidColorBrush)
                {
                    var newBrush = newValue as System.Windows.Media.SolidColorBrush;
                    var oldBrush = key.Value as System.Windows.Media.SolidColorBrush;
                    // A null or non-brush old value paired with a new brush always counts as a
                    // change.
                    if(oldBrush == null || newBrush.Color != oldBrush.Color ||newBrush.Opacity != oldBrush.Opacity)
                    {
                        newValuesDict[key.Key] = newValue;
                        oldValuesDict[key.Key] = key.Value;
                    }
                }
                else if ((dynamic)key.Value != (dynamic)newValue)
                {
                    newValuesDict[key.Key] = newValue;
                    oldValuesDict[key.Key] = key.Value;
                }
            }
            OldValues = oldValuesDict;
            NewValues = newValuesDict;
            Target = target;
        }

        #region Implementation of IOperation

        public virtual void Dispose()
        {
        }

        public Dictionary<string, object> OldValues { get; private set; }

        public Dictionary<string, object> NewValues { get; private set; }

        public IUpdatePropertysObject Target { get;private  set; }

        public virtual void Do()
        {
            Target.SetCurrentValues(NewValues);
        }

        public virtual void Undo()
        {
            Target.SetCurrentValues(OldValues);
        }

        #endregion
    }
}
