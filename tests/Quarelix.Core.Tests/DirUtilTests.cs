using System.IO;
using System.Linq;
using Quarelix.Core.IO;
using Xunit;

namespace Quarelix.Core.Tests
{
    public class DirUtilTests
    {
        [Fact]
        public void GetFilesMatchesAnyOfSeveralPatterns()
        {
            var names = new[] { "a.txt", "b.htm", "c.html", "d.png", "e.htm.bak" };
            var found = DirUtil.GetFiles("*.txt|*.htm", names).ToList();
            Assert.Equal(new[] { "a.txt", "b.htm", "c.html" }, found);
        }
    }
}
