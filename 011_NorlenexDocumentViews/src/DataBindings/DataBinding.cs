/*
 * Abstract base for data bindings; a subclass that does not override GetBindingType reports Input.
 */
using Norlenex.Documents.DataBindings;
namespace Norlenex.Document.Views.DataBindings
{
    public abstract class DataBinding
    {
        protected DataBinding()
        {
        }

        public virtual DataBindingType GetBindingType()
        {
            return DataBindingType.Input;
        }
    }
}
