/*
 * Reuses ImageElement unchanged; its constructor only calls the base one.
 */
using Norlenex.Document.Views.Image;
using System.Xml.Serialization;

namespace Norlenex.Document.Views.Documents
{
    /// <summary>
    /// 内容区边框
    /// </summary>
    public class ContentBorder : ImageElement
    {
        public ContentBorder() : base()
        {
        }
    }
}
