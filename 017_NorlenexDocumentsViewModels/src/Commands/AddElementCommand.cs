/*
 * Command that carries a new DocumentElement as Args and notifies subscribers through Loaded once
 * OnLoad is called.
 */
namespace Norlenex.Documents.ViewModels.Commands
{
    /// <summary>
    /// 新元素开始添加至文档
    /// </summary>
    public class AddElementCommand : CommandBase
    {

        public AddElementCommand(DocumentElement element)
        {
            Key = DefaultCommandKeys.AddElement;
            Args = element;
        }

        public event NewElementLoadedEventHandler Loaded =null; 

        /// <summary>
        /// Does nothing when there are no subscribers. If Args is not a DocumentElement, handlers
        /// receive null.
        /// </summary>
        public void OnLoad()
        {
            if (Loaded!=null)
            {
                Loaded(this,Args as DocumentElement);
            }
        }
    }
}
