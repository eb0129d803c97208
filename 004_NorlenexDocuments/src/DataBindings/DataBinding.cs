/*
 * The abstract base for element bindings; a subclass that does not override GetBindingType reports
 * Input.
 */
namespace Norlenex.Documents.DataBindings
{
    public abstract class DataBinding
    {
        public virtual DataBindingType GetBindingType()
        {
            return DataBindingType.Input;
        }

        protected DataBinding()
        { }
    }
}
