/*
 * Binds an element to a named column of an external data source, and reports itself as
 * ExternalData. Both lookups delegate to the IDataSource: GetValue passes the page index together
 * with ColumnName, while GetClumValues passes the column name alone. ColumnName starts empty, not
 * null.
 */
namespace Norlenex.Documents.DataBindings
{
    public class ExternalDataBinding : DataBinding
    {
        public ExternalDataBinding()
        {
            ColumnName = string.Empty;
        }

        public string ColumnName { get; set; }

        public int ColumnIndex { get; set; }

        public virtual object GetValue(IDataSource ds, int pageIndex)
        {
            return ds.GetExternalDataBindingValue(pageIndex, ColumnName);
        }
        public virtual object GetClumValues(IDataSource ds, int pageIndex)
        {
            return ds.GetExternalDataBindingClumValues(ColumnName);
        }

        public override DataBindingType GetBindingType()
        {
            return DataBindingType.ExternalData;
        }
    }
}
