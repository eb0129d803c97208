/*
 * Records a replace-style edit on an IUpdateCollectionObject as an undoable operation. The items
 * to take out and the items to put in are copied into two lists. Do removes the old items and then
 * adds the new ones; Undo adds the old items back and then removes the new ones. Dispose releases
 * any removed item that implements IDisposable.
 */
namespace Norlenex.Documents.ViewModels.Operations
{
    using System.Collections;
    using System.Collections.Generic;
    using System;

    using Norlenex.Documents.Extensions;

    public class UpdateCollectionOperation : IOperation
    {
        #region Constructor

        /// <summary>
        /// Each source is enumerated once into its own list, so later changes to the passed
        /// sequences don't affect Do or Undo; a null sequence leaves its list empty. Example: old
        /// [X] and new [Y] make Do remove X and add Y, and make Undo add X and remove Y.
        /// </summary>
        public UpdateCollectionOperation(IUpdateCollectionObject collection, IEnumerable oldItems, IEnumerable newItems)
        {
            Collection = collection;

            OldItems = new List<object>();
            NewItems = new List<object>();


            if (oldItems != null)
            {
                foreach (object item in oldItems)
                {
                    OldItems.Add( item);
                }
            }

            if (newItems != null)
            {
                foreach (object item in newItems)
                {
                    NewItems.Add(item);
                }
            }
        }
        /// <summary>
        /// Both lists start empty. Callers can fill OldItems and NewItems afterwards, because only
        /// the property setters are private.
        /// </summary>
        public UpdateCollectionOperation(IUpdateCollectionObject collection)
        {
            Collection = collection;

            OldItems = new List<object>();
            NewItems = new List<object>();
        }


        #endregion

        #region Properties

        public IUpdateCollectionObject Collection { get; private set; }

        public List<object > OldItems { get; private set; }

        public List<object > NewItems { get; private set; }


        #endregion

        #region IOperation Members

        public void Undo()
        {
            //撤消是顺序颠倒：间修改的对象先撤消
            if (OldItems != null)
            {
                foreach (var item in OldItems)
                {
                    Collection.AddItem(item);
                }
            }
             
            if (NewItems != null)
            {
                foreach (var item in NewItems)
                {
                    Collection.RemoveItem(item );
                }
            }
        }

        public void Do()
        {
            if (OldItems != null)
            {
                foreach (var item in OldItems)
                {
                    Collection.RemoveItem(item);
                }
            }
            if (NewItems != null)
            {
                foreach (var item in NewItems)
                {
                    Collection.AddItem(item);
                }
            }
        }

        public void Dispose()
        {
            //被删除的对象，删除操作成功才释放

            if (OldItems != null)
            {
                foreach (var item in OldItems)
                {
                    if (item is IDisposable )
                    {
                        (item as IDisposable).Dispose();
                    }
                }
            }
        }


        #endregion
    }
}
