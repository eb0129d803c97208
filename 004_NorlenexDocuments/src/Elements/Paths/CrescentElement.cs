/*
 * A crescent whose inner part starts at half scale, with the aspect ratio locked.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 月牙形
    /// </summary>
    public class CrescentElement : PathWithInnerPart
    {
        public CrescentElement()
        {
            this.InnerScale = 0.5;
            this.LockAspectRatio = true;
        }
        
    }
}
