/*
 * A no-entry symbol whose inner part starts at 0.75 scale, with the aspect ratio locked.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 禁止符号
    /// </summary>
    public class NoSymbolElement :PathWithInnerPart
    {
        public NoSymbolElement()
        {
            this.InnerScale = 0.75;
            this.LockAspectRatio = true;
        }
    }
}
