/*
 * Declares two printer classes, both marked with the CanShow attribute, that add no behaviour of
 * their own and only pass their path argument on to the HalfCutAutoPT1010 constructor.
 */
using System.Windows;
using Print.Entity;
using Print.Services;
using Print.Utilities;
using Print.Entity.Macro;


namespace Print.Printers
{
    [Print.Attributes.CanShow]
    public class PT1010Ex : HalfCutAutoPT1010
    {
        public PT1010Ex(string vpath)
            : base(vpath)
        {            
        }
    }

    [Print.Attributes.CanShow]
    public class RN2000 : HalfCutAutoPT1010
    {
        public RN2000(string vpath)
            : base(vpath)
        {
        }
    }
}
