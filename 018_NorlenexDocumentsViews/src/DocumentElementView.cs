using Norlenex.Documents.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Norlenex.Documents.Views
{
    /// <summary>
    /// 适配器,适配DocumentElementViewModel。
    /// </summary>
    public class DocumentElementView : ContentPresenter
    {
        /// <summary>
        /// 创建一个 <see cref="DocumentElementView" /> 类型的实例。
        /// </summary>
        public DocumentElementView()
        {
        }
    }
}
