namespace Print.TubeMarking
{
    class MaterialParameters
    {
        /** The Magic Base **/
        public const int Base = 100000;

        /** MaterialParameters for the Print Mask **/
        public const int Label = Base;   // TM-95N-L
        public const int Tube = Base * 2;   // TM-95N-P
        public const int HeatShrinkTube = Base * 3;   // TM-95N-P
        public const int DesignationStrip = Base * 4;   // TM-900


        public MaterialParameters()
        {
        }
    }
}
