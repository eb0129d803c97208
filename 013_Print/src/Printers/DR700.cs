/*
 * Reuses P800 behavior unchanged, except that its defaults name it DR700 and keep the P800 icon
 * image.
 */
namespace norlenex.Print.Printers
{
    public class DR700 : P800
    {
        public DR700(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            this.DefaultName = "DR700";
            IconPath = "pack://application:,,,/Print;component/Images/P800.png";
        }
    }
}
