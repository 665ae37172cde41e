using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quarelix.Core.IO;
using Xunit;

namespace Quarelix.Core.Tests
{
    public class DirUtilTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "quarelix-dirs-" + Guid.NewGuid());

        public DirUtilTests()
        {
            foreach (string dir in new[] { "images1/png/a/b", "images2/png", "images2/jpg", "images10/png", "other/png" })
                Directory.CreateDirectory(Path.Combine(root, dir));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        List<string> Find(string pattern)
        {
            return DirUtil.GetFoldersByPattern(pattern).Select(p => p.Substring(root.Length + 1)).OrderBy(p => p, StringComparer.Ordinal).ToList();
        }

        [Fact]
        public void FoldersMatchingAPattern()
        {
            Assert.Equal(new[] { "images1/png", "images2/png" }, Find(root + "/images?/png"));
            Assert.Equal(new[] { "images1/png", "images10/png", "images2/png" }, Find(root + "/images*/png/"));
            Assert.Equal(new[] { "images1", "images1/png", "images1/png/a", "images1/png/a/b" }, Find(root + "/images1/**"));
            Assert.Equal(new[] { "images1/png", "images1/png/a", "images1/png/a/b", "images2/png" }, Find(root + "/i?ages?/png**"));
            Assert.Equal(Find(root + "/i?ages?/png**"), Find(root + "/i?ages?/png/**"));
            Assert.Equal(new[] { "images2/jpg", "other/png" }, Find(root + "/o*/png|" + root + "/*2/jpg"));
            Assert.Equal(new[] { root }, DirUtil.GetFoldersByPattern(root));
            Assert.Empty(DirUtil.GetFoldersByPattern(root + "/missing"));
            Assert.Empty(DirUtil.GetFoldersByPattern(root + "/missing/*"));

            DirUtilUnitTest.TestGetFoldersByPattern();
        }

        [Fact]
        public void GetFilesMatchesAnyOfSeveralPatterns()
        {
            var names = new[] { "a.txt", "b.htm", "c.html", "d.png", "e.htm.bak", "f.ht", "ab.html" };
            Assert.Equal(new[] { "a.txt", "b.htm", "c.html", "ab.html" }, DirUtil.GetFiles("*.txt| *.htm ", names));
            // Other extension lengths and '?' match exactly.
            Assert.Equal(new[] { "f.ht" }, DirUtil.GetFiles("*.ht", names));
            Assert.Equal(new[] { "b.htm" }, DirUtil.GetFiles("?.htm", names));

            IEnumerable<string> bad = DirUtil.GetFiles("dir/*.txt", names);
            Assert.Throws<ArgumentException>(() => bad.ToList());
            Assert.Throws<ArgumentException>(() => DirUtil.GetFiles(new[] { " " }, names).ToList());
        }

        [Fact]
        public void PathsComparedAsText()
        {
            Assert.Equal(Path.Combine("a", "b"), DirUtil.GetCommonSubpath("a/b/c.txt", "A/B/d/e", false));
            Assert.Null(DirUtil.GetCommonSubpath("x/b", "y/b", false));
            string sep = Path.DirectorySeparatorChar.ToString();
            Assert.Equal(sep + sep + Path.Combine("host", "share", "a"), DirUtil.GetCommonSubpath(@"\\host\share\a\x.txt", @"\\host\share\a\y", false));
            Assert.True(DirUtil.AreEqual(root + "/Images1/", root + "/images1"));
        }
    }
}
