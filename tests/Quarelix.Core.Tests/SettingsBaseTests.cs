/*
 * Saves a two-field settings subclass to XML, loads it back, re-saves it through its remembered
 * path, clones it, and parses it from text with leading junk. Each test instance has its own
 * temporary file, which Dispose deletes afterwards.
 */
using System;
using System.IO;
using System.Text;
using Quarelix.Core.IO;
using Xunit;

namespace Quarelix.Core.Tests
{
    public class TestSettings : SettingsBase
    {
        public string Name;
        public int Count;
    }

    public class SettingsBaseTests : IDisposable
    {
        /// <summary>
        /// The Guid keeps each test's file apart from the others.
        /// </summary>
        readonly string file = Path.Combine(Path.GetTempPath(), "quarelix-settings-" + Guid.NewGuid() + ".ini");

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void SettingsAreSavedAndLoadedBack()
        {
            new TestSettings { Name = "ä one", Count = 3 }.SaveAs(file);
            byte[] bytes = File.ReadAllBytes(file);
            // The first byte is '<', so no byte order mark is written, yet the loaded encoding is
            // UTF8.
            Assert.Equal((byte)'<', bytes[0]);

            TestSettings loaded = SettingsBase.FromXML<TestSettings>(file);
            Assert.Equal("ä one", loaded.Name);
            Assert.Equal(3, loaded.Count);
            Assert.Equal(file, loaded.FilePath);
            Assert.IsType<UTF8Encoding>(loaded.Encoding);

            loaded.Count = 4;
            loaded.Save();
            using (var stream = File.OpenRead(file))
                Assert.Equal(4, SettingsBase.FromXML<TestSettings>(stream, null).Count);

            TestSettings copy = loaded.Clone<TestSettings>();
            Assert.NotSame(loaded, copy);
            Assert.Equal("ä one", copy.Name);
            Assert.Equal(file, copy.FilePath);
        }

        [Fact]
        public void TextIsReadFromItsFirstTagAndBadInputIsReported()
        {
            // A BOM character, a space and a newline come before the XML, and reading starts at
            // the first tag.
            string xml = "\uFEFF \r\n" + new TestSettings { Name = "x" }.ToXML();
            Assert.Equal("x", SettingsBase.FromXML<TestSettings>(new StringReader(xml)).Name);
            // Text with no tag yields null.
            Assert.Null(SettingsBase.FromXML<TestSettings>(new StringReader("no xml here")));

            // A missing file is reported as an Exception that names the path and wraps
            // FileNotFoundException.
            var error = Assert.Throws<Exception>(() => SettingsBase.FromXML<TestSettings>(file));
            Assert.Contains(file, error.Message);
            Assert.IsType<FileNotFoundException>(error.InnerException);
        }
    }
}
