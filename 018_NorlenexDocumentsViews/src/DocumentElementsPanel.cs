/*
 * Keeps a Canvas's children in step with a collection of DocumentElementViewModel items. Each item
 * gets a container view, and items whose mirror is switched on also get a separate mirror view.
 * Two dictionaries map each view model to its views, and AddItem and RemoveItem keep them,
 * Children and each item's HasElementMirrorChanged subscription consistent. Replacing ItemsSource
 * rebuilds everything, collection notifications add or remove single items, and mirror-related
 * property changes re-evaluate mirrors for every item. Incremental changes are reported through
 * the ChildrenChanged event.
 */
using Norlenex.Documents.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Norlenex.Documents.Views
{
    /// <summary>
    /// 编辑器中显示图元。
    /// </summary>
    public class DocumentElementsPanel : Canvas
    {
        /// <summary>
        /// Container view per view model, keyed by the view model instance.
        /// </summary>
        Dictionary<object, FrameworkElement> _itemViews = new Dictionary<object, FrameworkElement>();

        /// <summary>
        /// Mirror view per view model, holding only items whose mirror is currently shown.
        /// </summary>
        Dictionary<object, FrameworkElement> _elementMirrorViews = new Dictionary<object, FrameworkElement>();

        public DocumentElementsPanel()
        {
            // A transparent background, unlike a null one, lets the empty canvas area receive
            // mouse hit tests.
            this.Background = Brushes.Transparent;
        }

        /// <summary>
        /// 指示图元面板是否在绘制电缆
        /// </summary>
        public bool IsCable
        {
            get { return (bool)GetValue(IsCableProperty); }
            set { SetCurrentValue(IsCableProperty, value); }
        }

        /// <summary>
        /// 获取或设置镜像目标。
        /// </summary>
        public MirrorType MirrorType
        {
            get { return (MirrorType)GetValue(MirrorTypeProperty); }
            set { SetCurrentValue(MirrorTypeProperty, value); }
        }

        /// <summary>
        /// 获取或设置镜像开关。
        /// </summary>
        public bool IsElementMirrorEnabled
        {
            get { return (bool)GetValue(IsElementMirrorEnabledProperty); }
            set { SetCurrentValue(IsElementMirrorEnabledProperty, value); }
        }

        /// <summary>
        /// Changing IsCable runs the same mirror re-evaluation as MirrorType.
        /// </summary>
        private static void OnIsCableChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as DocumentElementsPanel).OnMirrorTypeChanged();
        }

        /// <summary>
        /// Re-checks every item in ItemsSource against HasElementMirror, adding mirrors that should
        /// appear and removing those that should not. Add and remove return null when nothing
        /// changed, so only real changes land in the lists. The MirrorType value itself is not read
        /// here.
        /// </summary>
        private void OnMirrorTypeChanged()
        {
            var itemsSource = GetValue(ItemsSourceProperty) as IEnumerable;
            if (itemsSource != null)
            {
                // Both lists come from the overridable factory, so a subclass chooses the list
                // type passed to ChildrenChanged.
                IList oldMirrors = this.GetItemsMirrorList();
                IList newMirrors = this.GetItemsMirrorList();
                // Each item must be a DocumentElementViewModel; any other type throws
                // InvalidCastException on this cast.
                foreach (DocumentElementViewModel element in itemsSource)
                {
                    if (this.HasElementMirror(element))
                    {
                        var mirror = this.AddElementMirror(element);
                        if (mirror != null)
                        {
                            newMirrors.Add(mirror);
                        }
                    }
                    else
                    {
                        var mirror = this.RemoveElementMirror(element);
                        if (mirror != null)
                        {
                            oldMirrors.Add(mirror);
                        }
                    }
                }
                if (this.ChildrenChanged != null)
                {
                    this.ChildrenChanged(this, new ChildrenChangedEventArgs() { NewMirrors = newMirrors, OldMirrors = oldMirrors });
                }
            }
        }
        /// <summary>
        /// 镜像改变
        /// </summary>
        private static void OnMirrorTypeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as DocumentElementsPanel).OnMirrorTypeChanged();
        }

        /// <summary>
        /// 每次更换ItemsSource的时候，重新生成子集。
        /// </summary>
        private static void OnItemsSourcePropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Rebuilds first, then moves the CollectionChanged subscription from the old
            // collection to the new one.
            DocumentElementsPanel panel = sender as DocumentElementsPanel;
            INotifyCollectionChanged notifyCollectionChangedOld = args.OldValue as INotifyCollectionChanged;
            INotifyCollectionChanged notifyCollectionChangedNew = args.NewValue as INotifyCollectionChanged;
            // InitialzeItemsSource raises no ChildrenChanged, so listeners are not told about
            // views dropped or created when the source is replaced.
            panel.InitialzeItemsSource();
            if (notifyCollectionChangedOld != null)
            {
                notifyCollectionChangedOld.CollectionChanged -= panel.ItemsSource_CollectionChanged;
            }
            if (notifyCollectionChangedNew != null)
            {
                // Removing before adding keeps the handler attached at most once.
                notifyCollectionChangedNew.CollectionChanged -= panel.ItemsSource_CollectionChanged;
                notifyCollectionChangedNew.CollectionChanged += panel.ItemsSource_CollectionChanged;
            }
        }

        /// <summary>
        /// 绑定的数据。
        /// </summary>
        public System.Collections.Specialized.INotifyCollectionChanged ItemsSource
        {
            get { return (System.Collections.Specialized.INotifyCollectionChanged)GetValue(ItemsSourceProperty); }
            set { SetCurrentValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Overridable factory for the lists carried by ChildrenChanged; each call returns a fresh
        /// empty list.
        /// </summary>
        protected virtual IList GetItemsList()
        {
            return new List<FrameworkElement>();
        }


        protected virtual IList GetItemsMirrorList()
        {
            return new List<FrameworkElement>();
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IList oldItems = this.GetItemsList();
            IList newItems = this.GetItemsList();
            IList oldMirrors = this.GetItemsMirrorList();
            IList newMirrors = this.GetItemsMirrorList();

            // On Reset everything currently tracked (a snapshot of the keys) is removed, and the
            // whole collection is re-added by enumerating the sender. On Move, OldItems and
            // NewItems both hold the moved item, so its views are removed and then re-added at the
            // end of Children.
            IList removedItems = e.Action == NotifyCollectionChangedAction.Reset ? _itemViews.Keys.ToList() : e.OldItems;
            IEnumerable addedItems = e.Action == NotifyCollectionChangedAction.Reset ? sender as IEnumerable : e.NewItems;
            if (removedItems != null)
            {
                foreach (var item in removedItems)
                {
                    // An entry that is not a view model becomes null through the as cast, and
                    // RemoveItem returns an empty info for it.
                    ElementViewInfo viewInfo = this.RemoveItem(item as DocumentElementViewModel);
                    if (viewInfo != null)
                    {
                        if (viewInfo.ItemView != null)
                        {
                            oldItems.Add(viewInfo.ItemView);
                        }
                        if (viewInfo.ItemMirrorView != null)
                        {
                            oldMirrors.Add(viewInfo.ItemMirrorView);
                        }
                    }
                }
            }
            if (addedItems != null)
            {
                // Added entries are cast directly, so an entry that is not a view model throws
                // here.
                foreach (DocumentElementViewModel item in addedItems)
                {
                    ElementViewInfo viewInfo = this.AddItem(item);
                    if (viewInfo != null)
                    {
                        if (viewInfo.ItemView != null)
                        {
                            newItems.Add(viewInfo.ItemView);
                        }

                        if (viewInfo.ItemMirrorView != null)
                        {
                            newMirrors.Add(viewInfo.ItemMirrorView);
                        }
                    }
                }
            }
            if (ChildrenChanged != null)
            {
                // All four lists are passed, empty ones included.
                ChildrenChanged(this, new ChildrenChangedEventArgs { NewItems = newItems, OldItems = oldItems, NewMirrors = newMirrors, OldMirrors = oldMirrors });
            }
        }

        public event ChildrenChangedEventHandler ChildrenChanged;

        /// <summary>
        /// Unhooks the mirror-change handler first, so later flag changes on this item no longer
        /// touch the panel. Returns the views it took out of Children, and either of them may be
        /// null.
        /// </summary>
        private ElementViewInfo RemoveItem(DocumentElementViewModel item)
        {
            ElementViewInfo viewInfo = new ElementViewInfo();
            if (item == null)
            {
                return viewInfo;
            }
            item.HasElementMirrorChanged -= this.Item_HasElementMirrorChanged;
            if (item.HasElementMirror)
            {
                // The mirror is looked up only when the item's HasElementMirror is true at the
                // moment of removal.
                viewInfo.ItemMirrorView = this.RemoveElementMirror(item);
            }
            if (_itemViews.ContainsKey(item))
            {
                var itemView = _itemViews[item];
                if (itemView != null)
                {
                    this.Children.Remove(itemView);
                    _itemViews.Remove(item);
                    viewInfo.ItemView = itemView;
                }
            }

            return viewInfo;
        }
        /// <summary>
        /// 图元镜像开关,是否显示图元的镜像
        /// </summary>
        private bool HasElementMirror(DocumentElementViewModel element)
        {
            // Both the owning document's switch and the element's own flag must be on; the panel's
            // IsElementMirrorEnabled property is not consulted here.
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

        private FrameworkElement AddElementMirror(DocumentElementViewModel item)
        {
            // Null signals that the item is already mirrored, so callers report nothing new.
            if (_elementMirrorViews.ContainsKey(item))
            {
                return null;
            }
            var itemView = this.GetItemMirrorContainer(item);
            _elementMirrorViews[item] = itemView;
            this.Children.Add(itemView);
            return itemView;
        }

        private FrameworkElement RemoveElementMirror(DocumentElementViewModel item)
        {
            if (_elementMirrorViews.ContainsKey(item))
            {
                var itemView = _elementMirrorViews[item];
                if (itemView != null)
                {
                    this.Children.Remove(itemView);
                    _elementMirrorViews.Remove(item);
                    return itemView;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates and registers the container and adds a mirror when HasElementMirror allows. It
        /// then subscribes to mirror changes; the returned info lists the views that were added.
        /// </summary>
        private ElementViewInfo AddItem(DocumentElementViewModel item)
        {
            ElementViewInfo viewInfo = new ElementViewInfo();
            var itemView = this.GetItemContainer(item);
            viewInfo.ItemView = itemView;
            // Indexer assignment replaces any earlier entry for the same view model.
            _itemViews[item] = itemView;
            this.Children.Add(itemView);
            if (HasElementMirror(item))
            {
                viewInfo.ItemMirrorView = this.AddElementMirror(item);
            }
            // Removing before adding keeps a single subscription even if the item is added again.
            item.HasElementMirrorChanged -= this.Item_HasElementMirrorChanged;
            item.HasElementMirrorChanged += Item_HasElementMirrorChanged;
            return viewInfo;
        }

        protected virtual FrameworkElement GetItemContainer(DocumentElementViewModel item)
        {
            // Setting Content to the item lets the ContentPresenter choose the item's visual
            // through data template lookup.
            return new DocumentElementView() { DataContext = item, Content = item };
        }

        protected virtual FrameworkElement GetItemMirrorContainer(DocumentElementViewModel item)
        {
            return new ElementMirrorView() { DataContext = item };
        }

        /// <summary>
        /// Runs when one item's mirror flag changes and adds or removes only that item's mirror.
        /// ChildrenChanged then carries just the one list that changed, and the other three stay
        /// null.
        /// </summary>
        private void Item_HasElementMirrorChanged(object sender, EventArgs e)
        {
            var item = sender as DocumentElementViewModel;
            if (HasElementMirror(item))
            {
                var mirror = this.AddElementMirror(item);
                if (mirror != null && ChildrenChanged != null)
                {
                    var newMirrors = this.GetItemsMirrorList();
                    newMirrors.Add(mirror);
                    ChildrenChanged(this, new ChildrenChangedEventArgs { NewMirrors = newMirrors });
                }
            }
            else
            {
                var mirror = this.RemoveElementMirror(item);
                if (mirror != null && ChildrenChanged != null)
                {
                    var oldMirrors = this.GetItemsMirrorList();
                    oldMirrors.Add(mirror);
                    ChildrenChanged(this, new ChildrenChangedEventArgs { OldMirrors = oldMirrors });
                }
            }
        }

        /// <summary>
        /// Detaches handlers and removes every view tracked in the dictionaries from Children, then
        /// clears both dictionaries. It rebuilds from the current ItemsSource through AddItem;
        /// children not tracked in the dictionaries stay in place.
        /// </summary>
        private void InitialzeItemsSource()
        {
            //删除之前生成的
            foreach (DocumentElementViewModel element in _itemViews.Keys)
            {
                element.HasElementMirrorChanged -= this.Item_HasElementMirrorChanged;
            }
            foreach (var item in _itemViews.Values)
            {
                this.Children.Remove(item);
            }
            foreach (var mirror in _elementMirrorViews.Values)
            {
                this.Children.Remove(mirror);
            }

            _itemViews.Clear();
            _elementMirrorViews.Clear();

            //生成新的
            var items = GetValue(ItemsSourceProperty) as IEnumerable;
            if (items != null)
            {
                foreach (DocumentElementViewModel item in items)
                {
                    this.AddItem(item);
                }
            }
        }


        //返回当前镜像视图
        public virtual IList GetElementMirrorViews()
        {
            // Returns a new list, so callers can iterate it while mirrors are added or removed.
            return _elementMirrorViews.Values.ToList();
        }

        /// <summary>
        /// ItemsSource的依赖属性</summary>
        public static DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(DocumentElementsPanel),
            new PropertyMetadata(null, new PropertyChangedCallback(OnItemsSourcePropertyChanged)));

        /// <summary>
        /// MirrorType的依赖属性</summary>
        public static DependencyProperty MirrorTypeProperty =
            DependencyProperty.Register("MirrorType", typeof(MirrorType), typeof(DocumentElementsPanel),
            new PropertyMetadata(MirrorType.None, new PropertyChangedCallback(OnMirrorTypeChanged)));

        /// <summary>
        /// IsCable的依赖属性</summary>
        public static DependencyProperty IsCableProperty =
            DependencyProperty.Register("IsCable", typeof(bool), typeof(DocumentElementsPanel),
            new PropertyMetadata(false, new PropertyChangedCallback(OnIsCableChanged)));

        /// <summary>
        /// IsElementMirrorEnabled的依赖属性。</summary>
        public static DependencyProperty IsElementMirrorEnabledProperty =
            DependencyProperty.Register("IsElementMirrorEnabled", typeof(bool), typeof(DocumentElementsPanel),
            new PropertyMetadata(false, OnMirrorTypeChanged));
    }

    /// <summary>
    /// Holds the views added and removed in one change; properties that do not apply to a given
    /// change are left null.
    /// </summary>
    public class ChildrenChangedEventArgs
    {
        public IList NewItems { get; set; }

        public IList OldItems { get; set; }

        public IList NewMirrors { get; set; }

        public IList OldMirrors { get; set; }
    }

    /// <summary>
    /// Holds the views affected by one AddItem or RemoveItem call; either may be null.
    /// </summary>
    class ElementViewInfo
    {
        public FrameworkElement ItemView { get; set; }
        public FrameworkElement ItemMirrorView { get; set; }
    }
}
