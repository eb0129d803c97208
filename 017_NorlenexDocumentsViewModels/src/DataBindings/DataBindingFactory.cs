/*
 * Maps a data binding to its view model in two ways: by the runtime type of an existing model,
 * wrapping that same object, or by a DataBindingType value, creating a fresh empty model. Any
 * other type, and None, yields null, so callers must handle a missing view model.
 */
using Norlenex.Documents;
using Norlenex.Documents.DataBindings;

namespace Norlenex.Documents.ViewModels.DataBindings
{
    public class DataBindingFactory
    {


        public static DataBindingViewModel GetViewModel(DataBinding dataBinding, IDataBindingTarget target)
        {

            if (dataBinding is AutoIncreaseDataBinding)
            {
                return new AutoIncreaseDataBindingViewModel(dataBinding as AutoIncreaseDataBinding, target);
            }
            if (dataBinding is ExternalDataBinding)
            {
                return new ExternalDataBindingViewModel(dataBinding as ExternalDataBinding, target);
            }
            return null;
        }

        public static DataBindingViewModel GetViewModel(DataBindingType type, IDataBindingTarget target)
        {
            switch (type)
            {
                case DataBindingType.AutoIncrease:
                    return new AutoIncreaseDataBindingViewModel(new AutoIncreaseDataBinding(), target);
                case DataBindingType.External:
                    return new ExternalDataBindingViewModel(new ExternalDataBinding(), target);
                case DataBindingType.None:
                default:
                    return null;
            }
        }
    }
}
