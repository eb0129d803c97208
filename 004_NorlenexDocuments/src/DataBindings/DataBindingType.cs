/*
 * Options for where a data binding takes its value from.
 */
namespace Norlenex.Documents.DataBindings
{
	public enum DataBindingType
	{
        Input,
        AutoIncrease,
        ExternalData,
    }
}
