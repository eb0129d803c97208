namespace Norlenex.Documents.ViewModels
{
    /// <summary>
    /// Values are explicit and backed by uint, so renumbering changes any stored or compared value.
    /// </summary>
    public enum LabelSaveType : uint
    {
        /// <summary>
        /// 本地文档编辑，保存成 doc 和 pdf 文件
        /// </summary>
        DocFileSaveToLocal = 0x0,

        /// <summary>
        /// 云端文档编辑, 保存成 doc 和 pdf 文件
        /// </summary>
        DocFileSaveToCloud = 0x1,

        /// <summary>
        /// 官方模板编辑，只保存成pdf文件
        /// </summary>
        DownloadPublicTemplate = 0x02,

        /// <summary>
        /// 官方模板编辑, 只保存成pdf文件
        /// </summary>
        UploadPublicTemplate = 0x03,

        /// <summary>
        /// 私有模板编辑，只保存成pdf文件
        /// </summary>
        DownloadPrivateTemplate = 0x04,

        /// <summary>
        /// 私有模板编辑, 只保存成pdf文件
        /// </summary>
        UploadPrivateTemplate = 0x05,

        /// <summary>
        /// 修改模板
        /// </summary>
        UpdatePrivateTemplate = 06,

        /// <summary>
        /// 010's saves of a label: Local (its file), SaveAs_OpenNew (a copy opened as a new tab),
        /// NewFile and FileStoreType (a downloaded template's file), RenameFile, PublicPrint (a
        /// public template's file, kept out of the recent files); SaveAs_Cloud (a new private
        /// template), Upload and AsUploadLabelFile (the label's private template); FromCloud,
        /// FromCloudFolder, SaveCopy and FromData (a paragraph of a tube-marking label)
        /// </summary>
        Local,
        SaveAs_OpenNew,
        NewFile,
        FileStoreType,
        RenameFile,
        PublicPrint,
        SaveAs_Cloud,
        Upload,
        AsUploadLabelFile,
        FromCloud,
        FromCloudFolder,
        SaveCopy,
        FromData
    }
}
