using System;
using System.ComponentModel;
using Norlenex.Document.Views.Documents;
using Norlenex.Document.Views.Templates;
using Norlenex.Document.Views.ViewModels;
using norlenex.Util;

namespace norlenex.Editor.ViewModels
{
    /// <summary>
    /// An open label: the document of a LabelInfo as a tab of the main window (title, selection,
    /// unsaved changes), with the printer series it is made for, its file and its cloud record.
    /// Open, save and the label tabs run through it.
    /// </summary>
    public class LabelViewModel : DocumentViewModel, ITabItemViewModel
    {
        public LabelViewModel(LabelInfo label, DataInfo dataInfo = null, bool isReadOnly = false, LabelViewModel parent = null)
            : base(label, isReadOnly, parent)
        {
            DataInfo = dataInfo;
            Parent = parent;
        }

        public LabelViewModel(LabelInfo label, DataInfo dataInfo, LabelViewModel parent)
            : this(label, dataInfo, false, parent)
        {
        }

        public DataInfo DataInfo { get; set; }

        public new LabelInfo Model => (LabelInfo)base.Model;
    }
}
