/*
 * Toolbar tray holding two on/off flags that its click handlers switch. A save-as pair and a
 * template pair of handlers set or clear their flag. The save-as opener also moves focus to
 * saveAsPanel. Each handler logs any exception through Log.Error rather than letting it leave the
 * event.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using norlenex.Util;
using ToolBarControls.Avalonia;

namespace norlenex.Editor
{
    public partial class TopMenu:ToolBarTray
    {
        
        #region Fields

        /// <summary>
        /// Registered with no explicit default, so the flag starts false until a click or binding
        /// sets it.
        /// </summary>
        public static readonly StyledProperty<bool> IsShowSaveAsEntryProperty =
            AvaloniaProperty.Register<TopMenu, bool>(nameof(IsShowSaveAsEntry));
        
        public static readonly StyledProperty<bool> IsShowTemplateEntryProperty =
            AvaloniaProperty.Register<TopMenu, bool>(nameof(IsShowTemplateEntry));
        
        #endregion

        #region Construction
        public TopMenu()
        {
            // Loads the markup that creates saveAsPanel and wires the handlers below, so it must
            // run before any click arrives.
            InitializeComponent();
        }
        #endregion
        
        #region Properties

        public bool IsShowSaveAsEntry
        {
            get => GetValue(IsShowSaveAsEntryProperty);
            // Writing through SetValue, not a backing field, raises the property change that
            // bindings and styles observe.
            set => SetValue(IsShowSaveAsEntryProperty, value);
        }
        
        public bool IsShowTemplateEntry
        {
            get => GetValue(IsShowTemplateEntryProperty);
            set => SetValue(IsShowTemplateEntryProperty, value);
        }
        
        #endregion

        #region Methods

            
        #endregion

        #region Callbacks
        private void saveAsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IsShowSaveAsEntry = true;
                // Runs after the flag is set, so focus goes to the panel in its opened state.
                saveAsPanel.Focus();
            }
            catch (Exception exception)
            {
                Log.Error($"Error:{exception}");
            }
        }
        
        private void SaveAsItemButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only clears the flag; focus is not moved back.
                IsShowSaveAsEntry = false;
            }
            catch (Exception exception)
            {
                Log.Error($"Error:{exception}");
            }
        }

        private void TemplateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike the save-as opener, this one changes no focus.
                IsShowTemplateEntry = true;
            }
            catch (Exception exception)
            {
                Log.Error($"Error:{exception}");
            }
        }
        
        private void TemplateItemButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IsShowTemplateEntry = false;
            }
            catch (Exception exception)
            {
                Log.Error($"Error:{exception}");
            }
        }
        #endregion
    }
}
