/*
 * Panel contract that holds element view models and looks up the first element of a requested
 * type.
 */
using System.Collections.ObjectModel;
using Norlenex.Document.Views.ViewModels;


namespace Norlenex.Documents.ViewModels
{
    public interface IElementsPanelViewModel
    {
        /// <summary>
        /// ObservableCollection raises change notifications on add and remove, so bound views can
        /// follow them.
        /// </summary>
        ObservableCollection<DocumentElementViewModel> Elements { get; }

        /// <summary>
        /// 获取第一个指定类型的元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T First<T>() where T : DocumentElementViewModel;
    }
}
