/*
 * Lets the user edit a label name and closes with a true or false result. OK trims the text and
 * closes with true only when something is left. Cancel closes with false. Callers read LabelName
 * afterwards for the edited value.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;

namespace norlenex.Editor
{
    /// <summary>
    /// 保存为模板对话框
    /// </summary>
    public partial class CloudTemplateDialog : SimpleWindow
    {
        /// <summary>
        /// 标签名称
        /// </summary>
        private string _labelName;
        /// <summary>
        /// 构造函数
        /// </summary>
        public CloudTemplateDialog(string labelName)
        {
            this.InitializeComponent();
            // Bindings in the markup resolve against the shared application view model, not this
            // dialog.
            this.DataContext = AppViewModel.Instance;
            this._labelName = labelName;
            // Pre-fills the text box so the user edits the current name.
            this.txtLabelName.Text = labelName;
        }
        /// <summary>
        /// 标签名称
        /// </summary>
        public string LabelName
        {
            get => _labelName; set => _labelName = value;
        }
        /// <summary>
        /// 取消事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object? sender, RoutedEventArgs e)
        {
            this.Close(false);
        }

        private void OKButton_Click(object? sender, RoutedEventArgs e)
        {
            _labelName = this.txtLabelName.Text.Trim();
            // A blank or whitespace-only entry leaves the dialog open with no message.
            if (string.IsNullOrEmpty(_labelName))
            {
                return;
            }
            // The true result tells the caller that LabelName now holds the trimmed text.
            this.Close(true);
        }
    }
}
