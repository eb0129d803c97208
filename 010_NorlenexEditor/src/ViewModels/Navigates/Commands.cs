/*
 * Static entry points for menu and toolbar actions. Most methods only raise an ActionManager
 * request with an Actions value, always passing null as the sender and sometimes a label as args,
 * so the actual view switching happens in whoever handles DoActionRequest. The save methods
 * instead call the label directly. Most command properties build a new RelayCommand on every read;
 * Import and FeedBack are created once and cached.
 */
using Norlenex.Documents.ViewModels;
using Norlenex.Document.Views.ViewModels;
using System.Threading.Tasks;
using System.Windows.Input;

namespace norlenex.Editor.ViewModels.Navigates;

public static class Commands
{
    /// <summary>
    /// Backing fields for the ??= caching in ImportCommand and FeedBackCommand. Each stays null
    /// until its property is first read.
    /// </summary>
    private static ICommand? _importCommand;
    private static ICommand? _feedBackCommand;

    /// <summary>
    /// Each read returns a new RelayCommand with no CanExecute predicate, so the command can always
    /// execute, and two reads give two distinct objects.
    /// </summary>
    public static ICommand PrintCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(Print);
    public static void Print()
    {
        ActionManager.Do(null, Actions.ShowPrintView);
    }

    /// <summary>
    /// A null label raises nothing. Otherwise the label goes out as args with ShowPrintView, which
    /// Print sends without args.
    /// </summary>
    public static void PrintNow(LabelViewModel? label)
    {
        if (label == null)
        {
            return;
        }

        ActionManager.Do(null, Actions.ShowPrintView, label);
    }

    public static ICommand MutilColorPrintCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(MutilColorPrint);
    public static void MutilColorPrint()
    {
        ActionManager.Do(null, Actions.ShowMutilColorPrintView);
    }

    public static ICommand SaveCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(Save);
    /// <summary>
    /// Calls SaveAsync without awaiting it, so this returns before the save finishes and the bool
    /// result is dropped.
    /// </summary>
    public static void Save()
    {
        SaveAsync(AppViewModel.Instance.EditingLabel);
    }
    /// <summary>
    /// Null counts as success, since there is nothing to save. An empty FilePath returns false
    /// without saving. Otherwise the save is synchronous and local, and the method returns true.
    /// </summary>
    public static bool Save(LabelViewModel? label)
    {
        if (label == null)
        {
            return true;
        }

        if (string.IsNullOrEmpty(label.FilePath))
        {
            return false;
        }

        label.Save(LabelSaveType.Local);
        return true;
    }

    /// <summary>
    /// Unlike Save(label), FilePath is not checked; the label's own SaveAsync result is returned. A
    /// null label gives true.
    /// </summary>
    public static async Task<bool> SaveAsync(LabelViewModel? label)
    {
        if (label == null)
        {
            return true;
        }

        return await label.SaveAsync(LabelSaveType.Local);
    }

    public static ICommand OpenCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(Open);
    public static void Open()
    {
        ActionManager.Do(null, Actions.ShowOpenFileView);
    }

    public static ICommand SwitchHomeCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(SwitchHomePageExcuted);
    public static void SwitchHomePageExcuted()
    {
        ActionManager.Do(null, Actions.SwitchHomePageView);
    }

    public static ICommand OpenShareTemplateCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(OpenShareTemplateExcuted);
    public static void OpenShareTemplateExcuted()
    {
        ActionManager.Do(null, Actions.OpenShareTemplateView);
    }

    public static ICommand OpenCloudTemplateCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(OpenCloudTemplateExcuted);
    public static void OpenCloudTemplateExcuted()
    {
        ActionManager.Do(null, Actions.OpenCloudTemplateView);
    }

    public static ICommand CreateCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(Create);
    public static void Create()
    {
        ActionManager.Do(null, Actions.ShowCreateLabelView);
    }

    public static ICommand ModifyLabelCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(ModifyLabel);
    public static void ModifyLabel()
    {
        ActionManager.Do(null, Actions.ShowModifyLabelView);
    }
    /// <summary>
    /// The generic RelayCommand passes the binding's command parameter through as the label, which
    /// may be null.
    /// </summary>
    public static ICommand ModifyOrCreateCommand => new CommunityToolkit.Mvvm.Input.RelayCommand<LabelViewModel>(ModifyOrCreate);
    public static void ModifyOrCreate(LabelViewModel? labelViewModel)
    {
        ActionManager.Do(null, Actions.ShowModifyOrCreateLabelView, labelViewModel);
    }

    public static ICommand AsSaveCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(AsSave);
    /// <summary>
    /// Sends the label currently being edited as args, even when it is null.
    /// </summary>
    public static void AsSave()
    {
        ActionManager.Do(null, Actions.ShowAsSaveFileView, AppViewModel.Instance.EditingLabel);
    }

    public static ICommand AsSaveCloudCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(AsSaveCloud);
    public static void AsSaveCloud()
    {
        ActionManager.Do(null, Actions.ShowAsSaveCloudFileView, AppViewModel.Instance.EditingLabel);
    }

    /// <summary>
    /// Created on the first read, then the same instance is returned.
    /// </summary>
    public static ICommand ImportCommand => _importCommand ??= new CommunityToolkit.Mvvm.Input.RelayCommand(Import);
    public static void Import()
    {
        ActionManager.Do(null, Actions.ShowImportDataView);
    }

    public static ICommand FeedBackCommand => _feedBackCommand ??= new CommunityToolkit.Mvvm.Input.RelayCommand(FeedBack);
    public static void FeedBack()
    {
        ActionManager.Do(null, Actions.ShowFeedBackView);
    }

    public static ICommand LoginCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(Login);
    public static void Login()
    {
        // When login is disabled on the current user, nothing is raised.
        if (AppViewModel.Instance.User.IsLoginEnabled)
        {
            ActionManager.Do(null, Actions.ShowLoginView);
        }
    }

    public static ICommand ShowUserInfoCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(ShowUserInfoView);
    public static void ShowUserInfoView()
    {
        ActionManager.Do(null, Actions.ShowUserInfoView);
    }

    public static ICommand UpdatePasswordCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(ShowUpdatePasswordView);
    public static void ShowUpdatePasswordView()
    {
        ActionManager.Do(null, Actions.ShowUpdatePasswordView);
    }
    public static ICommand ShowTubePreviewCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(ShowTubePreview);
    public static void ShowTubePreview()
    {
        ActionManager.Do(null, Actions.ShowTubePreview);
    }

}
