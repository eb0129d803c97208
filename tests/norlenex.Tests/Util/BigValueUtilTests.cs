using norlenex.Util;
using Xunit;

namespace norlenex.Tests.Util
{
    // An auto-increase data binding adds its step times the page number through BigValueUtil.
    public class BigValueUtilTests
    {
        [Fact]
        public void Add_TakesAStepWrittenInExponentNotation()
        {
            // 0.00001 formats as "1E-05".
            Assert.Equal("No. 0.00002", new BigValueUtil().Add("No. 0.00001", 0.00001));
        }
    }
}
