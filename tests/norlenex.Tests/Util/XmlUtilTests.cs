using System.Collections.Generic;
using System.Xml.Serialization;
using norlenex.Util;
using Xunit;

namespace norlenex.Tests.Util
{
    // Copy and paste of label elements (011 DocumentClipboard, DocumentViewModel) stores
    // XmlUtil.Copy results, so later edits of the original must not reach the pasted copy.
    public class XmlUtilTests
    {
        [XmlInclude(typeof(Text))]
        public abstract class Element
        {
            public double Left { get; set; }
            public List<string> Tags { get; set; } = new List<string>();
        }

        public class Text : Element
        {
            public string Content { get; set; }
        }

        [Fact]
        public void Copy_KeepsSubtypeAndValues_SharesNothing()
        {
            Element original = new Text { Left = 2.5, Content = "A-1", Tags = { "serial" } };

            var copy = XmlUtil.Copy(original) as Text;

            Assert.NotNull(copy);
            Assert.NotSame(original, copy);
            Assert.Equal(2.5, copy.Left);
            Assert.Equal("A-1", copy.Content);
            original.Tags.Add("changed");
            Assert.Equal(new[] { "serial" }, copy.Tags);
            Assert.Null(XmlUtil.Copy(null));
        }
    }
}
