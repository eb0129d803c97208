/*
 * P900 variant whose defaults, applied after the base ones, name it P995CH and reuse the P990 icon
 * image.
 */
namespace norlenex.Print.Printers
{
    public class P995CH : P900
    {
        public P995CH(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "P995CH";
            IconPath = "pack://application:,,,/Print;component/Images/P990.png";
        }

    }
}
