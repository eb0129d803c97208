/*
 * P900 variant named M780 with its own icon, whose IsNorlenexPrinter override reports false
 * whatever P900 itself would report.
 */
namespace norlenex.Print.Printers
{
    public class M780 : P900
    {
        public M780(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "M780";
            IconPath = "pack://application:,,,/Print;component/Images/M780.png";
        }
		public override bool IsNorlenexPrinter => false;
	}
}
