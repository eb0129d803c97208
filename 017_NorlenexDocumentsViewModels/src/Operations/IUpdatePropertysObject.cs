using System.Collections.Generic;

namespace Norlenex.Documents.ViewModels.Operations
{
    /// <summary>
    /// 更新属性操作接口。<br/>
    /// 具有此接口的类都可以统一对属性修改记录操作。
    /// </summary>
    public interface IUpdatePropertysObject
    {
        /// <summary>
        /// 根据属性名设置属性当前值
        /// </summary>
        /// <param name="values"></param>
        void SetCurrentValues(Dictionary<string, object> values);

        /// <summary>
        /// 获取属性名与属性当前值的字典
        /// </summary>
        /// <returns></returns>
        Dictionary<string, object> GetCurrentValues();



        /// <summary>
        /// 当任意一个属性变更时
        /// </summary>
        IOperation OnPropertyChanged();
    }
}
