namespace Quarelix.Core.IO
{
    using System;
    using System.IO;
    using System.Text;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents settings that can be serialized to/deserialized from XML.
    /// </summary>
    public abstract class SettingsBase
    {
        /// <summary>
        /// Example: for app.exe this is &lt;DefaultFolder&gt;\app.ini; the content is XML despite
        /// the extension.
        /// </summary>
        public static string DefaultFilePath
        {
            get
            {
                string appName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
                string filePath = Path.Combine(DefaultFolder, appName) + ".ini";
                return filePath;
            }
        }

        /// <summary>
        /// Returns the path the the UserAppDataPath, which means that if
        /// the EXE is a.b.c.exe, then Application.UserAppDataPath would end 
        /// in \AppName\CompanyName\a.b.c, so we need to go one level up, to
        /// get the ProductName and CompanyName, and the goal is to save the
        /// settings at the exe level SO THAT WHEN AN UPGRADE OCCURS,
        /// THE SETTINGS ARE NOT CLOBBERED!
        /// </summary>
        public static string DefaultFolder
        {
            get
            {
                // Reading UserAppDataPath creates that folder if it is missing; the parent is used
                // so the path does not change with the version.
                DirectoryInfo dir = Directory.GetParent(Application.UserAppDataPath);
                string path = dir.FullName;
                return path;
            }
        }

        /// <summary>
        /// StringWriter2 makes the XML declaration report enc instead of UTF-16, which a plain
        /// StringWriter would report.
        /// </summary>
        public static string ToXML(SettingsBase s, Encoding enc, XmlSerializer xs = null)
        {
            string xml = "";
            if (xs == null) xs = new XmlSerializer(s.GetType());
            using (StringWriter2 output = new StringWriter2(enc))
            {
                XmlTextWriter xmlWriter = new XmlTextWriter(output);
                xmlWriter.Formatting = System.Xml.Formatting.Indented;
                xmlWriter.IndentChar = '\t';
                xmlWriter.QuoteChar = '"';
                xmlWriter.Indentation = 1;
                xs.Serialize((XmlWriter)xmlWriter, s);
                xml = output.ToString();
            }
            return xml;
        }

        public SettingsBase() 
        {
            this.FilePath = "";
            this.Encoding = new UTF8Encoding(false); //UTF8Encoding(false) - "Windows Defender Credential Guard" is unhappy when BOM marks are present in our XML settings files.
        }

        
        /// <returns>null if fails to create object from file contents, otherwise an instance of type T.</returns>
        public static T FromXML<T>(string file, Encoding enc = null, XmlSerializer xs = null) where T: SettingsBase
        {
            try
            {
                // A FileStream is needed to read the XML document.
                if (enc == null)
                {
                    enc = new UTF8Encoding(false);
                } 
                // FileShare.None rejects concurrent opens of the file while it is read. Any
                // failure, including a missing file, is rethrown wrapped with the file name.
                using (FileStream fs = new FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                {
                    var s = (SettingsBase)(object)SettingsBase.FromXML<T>(fs, enc, xs);
                    if (s != null)
                    {
                        s.FilePath = file;
                        s.Encoding = enc;
                    }
                    return (T)(object)s;
                }
            }
            catch (System.Exception e)
            {
                throw new Exception("An error occurred reading the Ini file: " + file , e);
            }
        }

        /// <summary>
        /// Deserialize an XML document to an instance of type T.
        /// </summary>
        /// <param name="stream">The stream to read from.</param>
        /// <returns>An instance of type T.</returns>
        public static T FromXML<T>(Stream stream, Encoding enc, XmlSerializer xs = null) where T : SettingsBase
        {
            if (enc == null) enc = new UTF8Encoding(false);
            if (xs == null) xs = new XmlSerializer(typeof(T));
            using (StreamReader reader = new StreamReader(stream, enc))
            {
                var s = SettingsBase.FromTextReader(reader, xs);
                if (s != null) s.Encoding = enc;
                return (T)(object)s;
            }
        }

        /// <summary>
        /// Deserialize an XML document to an instance of type T.
        /// </summary>
        /// <param name="textReader">The reader holding the XML.</param>
        /// <returns>An instance of type T, or null if fails to create object from file contents.</returns>
        public static T FromXML<T>(TextReader textReader, XmlSerializer xs=null) where T: SettingsBase
        {
            Type type = typeof(T);
            if (xs == null) xs = new XmlSerializer(type);
            return (T)(object)SettingsBase.FromTextReader(textReader, xs);
        }

        private static SettingsBase FromTextReader(TextReader textReader, XmlSerializer xs)
        {
            int c;
            // Skips any leading characters, such as a stray BOM or whitespace, up to the first
            // '<'; returns null for input with no '<'. The check looks ahead with Peek, so the '<'
            // itself stays unread.
            while (textReader.Peek() != '<')
            {
                c = textReader.Read();
                if (c == -1) return null;
            }
            var s = xs.Deserialize(textReader) as SettingsBase;
            return s;
        }

        public void Save(XmlSerializer xs = null)
        {
            SaveAs(this.FilePath, this.Encoding, xs);
        }

        public void SaveAs(string filePath, Encoding enc = null, XmlSerializer xs = null)
        {
            if (enc == null)
            {
                enc = new UTF8Encoding(false);
            } 
            // An empty path falls back to DefaultFilePath, and the object then remembers that path
            // and encoding for later Save calls.
            if (string.IsNullOrEmpty(filePath)) filePath = DefaultFilePath;
            this.FilePath = filePath;
            this.Encoding = enc;
            string xml = ToXML(this, enc, xs);

            System.IO.File.WriteAllText(filePath, xml, enc);
        }

        /// <summary>
        /// Serializes current SettingsBase object into an XML document
        /// </summary>
        /// <returns>string XML value</returns>
        public string ToXML(XmlSerializer xs = null)
        {
            return ToXML(this, new UTF8Encoding(false), xs);
        }

        /// <summary>
        /// Deep copy through an XML round-trip: only serialized members are copied, and FilePath
        /// and Encoding, which are XmlIgnore, are copied by hand.
        /// </summary>
        public T Clone<T>(XmlSerializer xs = null) where T : SettingsBase
        {
            xs = xs == null ? new XmlSerializer(typeof(T)) : xs;
            string s = this.ToXML(xs);
            using (StringReader reader = new StringReader(s))
            {
                var x = FromTextReader(reader, xs);
                x.FilePath = FilePath;
                x.Encoding = Encoding;
                return (T)(object)x;
            }
        }

        private class StringWriter2 : StringWriter
        {
            private Encoding enc;
            public StringWriter2(Encoding enc)
            {
                this.enc = enc;
            }
            public override Encoding Encoding
            {
                get
                {
                    return enc;
                }
            }
        }

        /// <summary>
        /// Runtime-only state that is never written to the XML.
        /// </summary>
        [XmlIgnore]
        public string FilePath { get; set; }

        [XmlIgnore]
        public Encoding Encoding { get; set; }
    }
}
