namespace Norlenex.Documents.Views.Edit
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Norlenex.Documents.Views.Edit.EditActions;
    using Norlenex.Documents.ViewModels;
    using Norlenex.Documents.ViewModels.Commands;
    using Norlenex.Documents.ViewModels.Paths;
    using Utils;
    using Utils.MVVM;
    using WPF.Controls;
    using Norlenex.Documents;

    public class DocumentEditor : UserControl, IComponentConnector
    {
        private const double BestViewLayoutPercent = 0.8;

        public static DependencyProperty MirrorTypeProperty = DependencyProperty.Register("MirrorType", typeof(MirrorType), typeof(DocumentEditor), new PropertyMetadata(MirrorType.None, new PropertyChangedCallback(OnMirrorTypeChanged)));
        public static DependencyProperty CancelDrawCommandProperty = DependencyProperty.Register("CancelDrawCommand", typeof(ICommand), typeof(DocumentEditor));
        public static DependencyProperty DrawCompletedCommandProperty = DependencyProperty.Register("DrawCompletedCommand", typeof(RelayCommand<Rect>), typeof(DocumentEditor));
        public static DependencyProperty AddCommandProperty = DependencyProperty.Register("AddCommand", typeof(RelayCommand<DocumentElement>), typeof(DocumentEditor));

        public MirrorType MirrorType
        {
            get { return (MirrorType)GetValue(MirrorTypeProperty); }
            set { SetCurrentValue(MirrorTypeProperty, value); }
        }

        private EditAction _currentAction;
        private Dictionary<string, List<CommandHandler>> _commandHandlers = new Dictionary<string, List<CommandHandler>>();
        public DocumentEditor()
        {
            InitializeComponent();

            BindingInsertCommand();
            BindingAddCommand();
            BindingCancelDrawCommand();
            CurrentAction = new SelectAction(this);
            this.Loaded += DocumentEditor_Loaded;
            ItemsPanel.Loaded += ItemsPanel_Loaded;
            DataContextChanged += DocumentEditor_DataContextChanged;

            RegisteCommandHandler(DefaultCommandKeys.Select, OnSelectCommand);
            RegisteCommandHandler(DefaultCommandKeys.AddElement, OnAddElementCommand);
            RegisteCommandHandler(DefaultCommandKeys.GetImageOutline, OnGetImageOutlineCommand);
            RegisteCommandHandler(DefaultCommandKeys.Pen, OnPenCommand);
            RegisteCommandHandler(DefaultCommandKeys.FreePen, OnFreePenCommand);
            RegisteCommandHandler(DefaultCommandKeys.Erase, OnEraseCommand);
            RegisteCommandHandler(DefaultCommandKeys.DrawLine, OnDrawLineCommand);

            Binding bingding = new Binding();
            bingding.Path = new PropertyPath("MirrorType");
            bingding.Mode = BindingMode.TwoWay;
            this.SetBinding(MirrorTypeProperty, bingding);

            PasteMenuItem.Click += PasteMenuItem_Click;

            this.MouseWheel += DocumentEditor_MouseWheel;
            EditViewBox.ScaleChanged += EditViewBox_ScaleChanged;
        }

        private void EditViewBox_ScaleChanged(object sender, EventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                EditViewBox.MoveToParentCenter();
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            UIAction.DelayRun(ScaleToBestSize, 10);
        }

        void DocumentEditor_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                VerticalScrollThumb.Move(e.Delta < 0);
            }
        }

        void PasteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Point position = Mouse.GetPosition(ItemsPanel);
            var vm = DataContext as DocumentViewModel;
            if (vm != null)
            {
                vm.Paste(position);
            }
        }

        static void OnMirrorTypeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            DocumentEditor editor = sender as DocumentEditor;
            editor.UpdateMirrorView();
        }

        void UpdateMirrorView()
        {
            if (!(DataContext is DocumentViewModel))
            {
                return;
            }

            if (MirrorType == MirrorType.None)
            {
                ContentGrid.Width = double.NaN;
                ContentGrid.Height = double.NaN;
                ContentGrid.VerticalAlignment = VerticalAlignment.Stretch;
                ContentGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                Grid.SetRowSpan(ItemsGrid, 2);
                Grid.SetColumnSpan(ItemsGrid, 2);
                ItemsGrid.ClipToBounds = false;
                MirrorGrid.Visibility = Visibility.Collapsed;
                ItemsGrid.Width = Double.NaN;
                ItemsGrid.Height = Double.NaN;
            }
            else
            {
                if (MirrorType == MirrorType.MirrorUpDown)
                {
                    Grid.SetRowSpan(ItemsGrid, 2);
                    Grid.SetColumnSpan(ItemsGrid, 1);
                    ItemsGrid.ClipToBounds = true;
                    Grid.SetRowSpan(MirrorGrid, 2);
                    Grid.SetColumnSpan(MirrorGrid, 1);
                    Grid.SetRow(MirrorGrid, 0);
                    Grid.SetColumn(MirrorGrid, 1);
                    MirrorGrid.Visibility = Visibility.Visible;
                    XMirrorLine.Visibility = Visibility.Collapsed;
                    YMirrorLine.Visibility = Visibility.Visible;
                }
                else if (MirrorType == MirrorType.MirrorLeftRight)
                {
                    Grid.SetRowSpan(ItemsGrid, 1);
                    Grid.SetColumnSpan(ItemsGrid, 2);
                    ItemsGrid.ClipToBounds = true;
                    Grid.SetRowSpan(MirrorGrid, 1);
                    Grid.SetColumnSpan(MirrorGrid, 2);
                    Grid.SetRow(MirrorGrid, 1);
                    Grid.SetColumn(MirrorGrid, 0);
                    MirrorGrid.Visibility = Visibility.Visible;
                    XMirrorLine.Visibility = Visibility.Visible;
                    YMirrorLine.Visibility = Visibility.Collapsed;
                }
            }
        }

        protected virtual void OnEraseCommand(CommandBase command)
        {
            CurrentAction = new EraserAction(this, 20);
        }

        protected virtual void OnPenCommand(CommandBase command)
        {
            CurrentAction = new PenAction(this);
        }

        protected virtual void OnFreePenCommand(CommandBase command)
        {
            CurrentAction = new FreePenAction(this);
        }

        protected virtual void OnGetImageOutlineCommand(CommandBase command)
        {
            CurrentAction = new GetImageOutlineAction(this);
        }

        protected virtual void OnSelectCommand(CommandBase command)
        {
            CurrentAction = new SelectAction(this);
        }

        protected virtual void OnAddElementCommand(CommandBase command)
        {
            AddElementCommand add = command as AddElementCommand;
            var element = command.Args as DocumentElement;
            var action = new InsertElementAction(this, element);
            action.Inserted += (s, e) =>
            {
                add.OnLoad();
            };
            CurrentAction = action;
        }

        protected virtual void OnDrawLineCommand(CommandBase command)
        {
            var action = new DrawLineAction(this, command.Args as ILineViewModel);
            CurrentAction = action;
        }

        public void RegisteCommandHandler(string commandKey, CommandHandler handler)
        {
            if (!_commandHandlers.ContainsKey(commandKey))
            {
                _commandHandlers[commandKey] = new List<CommandHandler>();
            }

            _commandHandlers[commandKey].Remove(handler);
            _commandHandlers[commandKey].Add(handler);
        }

        public void UnregisteCommandHandler(string commandKey, CommandHandler handler)
        {
            if (_commandHandlers.ContainsKey(commandKey))
            {
                _commandHandlers[commandKey].Remove(handler);
            }
        }

        void DocumentEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null && e.OldValue is DocumentViewModel)
            {
                var docVm = e.OldValue as DocumentViewModel;
                docVm.PropertyChanged -= DocumentViewModel_PropertyChanged;
                docVm.SizeChanged -= DocumentViewModel_SizeChanged;

                if (docVm.ScaleToBestSizeAction != null)
                {
                    docVm.ScaleToBestSizeAction -= ScaleToBestSize;
                }
            }
            if (e.NewValue != null && e.NewValue is DocumentViewModel)
            {
                var docVm = DataContext as DocumentViewModel;
                docVm.PropertyChanged -= DocumentViewModel_PropertyChanged;
                docVm.PropertyChanged += DocumentViewModel_PropertyChanged;
                docVm.SizeChanged -= DocumentViewModel_SizeChanged;
                docVm.SizeChanged += DocumentViewModel_SizeChanged;

                if (docVm.ScaleToBestSizeAction != null)
                {
                    docVm.ScaleToBestSizeAction -= ScaleToBestSize;
                }
                docVm.ScaleToBestSizeAction += ScaleToBestSize;
            }
            UIAction.DelayRun(OnDataContextChanged, 100);
        }

        void DocumentViewModel_SizeChanged(object sender, EventArgs e)
        {
        }

        private void OnDataContextChanged()
        {
            ScaleToBestSize();

            CurrentAction = new SelectAction(this);
        }

        private void DocumentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DocumentViewModel doc = sender as DocumentViewModel;
            if (e.PropertyName == "CurrentCommand")
            {
                CommandBase command = doc.CurrentCommand;
                if (command != null && _commandHandlers.ContainsKey(command.Key))
                {
                    foreach (CommandHandler handler in _commandHandlers[command.Key].ToList())
                    {
                        handler(command);
                    }
                }
            }
        }

        void ItemsPanel_Loaded(object sender, RoutedEventArgs e)
        {
            ScaleToBestSize();
        }

        public void ScaleToBestSize()
        {
            double panelWidth = this.LayoutCanvas.ActualWidth;
            double panelHeight = this.LayoutCanvas.ActualHeight;
            double gridWidth = this.EditGrid.ActualWidth;
            double gridHeight = this.EditGrid.ActualHeight;
            if (panelWidth <= 0 || panelHeight <= 0 || gridWidth <= 0 || gridHeight <= 0)
            {
                return;
            }

            double baseScale = EditViewBox.BaseScale;
            double relativeScale = BestViewLayoutPercent;

            if ((panelWidth / panelHeight) > (gridWidth / gridHeight))
            {               
                relativeScale = BestViewLayoutPercent * panelHeight / gridHeight;
            }
            else
            {               
                relativeScale = BestViewLayoutPercent * panelWidth / gridWidth;
            }

            double scale = relativeScale / baseScale;
            EditViewBox.SetCurrentValue(CustomViewBox.ScaleProperty, scale);
            
            EditViewBox.UpdateLayout();
            EditViewBox.MoveToParentCenter();
        }

        void DocumentEditor_Loaded(object sender, RoutedEventArgs e)
        {
            Window win = Window.GetWindow(this);
            if (win != null)
            {
                win.PreviewMouseWheel -= Parent_MouseWheel;
                win.PreviewMouseWheel += Parent_MouseWheel;
                win.StateChanged -= Window_StateChanged;
                win.StateChanged += Window_StateChanged;
            }
        }

        void Parent_MouseWheel(object sender, MouseWheelEventArgs e)
        {            
            Rect rt = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
            Point p = e.GetPosition(this);
            
            if (rt.Contains(p))
            {               
                EditViewBox.UpdateScaleOnMouseWheel(e);
            }
        }

        public double Scale
        {
            get { return this.EditViewBox.Scale; }
            set { this.EditViewBox.Scale = value; }
        }

        public double ActualScale
        {
            get { return this.EditViewBox.ActualScale; }
        }

        public DocumentElementsEditPanel ItemsPanel
        {
            get { return this._itemsPanel; }
        }

        public ICommand CancelDrawCommand
        {
            get { return (ICommand)GetValue(CancelDrawCommandProperty); }
            set { SetCurrentValue(CancelDrawCommandProperty, value); }
        }

        public RelayCommand<Rect> DrawCompletedCommand
        {
            get { return (RelayCommand<Rect>)GetValue(DrawCompletedCommandProperty); }
            set { SetCurrentValue(DrawCompletedCommandProperty, value); }
        }

        protected void BindingInsertCommand()
        {
            Binding binding = new Binding("DrawCompletedCommand");
            this.SetBinding(DrawCompletedCommandProperty, binding);
        }

        public RelayCommand<DocumentElement> AddCommand
        {
            get { return (RelayCommand<DocumentElement>)GetValue(AddCommandProperty); }
            set { SetCurrentValue(AddCommandProperty, value); }
        }

        protected void BindingAddCommand()
        {
            Binding binding = new Binding("AddCommand");
            this.SetBinding(AddCommandProperty, binding);
        }

        protected void BindingCancelDrawCommand()
        {
            Binding binding = new Binding("CancelDrawCommand");
            this.SetBinding(CancelDrawCommandProperty, binding);
        }

        public EditAction CurrentAction
        {
            get { return this._currentAction; }
            set
            {
                if (this._currentAction != value)
                {
                    EditAction oldAction = this._currentAction;
                    this._currentAction = value;

                    if (oldAction != null && !oldAction.IsExited)
                    {
                        oldAction.Exited -= _currentAction_Exited;
                        oldAction.Exit();
                    }

                    if (this._currentAction == null)
                    {
                        this._currentAction = new SelectAction(this);
                    }

                    this._currentAction.Start();
                    this._currentAction.Exited -= _currentAction_Exited;
                    this._currentAction.Exited += _currentAction_Exited;
                }
            }
        }

        private void _currentAction_Exited(object sender, EventArgs e)
        {
            EditAction action = sender as EditAction;
            if (action == _currentAction)
            {
                if (action.NextEditAction != null)
                {
                    CurrentAction = action.NextEditAction;
                }
                else
                {
                    CurrentAction = new SelectAction(this);
                }
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri("/Norlenex.Documents.Views;component/edit/documenteditor.xaml",UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate _CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.LayoutGrid = (Grid)target;
                    return;
                case 2:
                    this.EditorBackgroundBorder = (Border)target;
                    return;
                case 3:
                    this.LayoutCanvas = (Canvas)target;
                    return;
                case 4:
                    this.EditViewBox = (CustomViewBox)target;
                    return;
                case 5:
                    this.EditGrid = (Grid)target;
                    return;
                case 6:
                    this.ContentGrid = (Grid)target;
                    return;
                case 7:
                    this.ItemsGrid = (Grid)target;
                    return;
                case 8:
                    this._itemsPanel = (DocumentElementsEditPanel)target;
                    return;
                case 9:
                    this.PasteMenuItem = (MenuItem)target;
                    return;
                case 10:
                    this.MirrorGrid = (Grid)target;
                    return;
                case 11:
                    this.MirrorVisualBrush = (VisualBrush)target;
                    return;
                case 12:
                    this.XMirrorLine = (Path)target;
                    return;
                case 13:
                    this.YMirrorLine = (Path)target;
                    return;
                case 14:
                    this.HorizontalScrollBar = (Border)target;
                    return;
                case 15:
                    this.HorizontalScrollThumb = (DesignScrollBar)target;
                    return;
                case 16:
                    this.VerticalScrollBar = (Border)target;
                    return;
                case 17:
                    this.VerticalScrollThumb = (DesignScrollBar)target;
                    return;
            }
            this._contentLoaded = true;
        }

        internal Grid LayoutGrid;
        internal Border EditorBackgroundBorder;
        internal Canvas LayoutCanvas;
        internal CustomViewBox EditViewBox;
        internal Grid EditGrid;
        internal Grid ContentGrid;
        internal Grid ItemsGrid;
        internal DocumentElementsEditPanel _itemsPanel;
        internal MenuItem PasteMenuItem;
        internal Grid MirrorGrid;
        internal VisualBrush MirrorVisualBrush;
        internal Path XMirrorLine;
        internal Path YMirrorLine;
        internal Border HorizontalScrollBar;
        internal DesignScrollBar HorizontalScrollThumb;
        internal Border VerticalScrollBar;
        internal DesignScrollBar VerticalScrollThumb;
        private bool _contentLoaded;
    }
}
