/*
 * Undoable change to a collection object, recorded as items removed (OldItems) and items added
 * (NewItems). Do removes the old items and then adds the new ones; Undo adds the old items back
 * and removes the new ones. The constructor copies both lists, or the caller fills them when the
 * collection-only constructor is used.
 */
using Norlenex.Documents.ViewModels.Operations;
using System.Collections.Generic;
using System;
namespace Norlenex.Document.Views.Operations;
public class UpdateCollectionOperation : IOperation {

    public UpdateCollectionOperation(IUpdateCollectionObject collection, System.Collections.IEnumerable? oldItems, System.Collections.IEnumerable? newItems) {
        Collection = collection;
        OldItems = new List<object>();
        NewItems = new List<object>();
        // Each sequence is copied into a new list, so later changes to the source do not alter
        // what Do and Undo replay; a null sequence leaves its list empty.
        if (oldItems != null) {
            foreach (object item in oldItems) {
                OldItems.Add(item);
            }
        }
        if (newItems != null) {
            foreach (object item in newItems) {
                NewItems.Add(item);
            }
        }
    }

    /// <summary>
    /// Starts with empty lists, which the caller fills through OldItems and NewItems before Do
    /// runs.
    /// </summary>
    public UpdateCollectionOperation(IUpdateCollectionObject collection) {
        Collection = collection;
        OldItems = new List<object>();
        NewItems = new List<object>();
    }

    public IUpdateCollectionObject Collection {
        get;
        private set;
    }

    public List<object> OldItems {
        get;
        private set;
    }

    public List<object> NewItems {
        get;
        private set;
    }

    public void Undo() {
        if (OldItems != null) {
            foreach (object item in OldItems) {
                Collection.AddItem(item);
            }
        }
        if (NewItems != null) {
            foreach (object item in NewItems) {
                Collection.RemoveItem(item);
            }
        }
    }

    public void Do() {
        if (OldItems != null) {
            foreach (object item in OldItems) {
                Collection.RemoveItem(item);
            }
        }
        if (NewItems != null) {
            foreach (object item in NewItems) {
                Collection.AddItem(item);
            }
        }
    }

    /// <summary>
    /// Disposes each OldItems entry that implements IDisposable and leaves NewItems alone.
    /// </summary>
    public void Dispose() {
        if (OldItems != null) {
            foreach (object item in OldItems) {
                if (item is IDisposable) {
                    (item as IDisposable)?.Dispose();
                }
            }
        }
    }
}
