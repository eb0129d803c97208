/*
 * Shows a selection adorner on a document element while it is both selected and in select mode,
 * and removes it otherwise. Changes to either flag route through one callback that adds or removes
 * the adorner on the control's adorner layer. Removal also detaches and clears any guide lines, so
 * they go away with the adorner. Mouse-down events can be re-raised through
 * AdornerMouseLeftButtonDown with this container as the sender.
 */
using Norlenex.Documents.ViewModels;
using Norlenex.Documents.Views.Edit.Adorners;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace Norlenex.Documents.Views.Edit
{
    /// <summary>
    /// 文档元素编辑容器基类
    /// </summary>
    public class DocumentElementEditContainerBase : System.Windows.Controls.UserControl
    {
        #region 字段

        //选中的装饰
        private SelectedDocumentElementAdorner _adorner;

        /// <summary>
        /// Never assigned in this class; RemoveSelectedAdorner detaches and nulls it each time the
        /// adorner is removed.
        /// </summary>
        internal GuideLines _guideLines;

        #region 依赖属性

        /// <summary>
        /// 是否已选中
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            // SetCurrentValue changes the value without replacing a binding or style setter on the
            // property, so a binding on IsSelected stays in place.
            set { this.SetCurrentValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Shares OnIsSelectedChanged with IsSelectModeProperty, so toggling either flag
        /// re-evaluates the adorner.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(DocumentElementEditContainerBase), new PropertyMetadata(false, OnIsSelectedChanged));

        /// <summary>
        /// 是否选择模式
        /// </summary>
        public bool IsSelectMode
        {
            get { return (bool)GetValue(IsSelectModeProperty); }
            set { this.SetCurrentValue(IsSelectModeProperty, value); }
        }

        public static readonly DependencyProperty IsSelectModeProperty =
            DependencyProperty.Register("IsSelectMode", typeof(bool), typeof(DocumentElementEditContainerBase), new PropertyMetadata(false, OnIsSelectedChanged));

        /// <summary>
        /// 是否已锁定
        /// </summary>
        public bool IsLocked
        {
            get { return (bool)GetValue(IsLockedProperty); }
            set { this.SetCurrentValue(IsLockedProperty, value); }
        }

        /// <summary>
        /// No change callback is registered, so nothing in this class reacts to locking.
        /// </summary>
        public static readonly DependencyProperty IsLockedProperty =
            DependencyProperty.Register("IsLocked", typeof(bool), typeof(DocumentElementEditContainerBase), new PropertyMetadata(false));

        #endregion

        #endregion

        #region 属性变化通知事件

        /// <summary>
        /// 选中状态改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void OnIsSelectedChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var container = sender as DocumentElementEditContainerBase;

            // Both flags must be true; for example, IsSelected true with IsSelectMode false
            // removes the adorner, and leaving select mode clears a shown adorner and its guide
            // lines.
            if (container.IsSelected && container.IsSelectMode)
            {
                container.ShowSelectedAdorner();
            }
            else
            {
                container.RemoveSelectedAdorner();
            }
        }

        #endregion

        #region 事件

        public event EventHandler<MouseButtonEventArgs> AdornerMouseLeftButtonDown;

        /// <summary>
        /// The incoming sender is dropped: handlers always receive this container as sender, with
        /// the original args.
        /// </summary>
        public void RaiseMouseDownEvent(object sender, MouseButtonEventArgs args)
        {
            if (this.AdornerMouseLeftButtonDown != null)
                this.AdornerMouseLeftButtonDown.Invoke(this, args);
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 已选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnSelected(object sender, RoutedEventArgs args)
        {
            this.ShowSelectedAdorner();
        }

        /// <summary>
        /// 已取消选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnUnSelected(object sender, RoutedEventArgs args)
        {
            this.RemoveSelectedAdorner();
        }

        /// <summary>
        /// Lets subclasses that override Show/RemoveSelectedAdorner reach the current adorner,
        /// which is null while none is shown.
        /// </summary>
        protected SelectedDocumentElementAdorner Adorner { get { return _adorner; } }

        /// <summary>
        /// 显示选中装饰
        /// </summary>
        public virtual void ShowSelectedAdorner()
        {
            // GetAdornerLayer returns null when no adorner layer exists above the control, e.g.
            // before it is in a visual tree; then nothing is shown until a later call.
            var layer = AdornerLayer.GetAdornerLayer(this);
            // The null check on _adorner keeps repeated calls from adding a second adorner.
            if (layer != null && _adorner == null)
            {
                _adorner = new SelectedDocumentElementAdorner(this);
                layer.Add(_adorner);
            }
        }

        /// <summary>
        /// 移除选中装饰器
        /// </summary>
        public virtual void RemoveSelectedAdorner()
        {
            var layer = AdornerLayer.GetAdornerLayer(this);
            // If no layer is found, _adorner stays set, but the guide lines below are still
            // detached.
            if (layer != null && _adorner != null)
            {
                layer.Remove(_adorner);
                _adorner = null;
            }

            _guideLines?.Detach();
            _guideLines = null;
        }

        #endregion
    }
}
