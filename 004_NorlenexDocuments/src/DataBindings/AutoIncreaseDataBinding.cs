/*
 * A data binding that reports itself as AutoIncrease and carries a step size, which starts at 1.
 */
namespace Norlenex.Documents.DataBindings
{
    public class AutoIncreaseDataBinding :DataBinding
    {
        public AutoIncreaseDataBinding()
        {
            Increment = 1;
        }

        /// <summary>
        /// 自增量
        /// </summary>
        public double Increment { get; set; }

        public override DataBindingType GetBindingType()
        {
            return DataBindingType.AutoIncrease;
        }
    }
}
