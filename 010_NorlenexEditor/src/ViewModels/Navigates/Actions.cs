namespace norlenex.Editor.ViewModels.Navigates
{
    /// <summary>
    /// The requests that ActionManager.Do passes to the main window.
    /// </summary>
    public enum Actions
    {
        SwitchHomePageView,
        ShowCreateLabelView,
        ShowModifyLabelView,
        ShowModifyOrCreateLabelView,
        ShowPrintView,
        ShowMutilColorPrintView,
        ShowOpenFileView,
        ShowPrintProgressView,
        ShowAsSaveFileView,
        ShowAsSaveCloudFileView,
        Exit,
        ShowImportDataView,
        ShowLoginView,
        ShowUserInfoView,
        ShowUpdatePasswordView,
        ShowFeedBackView,
        ShowTubePreview,
        OpenShareTemplateView,
        OpenCloudTemplateView
    }
}
