/*
 * Builds the view model that matches a data binding, either from an existing binding object or
 * from a binding type with a new default binding.
 */
using Norlenex.Documents.DataBindings;
using Norlenex.Documents.ViewModels.DataBindings;
namespace Norlenex.Document.Views.DataBindings
{
    public class DataBindingFactory
    {
        public static DataBindingViewModel? GetViewModel(DataBinding dataBinding, IDataBindingTarget target)
        {
            // Only these two subclasses are recognised; any other DataBinding, including the base
            // Input kind, gets null.
            if (dataBinding is AutoIncreaseDataBinding)
            {
                return new AutoIncreaseDataBindingViewModel(
                    dataBinding as AutoIncreaseDataBinding, target);
            }
            else if (dataBinding is ExternalDataBinding)
            {
                return new ExternalDataBindingViewModel(
                    dataBinding as ExternalDataBinding, target);
            }

            return null;
        }

        public static DataBindingViewModel? GetViewModel(DataBindingType type, IDataBindingTarget target)
        {
            switch (type)
            {
                case DataBindingType.AutoIncrease:
                    {
                        return new AutoIncreaseDataBindingViewModel(
                            new AutoIncreaseDataBinding(), target);
                    }
                case DataBindingType.ExternalData:
                    {
                        return new ExternalDataBindingViewModel(
                            new ExternalDataBinding(), target);
                    }
                // Input has no view model, so callers receive null for it, the same as for an
                // unknown type value.
                case DataBindingType.Input:
                default:
                    {
                        break;
                    }
            }

            return null;
        }
    }
}
