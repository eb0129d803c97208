namespace Norlenex.Documents.ViewModels.Operations
{
    /// <summary>
    /// Lets add and remove operations apply or revert changes to an untyped collection.
    /// </summary>
    public interface IUpdateCollectionObject
    {
        /// <summary>
        /// 添加元素
        /// </summary>
        /// <param name="item"></param>
        void AddItem(object item);

        /// <summary>
        /// 移除元素
        /// </summary>
        /// <param name="item"></param>
        void RemoveItem(object item);
    }
}
