/*
 * Keeps a Canvas in step with an items source of DocumentElementViewModel objects. Each item gets
 * one container control, and it also gets a mirror control while its owner document has mirroring
 * enabled and the item reports HasElementMirror. Two dictionaries keyed by view model record the
 * controls the panel created, so removal, reset and reload take exactly those controls off
 * Children. A full rebuild happens when the source is set or reloaded. Collection changes,
 * per-item HasElementMirrorChanged events and the mirror-related properties add or remove single
 * views. Every change is reported through ChildrenChanged as lists of added and removed item and
 * mirror controls.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Media;
using Norlenex.Document.Views.Documents;
using Norlenex.Document.Views.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Norlenex.Documents;
using Norlenex.Documents.Views;

namespace Norlenex.Document.Views
{
    public class DocumentElementsPanel : Canvas
    {
        #region fields

        /// <summary>
        /// Maps each view model to its container; its keys are also the items whose
        /// HasElementMirrorChanged is subscribed, which InitialzeItemsSource relies on to
        /// unsubscribe them.
        /// </summary>
        private Dictionary<object, Avalonia.Controls.Control> _itemViews = new();
        /// <summary>
        /// Holds an entry only while that item's mirror is a child, so AddElementMirror can detect
        /// an existing mirror and refuse to add a second.
        /// </summary>
        private Dictionary<object, Avalonia.Controls.Control> _elementMirrorViews = new();


        #endregion fields

        #region constructor

        public DocumentElementsPanel()
        {
            // A transparent brush, unlike a null background, lets the whole canvas area take
            // pointer input and not just the areas under children.
            Background = Brushes.Transparent;
        }

        #endregion constructor

        #region methods

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            // The old collection is unhooked first, so its later events can no longer add or
            // remove views here after the source has been swapped.
            if (change.Property == ItemsSourceProperty)
            {
                if (change.GetOldValue<IEnumerable>() is INotifyCollectionChanged oldCollection)
                {
                    oldCollection.CollectionChanged -= ItemsSource_CollectionChanged;
                }
                AttachItemsSource(change.GetNewValue<IEnumerable>());
            }
            else if (change.Property == MirrorTypeProperty
                || change.Property == IsCableProperty
                || change.Property == IsElementMirrorEnabledProperty)
            {
                // All three properties lead to the same recheck of every item, but
                // HasElementMirror decides using the owner document's IsElementMirrorEnabled and
                // the item's flag, not these panel values.
                OnMirrorTypeChanged();
            }
        }

        private void OnMirrorTypeChanged()
        {
            // When no source is set, nothing is checked and no event is raised; every item must be
            // a DocumentElementViewModel or the foreach cast throws.
            var items = GetValue(ItemsSourceProperty);
            if (items != null)
            {
                var removeMirrors = GetItemsMirrorList();

                var newMirrors = GetItemsMirrorList();

                // Only real changes reach the lists: an item that already has a mirror gets null
                // from AddElementMirror, and one without a mirror gets null from
                // RemoveElementMirror.
                foreach (DocumentElementViewModel item in items)
                {
                    if (HasElementMirror(item))
                    {
                        var mirror = AddElementMirror(item);
                        if (mirror != null)
                        {
                            newMirrors.Add(mirror);
                        }
                    }
                    else
                    {
                        var mirror = RemoveElementMirror(item);
                        if (mirror != null)
                        {
                            removeMirrors.Add(mirror);
                        }
                    }
                }

                ChildrenChanged?.Invoke(this,
                    new ChildrenChangedEventArgs
                    {
                        NewMirrors = newMirrors,
                        OldMirrors = removeMirrors
                    });
            }
        }

        /// <summary>
        /// Throws away every tracked view and rebuilds from the current source; the subscription in
        /// AttachItemsSource stays single because it removes the handler before adding it.
        /// </summary>
        public void ReloadItems()
        {
            AttachItemsSource(GetValue(ItemsSourceProperty));
        }

        private void AttachItemsSource(IEnumerable items)
        {
            // Views are rebuilt before subscribing, so the source's own events can't interleave
            // with the initial fill.
            InitialzeItemsSource(items);

            if (items is INotifyCollectionChanged notifyCollectionChanged)
            {
                // Removing first keeps exactly one subscription when the same collection is
                // attached again, as ReloadItems does.
                notifyCollectionChanged.CollectionChanged -= ItemsSource_CollectionChanged;

                notifyCollectionChanged.CollectionChanged += ItemsSource_CollectionChanged;
            }
        }

        /// <summary>
        /// The getter casts the stored IEnumerable to INotifyCollectionChanged; the setter uses
        /// SetCurrentValue, so an existing binding on the property stays in place.
        /// </summary>
        public INotifyCollectionChanged ItemsSource
        {
            get => (INotifyCollectionChanged)GetValue(ItemsSourceProperty);
            set => SetCurrentValue(ItemsSourceProperty, (IEnumerable)value);
        }

        /// <summary>
        /// Factory for the lists handed out in ChildrenChangedEventArgs; a subclass can override it
        /// to supply its own IList type.
        /// </summary>
        protected virtual IList GetItemsList()
        {
            return new List<Avalonia.Controls.Control>();
        }

        protected virtual IList GetItemsMirrorList()
        {
            return new List<Avalonia.Controls.Control>();
        }

        private void ItemsSource_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            var removeChildren = GetItemsList();
            var addChildren = GetItemsList();

            var removeMirrors = GetItemsMirrorList();
            var addMirrors = GetItemsMirrorList();

            // OldItems is null on Reset, so every tracked item counts as removed. The keys are
            // copied with ToList because RemoveItem changes _itemViews during the loop.
            IList oldItems = e.Action == NotifyCollectionChangedAction.Reset ? _itemViews.Keys.ToList() : e.OldItems;
            // On Reset the sender's current contents count as the new items; if the sender isn't
            // enumerable nothing is added.
            IEnumerable newItems = e.Action == NotifyCollectionChangedAction.Reset ? sender as IEnumerable : e.NewItems;

            if (oldItems != null)
            {
                foreach (var oldItem in oldItems)
                {
                    // An old item that isn't a view model becomes null, and RemoveItem returns an
                    // empty info, so nothing is listed for it.
                    var removedElement = RemoveItem(oldItem as DocumentElementViewModel);
                    if (removedElement != null)
                    {
                        if (removedElement.ItemView != null)
                        {
                            removeChildren.Add(removedElement.ItemView);
                        }
                        if (removedElement.ItemMirrorView != null)
                        {
                            removeMirrors.Add(removedElement.ItemMirrorView);
                        }
                    }
                }
            }
            if (newItems != null)
            {
                // For Move, the same items appear in OldItems and NewItems, so they are removed
                // and recreated with fresh controls; Replace swaps the old views for new ones.
                foreach (DocumentElementViewModel newItem in newItems)
                {
                    var addedElement = AddItem(newItem);
                    if (addedElement != null)
                    {
                        if (addedElement.ItemView != null)
                            addChildren.Add(addedElement.ItemView);
                        if (addedElement.ItemMirrorView != null)
                            addMirrors.Add(addedElement.ItemMirrorView);
                    }
                }
            }

            // Raised after every collection change, even when all four lists are empty.
            ChildrenChanged?.Invoke(this,
                new ChildrenChangedEventArgs
                {
                    NewItems = addChildren,
                    OldItems = removeChildren,
                    NewMirrors = addMirrors,
                    OldMirrors = removeMirrors
                });
        }

        /// <summary>
        /// Raised only from this class, with lists built by GetItemsList and GetItemsMirrorList;
        /// properties a raise doesn't set stay null.
        /// </summary>
        public event ChildrenChangedEventHandler ChildrenChanged;

        /// <summary>
        /// Always returns an info object, never null. Its ItemView and ItemMirrorView are filled
        /// only for views that were actually taken off Children.
        /// </summary>
        private ElementViewInfo RemoveItem(DocumentElementViewModel item)
        {
            ElementViewInfo elementInfo = new ElementViewInfo();
            if (item == null)
                return elementInfo;

            item.HasElementMirrorChanged -= Item_HasElementMirrorChanged;

            // A mirror is removed here only while the item still reports HasElementMirror.
            if (item.HasElementMirror)
            {
                elementInfo.ItemMirrorView = RemoveElementMirror(item);
            }


            if (_itemViews.ContainsKey(item))
            {
                var view = _itemViews[item];
                if (view != null)
                {
                    Children.Remove(view);
                    _itemViews.Remove(item);
                    elementInfo.ItemView = view;
                }
            }

            return elementInfo;
        }

        /// <summary>
        /// Both the owner document's IsElementMirrorEnabled and the item's HasElementMirror must be
        /// true; element and its OwnerDocument are dereferenced without a null check.
        /// </summary>
        private bool HasElementMirror(DocumentElementViewModel element)
        {
            if (!element.OwnerDocument.IsElementMirrorEnabled)
            {
                return false;
            }

            if (element.HasElementMirror)
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Returns null when the item already has a mirror, so callers only collect and report
        /// newly created mirrors.
        /// </summary>
        private Avalonia.Controls.Control AddElementMirror(DocumentElementViewModel item)
        {
            if (_elementMirrorViews.ContainsKey(item))
            {
                return null;
            }

            Avalonia.Controls.Control mirrorView = GetItemMirrorContainer(item);
            _elementMirrorViews[item] = mirrorView;
            Children.Add(mirrorView);
            return mirrorView;
        }

        /// <summary>
        /// Returns null when no mirror is tracked for the item, so callers skip reporting it.
        /// </summary>
        private Avalonia.Controls.Control RemoveElementMirror(DocumentElementViewModel item)
        {
            if (_elementMirrorViews.ContainsKey(item))
            {
                var mirrorView = _elementMirrorViews[item];
                if (mirrorView != null)
                {
                    Children.Remove(mirrorView);
                    _elementMirrorViews.Remove(item);
                    return mirrorView;
                }
            }

            return null;
        }

        private ElementViewInfo AddItem(DocumentElementViewModel item)
        {
            // The print flag comes from the panel's DataContext; without a DocumentViewModel
            // there, items get false.
            var ownerDocument = DataContext as DocumentViewModel;
            ElementViewInfo elementInfo = new ElementViewInfo();

            item.IsPrintView = ownerDocument?.IsPrintView ?? false;

            // The container is registered in _itemViews and added to Children before
            // ApplyItemContent runs.
            Avalonia.Controls.Control itemView = GetItemContainer(item);
            elementInfo.ItemView = itemView;
            _itemViews[item] = itemView;
            Children.Add(itemView);
            // Content is filled only for a DocumentElementView whose Content is still null, so an
            // override returning another control type, or preset content, is left alone.
            ApplyItemContent(itemView, item);

            if (HasElementMirror(item))
            {
                elementInfo.ItemMirrorView = AddElementMirror(item);
            }

            // Removing before adding keeps exactly one subscription even if the same item was
            // added earlier and never removed.
            item.HasElementMirrorChanged -= Item_HasElementMirrorChanged;
            item.HasElementMirrorChanged += Item_HasElementMirrorChanged;

            return elementInfo;
        }

        /// <summary>
        /// Default container: a DocumentElementView bound to the item, passed to
        /// ElementRotateTransform.ApplyOwnRotation before returning. Subclasses may override it.
        /// </summary>
        protected virtual Avalonia.Controls.Control GetItemContainer(DocumentElementViewModel item)
        {
            var view = new DocumentElementView
            {
                DataContext = item
            };
            ElementRotateTransform.ApplyOwnRotation(view, item);
            return view;
        }

        private static void ApplyItemContent(Avalonia.Controls.Control itemContainer, DocumentElementViewModel item)
        {
            if (itemContainer is DocumentElementView elementView && elementView.Content == null)
            {
                elementView.Content = item;
            }
        }

        /// <summary>
        /// Default mirror container, bound to the item; overridable like GetItemContainer.
        /// </summary>
        protected virtual Avalonia.Controls.Control GetItemMirrorContainer(DocumentElementViewModel item)
        {
            return new ElementMirrorView
            {
                DataContext = item
            };
        }

        /// <summary>
        /// Adds or removes a single mirror as the item's flag changes. The event fires only when a
        /// control actually changed and a listener exists, and it sets only one of the mirror
        /// lists.
        /// </summary>
        private void Item_HasElementMirrorChanged(object? sender, EventArgs e)
        {
            var element = sender as DocumentElementViewModel;
            if (HasElementMirror(element))
            {
                var mirror = AddElementMirror(element);
                if (mirror != null && ChildrenChanged != null)
                {
                    var newMirrors = GetItemsMirrorList();
                    newMirrors.Add(mirror);
                    ChildrenChanged.Invoke(this, new ChildrenChangedEventArgs
                    {
                        NewMirrors = newMirrors
                    });
                }
            }
            else
            {
                var mirror = RemoveElementMirror(element);
                if (mirror != null && ChildrenChanged != null)
                {
                    var oldMirrors = GetItemsMirrorList();
                    oldMirrors.Add(mirror);
                    ChildrenChanged.Invoke(this, new ChildrenChangedEventArgs
                    {
                        OldMirrors = oldMirrors
                    });
                }
            }
        }

        /// <summary>
        /// Tears down every tracked view and subscription and then adds each source item again;
        /// unlike the collection handler, it raises no ChildrenChanged.
        /// </summary>
        private void InitialzeItemsSource(IEnumerable items)
        {
            // Unsubscribing before the dictionaries are cleared keeps old items from calling back
            // into this panel later.
            foreach (DocumentElementViewModel element in _itemViews.Keys)
            {
                element.HasElementMirrorChanged -= Item_HasElementMirrorChanged;
            }

            foreach (var itemView in _itemViews.Values)
            {
                Children.Remove(itemView);
            }

            foreach (var mirrorView in _elementMirrorViews.Values)
            {
                Children.Remove(mirrorView);
            }

            _itemViews.Clear();
            _elementMirrorViews.Clear();

            if (items != null)
            {
                // Each item must be a DocumentElementViewModel; AddItem reads the item, so a null
                // entry fails there.
                foreach (DocumentElementViewModel item in items)
                {
                    AddItem(item);
                }
            }
        }

        /// <summary>
        /// Returns a copy, so callers can keep or change it without touching the panel's tracking.
        /// </summary>
        public virtual IList GetElementMirrorViews()
        {
            return _elementMirrorViews.Values.ToList();
        }

        #endregion methods

        /// <summary>
        /// Default null; assigning it runs AttachItemsSource through OnPropertyChanged.
        /// </summary>
        public static readonly StyledProperty<IEnumerable> ItemsSourceProperty =
            AvaloniaProperty.Register<DocumentElementsPanel, IEnumerable>(
                nameof(ItemsSource),
                defaultValue: null);

        /// <summary>
        /// Default None; any change triggers the full mirror recheck in OnMirrorTypeChanged.
        /// </summary>
        public static readonly StyledProperty<MirrorType> MirrorTypeProperty = AvaloniaProperty.Register
            <DocumentElementsPanel, MirrorType>(nameof(MirrorType), MirrorType.None);

        public static readonly StyledProperty<bool> IsCableProperty =
            AvaloniaProperty.Register<DocumentElementsPanel, bool>(
                nameof(IsCable));

        public bool IsCable
        {
            get => GetValue(IsCableProperty);
            set => SetCurrentValue(IsCableProperty, value);
        }

        public MirrorType MirrorType
        {
            get => GetValue(MirrorTypeProperty);
            set => SetCurrentValue(MirrorTypeProperty, value);
        }

        public bool IsElementMirrorEnabled
        {
            get => GetValue(IsElementMirrorEnabledProperty);
            set => SetCurrentValue(IsElementMirrorEnabledProperty, value);
        }
        public static readonly StyledProperty<bool> IsElementMirrorEnabledProperty =
            AvaloniaProperty.Register<DocumentElementsPanel, bool>(
                nameof(IsElementMirrorEnabled));
    }

    /// <summary>
    /// Listeners must null-check each list: the collection handler sets all four,
    /// OnMirrorTypeChanged sets only the mirror lists, and Item_HasElementMirrorChanged sets only
    /// one of them.
    /// </summary>
    public class ChildrenChangedEventArgs
    {
        public IList? NewItems { get; set; }
        public IList? OldItems { get; set; }
        public IList? NewMirrors { get; set; }
        public IList? OldMirrors { get; set; }
    }
    /// <summary>
    /// Either property stays null when no such view was added or removed for the item.
    /// </summary>
    class ElementViewInfo
    {
        public Control ItemView { get; set; }
        public Control ItemMirrorView { get; set; }
    }
}
