namespace norlenex.Print.Printers
{
    public class MaxTubeV : HalfCutAutoP800
    {
        public MaxTubeV(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            this.DefaultName = "MaxTube V";
            IconPath = "pack://application:,,,/Print;component/Images/MaxTubeV.png";
        }
		/// <summary>
		/// IsNorlenexPrinter is forced false; otherwise identical to HalfCutAutoP800 except name
		/// and icon.
		/// </summary>
		public override bool IsNorlenexPrinter { get { return false; } }
    }
}
