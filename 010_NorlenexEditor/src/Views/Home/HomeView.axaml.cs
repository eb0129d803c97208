/*
 * Shows the view for the bound HomeViewModel's SelectedOption inside optionContentHost and keeps
 * it in step as the selection changes. When the DataContext changes, the PropertyChanged handler
 * moves from the old view model to the new one and the content is resynced; attaching to the
 * visual tree also resyncs. Each sync tells the outgoing option it was detached and the incoming
 * one it was attached. Views are reused per option type through a cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using norlenex.Editor.Converters;
using norlenex.Editor.ViewModels.Options;
using norlenex.Editor.Views.Options;

namespace norlenex.Editor.Views.Home;

public partial class HomeView : UserControl
{
    private ViewModels.Home.HomeViewModel? _boundViewModel;

    /// <summary>
    /// Holds one view per option runtime type, so a second option instance of the same type reuses
    /// that control with its DataContext swapped.
    /// </summary>
    private readonly Dictionary<Type, Control> _optionViewCache = new();
    /// <summary>
    /// The option whose view is shown now, kept so each attach notification is later paired with a
    /// detach.
    /// </summary>
    private object? _currentOption;

    public HomeView()
    {
        InitializeComponent();
        DataContextChanged += HomeView_DataContextChanged;
        AttachedToVisualTree += (_, __) => SyncSelectedOptionContent();
    }

    private void HomeView_DataContextChanged(object? sender, EventArgs e)
    {
        if (_boundViewModel is not null)
        {
            // Unsubscribing before rebinding stops a previous view model from driving this view
            // after the DataContext moves away.
            _boundViewModel.PropertyChanged -= HomeViewModel_PropertyChanged;
            _boundViewModel = null;
        }

        _boundViewModel = DataContext as ViewModels.Home.HomeViewModel;
        if (_boundViewModel is not null)
        {
            _boundViewModel.PropertyChanged += HomeViewModel_PropertyChanged;
        }

        SyncSelectedOptionContent();
    }

    private void HomeViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ViewModels.Home.HomeViewModel.SelectedOption))
        {
            SyncSelectedOptionContent();
        }
    }

    private void SyncSelectedOptionContent()
    {
        try
        {
            var selected = _boundViewModel?.SelectedOption;
            if (selected is null)
            {
                NotifyViewDetached(_currentOption);
                _currentOption = null;
                optionContentHost.Content = null;
                return;
            }

            // Returning here sends no notifications, so repeated syncs for the same option, such
            // as a DataContext change followed by a visual tree attach, do not raise a second
            // attach.
            if (ReferenceEquals(_currentOption, selected) && optionContentHost.Content is not null)
            {
                return;
            }

            // This runs before _currentOption is replaced so the outgoing option gets the detach;
            // on the first sync _currentOption is null and no case matches.
            NotifyViewDetached(_currentOption);

            _currentOption = selected;

            var view = GetOrCreateOptionView(selected);
            optionContentHost.Content = view;

            NotifyViewAttached(selected);
        }
        catch (Exception ex)
        {
            // Any exception is logged and swallowed, and the host keeps whatever content was last
            // set.
            Util.Log.Error("Error:" + ex);
        }
    }

    private Control GetOrCreateOptionView(ViewModels.Options.IOptionViewModel option)
    {
        var t = option.GetType();
        if (_optionViewCache.TryGetValue(t, out var cached))
        {
            cached.DataContext = option;
            return cached;
        }

        // An unmatched option type gets an empty ContentControl, which is still cached under that
        // type.
        Control view = option switch
        {
            ViewModels.Files.FileManagerViewModel => new RecentFilesView(),
            LocalFilesManagerViewModel => new LocalFilesView(),
            SharedFilesViewModel => new SharedFilesView(),
            ViewModels.Options.CloudFilesViewModel => new CloudFilesView(),
            _ => new ContentControl()
        };

        view.DataContext = option;
        _optionViewCache[t] = view;
        return view;
    }

    private static void NotifyViewAttached(object? option)
    {
        // Options of other types are shown without an attach call; NotifyViewDetached handles the
        // same four types.
        switch (option)
        {
            case SharedFilesViewModel shared:
                shared.OnViewAttached();
                break;
            case ViewModels.Options.CloudFilesViewModel cloud:
                cloud.OnViewAttached();
                break;
            case LocalFilesManagerViewModel local:
                local.OnViewAttached();
                break;
            case ViewModels.Files.FileManagerViewModel local:
                local.OnViewAttached();
                break;
        }
    }

    private static void NotifyViewDetached(object? option)
    {
        switch (option)
        {
            case SharedFilesViewModel shared:
                shared.OnViewDetached();
                break;
            case ViewModels.Options.CloudFilesViewModel cloud:
                cloud.OnViewDetached();
                break;
            case LocalFilesManagerViewModel local:
                local.OnViewDetached();
                break;
            case ViewModels.Files.FileManagerViewModel local:
                local.OnViewDetached();
                break;
        }
    }
}
