/*
 * Base for editor interaction modes. The constructor hooks right-button presses on the editor, the
 * document's PreviewSave and data-context changes. Start sets the cursor, hooks the items panel's
 * child changes and hands the current item views and mirrors to OnStart; items added or removed
 * later go to OnStart and OnExit. Exit takes effect once: it unhooks, hands the items to OnExit,
 * raises Exited and disposes, after which the instance is spent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using Norlenex.Document.Views.Edit;
using System;
using System.Collections.Generic;
namespace Norlenex.Document.Views.ViewModels.Commands {
    public abstract class EditAction : IDisposable {
        /// <summary>
        /// Taken from the editor's DataContext; it is null when that is not a DocumentViewModel,
        /// and then no PreviewSave hook is made.
        /// </summary>
        protected DocumentViewModel _documentVM;
        /// <summary>
        /// 是否已经退出，是，则本实例不再可用
        /// </summary>
        public bool IsExited { get; private set; }

        public EditAction(DocumentEditor editor) {
            Editor = editor;
            Editor.PointerPressed += Editor_MouseRightButtonDown;
            IsExitByRightClick = true;
            _documentVM = editor.DataContext as DocumentViewModel;
            if (_documentVM != null) {
                _documentVM.PreviewSave += DocumentPreviewSave;
            }
            editor.DataContextChanged += Editor_DataContextChanged;
        }

        /// <summary>
        /// Follows the editor to its new DocumentViewModel, or to null.
        /// </summary>
        protected virtual void Editor_DataContextChanged(object sender, System.EventArgs e) {
            _documentVM = Editor.DataContext as DocumentViewModel;
        }

        protected virtual void DocumentPreviewSave(object sender, EventArgs e) {
        }

        /// <summary>
        /// Lets subclasses wire and unwire items that appear or disappear while the action runs;
        /// the casts give null when the collections are not List instances.
        /// </summary>
        private void ItemsPanel_ChildrenChanged(object sender, ChildrenChangedEventArgs e) {
            if (e.NewItems != null || e.NewMirrors != null)
                OnStart(e.NewItems as List<DocumentElementEditContainer>, e.NewMirrors as List<ElementMirrorEditView>);
            if (e.OldItems != null || e.OldMirrors != null)
                OnExit(e.OldItems as List<DocumentElementEditContainer>, e.OldMirrors as List<ElementMirrorEditView>);
        }

        protected virtual void OnStart(List<DocumentElementEditContainer> items, List<ElementMirrorEditView> mirrorItems) { }
        protected virtual void OnExit(List<DocumentElementEditContainer> items, List<ElementMirrorEditView> mirrorItems) { }
        /// <summary>
        /// The constructor sets this to true; a subclass clears it to stay active on a right click.
        /// </summary>
        protected bool IsExitByRightClick { get; set; }


        private void Editor_MouseRightButtonDown(object sender, PointerPressedEventArgs e) {
            DocumentEditor editor = sender as DocumentEditor;
            // Only a press that includes the right button reaches OnMouseRightButtonDown; left
            // presses pass through.
            if (e.GetCurrentPoint(editor).Properties.IsRightButtonPressed) {
                OnMouseRightButtonDown();

            }
        }

        protected virtual void OnMouseRightButtonDown() {
            if (IsExitByRightClick)
                Exit();

        }

        public virtual Panel GetAdornerLayer() {
            // Looks for the named adorner host first, then falls back to the first
            // DocumentAdornerLayer found below the editor; the result is null if neither exists.
            return Editor.FindControl<DocumentAdornerLayer>("DocumentAdornerHost") ?? Editor.FindDescendantOfType<DocumentAdornerLayer>();
        }

        /// <summary>
        /// 当前所编辑的控件
        /// </summary>
        public DocumentEditor Editor { get; private set; }

        /// <summary>
        /// 协作控件默认所使用的
        /// </summary>
        public Avalonia.Input.Cursor DefaultCursor { get; protected set; }

        /// <summary>
        /// 下一个动作
        /// </summary>
        public virtual EditAction NextEditAction { get; protected set; }

        /// <summary>
        /// 退出后发生，以防自身在使用中被更换
        /// </summary>
        public event EventHandler Exited;

        /// <summary>
        /// 进入该状态时发生
        /// </summary>
        public virtual void Start() {
            Editor.Cursor = DefaultCursor;
            // Removing the handler first keeps repeated Start calls from adding it twice.
            Editor.ItemsPanel.ChildrenChanged -= ItemsPanel_ChildrenChanged;
            Editor.ItemsPanel.ChildrenChanged += ItemsPanel_ChildrenChanged;
            OnStart(GetItemViews(), GetItemMirrorViews());
        }

        protected List<DocumentElementEditContainer> GetItemViews() {
            List<DocumentElementEditContainer> itemViews = new List<DocumentElementEditContainer>();
            foreach (Control item in Editor.ItemsPanel.Children) {
                if (item is DocumentElementEditContainer documentElementEditContainer) {
                    itemViews.Add(documentElementEditContainer);
                }
            }
            return itemViews;
        }

        protected List<ElementMirrorEditView> GetItemMirrorViews() {
            return Editor.ItemsPanel.GetElementMirrorViews() as List<ElementMirrorEditView>;
        }

        /// <summary>
        /// 任意状态下都可以退出，需要时显式调用
        /// </summary>
        public virtual void Exit() {
            // Later calls return here, so unhooking, OnExit and Exited each happen once.
            if (IsExited) return;
            Editor.PointerPressed -= Editor_MouseRightButtonDown;
            this.Editor.ItemsPanel.ChildrenChanged -= ItemsPanel_ChildrenChanged;
            if (_documentVM != null) {
                _documentVM.PreviewSave -= DocumentPreviewSave;
            }
            // OnExit receives the views present now, so subclasses can undo what OnStart did to
            // them.
            OnExit(GetItemViews(), GetItemMirrorViews());
            // This is set before Exited is raised, so handlers see the action as exited and a
            // nested Exit call returns early.
            IsExited = true;
            Editor.Cursor = null;
            if (Exited != null) Exited(this, new EventArgs());
            this.Dispose();
        }

        public virtual void Dispose() {
        }
    }
}
