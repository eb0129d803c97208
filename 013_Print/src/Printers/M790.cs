/*
 * P900 variant named M790 with its own icon; its IsNorlenexPrinter getter returns false whatever
 * the P900 base would report.
 */
namespace norlenex.Print.Printers
{
    public class M790 : P900
    {
        public M790(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "M790";
            IconPath = "pack://application:,,,/Print;component/Images/M790.png";
        }
		public override bool IsNorlenexPrinter { get { return false; } }
    }
}
