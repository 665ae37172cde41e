using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Management;
using System.Text.RegularExpressions;

namespace Quarelix.Core.IO
{
    public class DirUtilUnitTest
    {
        /// <summary>
        /// Expects the last part "png**" and the parts "png\**" to give identical lists in
        /// identical order. Any difference throws.
        /// </summary>
        public static void TestGetFoldersByPattern()
        {
            List<String> folders = DirUtil.GetFoldersByPattern("C:\\\\temp\\\\i?ages*\\png**\\", false);

            List<String> folders2 = DirUtil.GetFoldersByPattern("C:\\\\temp\\\\i?ages*\\png\\**\\", false);

            if (folders.Count != folders2.Count)
                throw new Exception();

            for(int x = 0; x < folders.Count; x++)
            {
                if (folders[x] != folders2[x])
                    throw new Exception();
            }
        }
    }

    /// <summary>
    /// Utility methods for manipulating directories and UNC paths.
    /// </summary>
    /// 
    public static class DirUtil
    {
        private static readonly char[] wildcards = { '*', '?' };
        private static readonly char[] seps = { '\\', '/' };

        /// <summary>
        /// 	<para>Retrieve a list of folders that match the given folder pattern.
        /// The folder pattern is identical to the various MSFT OS list folder pattern.
        /// Return the folder possibly with wildcards.  If "**" is used, recursively 
        /// match further subdirectories.</para>
        /// 	<para>For example, C:\x\a*l.jpg** will return a list of zero or more folders</para>  
        /// </summary>
        /// 
        /// <param name="folder"></param>
        /// <returns></returns>
        /// 
        public static List<String> GetFoldersByPattern(String folder, bool throwException = false)
        {
            List<String> folders = new List<string>();

            // Several patterns may be separated by '|' or line breaks. Each one is expanded
            // independently and appended, so overlapping patterns can list a folder twice.
            String[] patterns = folder.Split(new char[] { '|', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String s in patterns)
            {
                // A folder that cannot be read, e.g. an access-protected one met by "**", ends that
                // pattern; the folders gathered so far are kept unless throwException is set.
                try
                {
                    GetFoldersByPatternInternal(s, throwException, folders);
                }
                catch
                {
                    if (throwException)
                        throw;
                }
            }

            return folders;
        }

        static bool IsNullOrWhiteSpace(String s)
        {
            if (s == null)
                return true;

            s = s.Trim();
            return s.Length == 0;
        }

        private static void GetFoldersByPatternInternal(String folder, bool throwException, List<String> folders)
        {
            if (IsNullOrWhiteSpace(folder))
                return;

            String root = "";
            String pattern = "";

            // get index of first wildcard character
            int wcindex = folder.IndexOfAny(wildcards);
            if (wcindex >= 0)
            {
                // get last index of separator prior to this location
                int index = folder.LastIndexOfAny(seps, wcindex);
                // Root is the text before that separator and pattern is everything after it:
                // "C:\temp\i?ages*\png" gives root "C:\temp" and pattern "i?ages*\png". With no
                // separator before the wildcard, the pattern is relative to the current folder.
                root = index < 0 ? "." : folder.Substring(0, index);
                pattern = folder.Substring(index + 1);
            }
            else
            {
                // A pattern without wildcards is returned unchanged, and only when it exists.
                try
                {
                    if (Directory.Exists(folder))
                        folders.Add(folder);
                }
                catch
                {
                    if (throwException)
                        throw;
                }
                return;
            }

            List<String> patternParts = new List<String>();
            // Empty parts are dropped, so "png\**\" yields ["png", "**"] and a trailing separator
            // changes nothing.
            foreach (String pp in pattern.Split(seps, StringSplitOptions.RemoveEmptyEntries))
            {
                if (IsNullOrWhiteSpace(pp))
                    continue;
                patternParts.Add(pp);
            }

            List<String> rootDirs = new List<string>();

            try 
            { 
                if (Directory.Exists(root))
                    rootDirs.Add(root); 
            }
            catch
            {
                if (throwException)
                    throw;
            }
            
            if (rootDirs.Count == 0)
                return;

            String x;
            List<String> next;
            for (int i = 0; i < patternParts.Count; i++)
            {
                x = patternParts[i];
                if (i == patternParts.Count - 1) // last part
                { 
                    if (x == "**")
                    {
                        // If the last entry is **, we need to return not only the child dirs
                        // but also all descendant dirs of those according to the SearchOption.AllDirs
                        // search pattern.  This certainly seems to be the meaning of **.
                        foreach (String n in rootDirs)
                        {
                            String path = n;
                            // "**" as a search pattern matches every name, so this lists all
                            // descendants. The root itself is added first, and every folder
                            // precedes its descendants.
                            String[] dirs = Directory.GetDirectories(path, x, SearchOption.AllDirectories);
                            folders.Add(path);
                            folders.AddRange(dirs);
                        }
                    }
                    else
                    {
                        // Can the last part still be a pattern but not **?  Yes.  But if used in
                        // conjunction with **, the last part of the pattern will not be ** but the
                        // final component of the pattern containing **.  In this case, we want to 
                        // search not just the child directories but also the descendants of the children.
                        bool search_descendants_of_children = x.IndexOf("**") >= 0;

                        foreach (String n in rootDirs)
                        {
                            String path = n;
                            String[] dirs = Directory.GetDirectories(path, x, SearchOption.TopDirectoryOnly);

                            // Each child that matches the last part is added, followed by all of
                            // its descendants.
                            if (search_descendants_of_children)
                            {
                                // Same code as the match ** code above, except only for the children.
                                foreach (String d in dirs)
                                {
                                    folders.Add(d);
                                    folders.AddRange(Directory.GetDirectories(d, "*", SearchOption.AllDirectories));
                                }
                            }
                            else
                            {
                                folders.AddRange(dirs);
                            }
                        }
                    }
                }
                else // still more pattern components comprise the matching folder pattern
                {
                    // get all next level directories.  We are building a list of sub-directories under a
                    // given root.  After the loop, we will go through each directory and get the child dirs,
                    // building up the list of child dirs.
                    next = new List<String>();
                    foreach (String n in rootDirs)
                    {
                        String path = n;
                        // An intermediate "**" is passed as a plain search pattern with
                        // TopDirectoryOnly, so it matches every child but only one level deep. If
                        // nothing matches, rootDirs becomes empty and the later parts add nothing.
                        String[] dirs = Directory.GetDirectories(path, x, SearchOption.TopDirectoryOnly);
                        next.AddRange(dirs);
                    }
                    rootDirs = next;
                }
            }
        }

        /// <summary>
        /// 	<para>Tests two paths for the same directory.</para>
        /// </summary>
        /// 
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// 
        /// <returns>true if equal, false otherwise</returns>
        /// 
        public static bool AreEqual(String path1, String path2)
        {
            String root1 = path1.TrimEnd(new char[] { '\\', '/' });
            String root2 = path2.TrimEnd(new char[] { '\\', '/' });

            // The cheap textual check runs first, ignoring case and trailing separators, so
            // "C:\temp\" equals "c:\TEMP". The UNC lookup below queries WMI and runs only on a
            // mismatch.
            bool areEqual = String.Compare(root1, root2, true) == 0;
            if (areEqual)
                return areEqual;

            String unc1 = GetUNCPath(path1).TrimEnd(new char[] { '\\', '/' });
            String unc2 = GetUNCPath(path2).TrimEnd(new char[] { '\\', '/' });

            areEqual = String.Compare(unc1, unc2, true) == 0;
            if (areEqual)
                return areEqual;

            // Both are lowercased so letter case cannot make the Uri comparison fail. Uri throws
            // on text it cannot parse.
            Uri uri1 = new System.Uri(unc1.ToLower());
            Uri uri2 = new System.Uri(unc2.ToLower());

            areEqual = uri1 == uri2;
            return areEqual;
        }

        /// <summary>
        /// Maps a file under root1 to the same relative location under root2: root1 "C:\data",
        /// root2 "D:\snap" and file "C:\data\a\b.txt" give "D:\snap\a\b.txt".
        /// </summary>
        public static String GetSnapshotFile(String root1, String root2, String root1File)
        {
            DirectoryInfo parent = new DirectoryInfo(Path.GetDirectoryName(root1File));

            List<String> parts = new List<string>();
            parts.Add(Path.GetFileName(root1File));

            // Walks up from the file's folder to root1, collecting each folder name, so root1File
            // is expected to lie under root1. Every step calls AreEqual, which may query WMI.
            while (parent != null && !DirUtil.AreEqual(parent.FullName, root1))
            {
                String name = parent.Name;
                parts.Add(name);
                parent = parent.Parent;
            }

            String snapshotFile = root2;
            for (int i = parts.Count - 1; i >= 0; i--)
                snapshotFile = Path.Combine(snapshotFile, parts[i]);

            return snapshotFile;
        }

        /// <summary>
        /// 	<para>Returns an UNC equivalent path for a supposedly mounted network drive,
        /// if a given file or path resides on a mounted network drive.</para>
        /// 	<para>For example, suppose a network drive is mounted to d:\, and d:\Team
        /// does not exist.  Calling this function and passing "d:\\Team" would return
        /// something like "\\\\remote_machine_name\\Team\\".</para> 
        /// 	<para>If the mounted network drive somehow came in as an UNC path, the UNC path
        /// will be returned.</para>
        /// </summary>
        /// 
        /// <param name="path"></param>
        /// 
        /// <returns></returns>
        /// 
        public static String GetUNCPath(String path)
        {
            char sep = Path.DirectorySeparatorChar;

            // remember trailing slash if exists.
            char delim = path.Length > 0 ? path[path.Length - 1] : (char)' ';
            bool hasTrailingSlash = delim == '\\' || delim == '/';

            // The appended separator makes DirectoryInfo treat the last component as a folder.
            // Root then has the form "C:", the key form used for Win32_LogicalDisk.
            path = path.TrimEnd(new char[] { '\\', '/' }) + sep;
            DirectoryInfo dir = new DirectoryInfo(path);
            String root = dir.Root.FullName.TrimEnd(new char[] { '\\' });

            // if the given path is localized, see if it is a mounted network drive.
            if (!root.StartsWith("\\\\"))
            {
                ManagementObject mo = new ManagementObject();
                try
                {
                    mo.Path = new ManagementPath(string.Format("Win32_LogicalDisk='{0}'", root));

                    UInt32 driveType = Convert.ToUInt32(mo["DriveType"]);
                    // DriveType 4 is a network drive, whose ProviderName holds the share's UNC
                    // root. Any other local drive is mapped to its administrative share on this
                    // host, so "C:\temp" becomes "\\<host>\C$\temp".
                    if (driveType == 4)
                        root = Convert.ToString(mo["ProviderName"]);        // mounted network drive.
                    else
                        root = @"\\" + Dns.GetHostName() + "\\" + root.TrimEnd(new char[] { ':' }) + "$\\";
                }
                finally
                {
                    if (mo != null)
                        mo.Dispose();
                }
            }

            // Only the part below the drive root is kept. A path already in UNC form keeps its own
            // root.
            String unc = Recombine(root, dir);

            // if the original path had a trailing slash, put it back.
            if (hasTrailingSlash)
            {
                if (unc[unc.Length - 1] != sep)
                    unc += sep;
            }
            else
                unc = unc.TrimEnd(new char[] { '\\', '/' });

            return unc;
        }

        /// <summary>
        /// 	<para>Finds the common subpath of two paths, for example, c:\temp\now\l1.jpg and
        /// c:\temp\now\is\the\time.  Note the common subpath is a full path without any file or subdirectory component.
        /// In the example above, common subpath would be returned as "c:\temp\now".</para>
        /// </summary>
        /// 
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// 
        /// <returns></returns>
        /// 
        public static String GetCommonSubpath(String path1, String path2, bool unc = true)
        {
            if (unc)
            {
                path1 = GetUNCPath(path1);
                path2 = GetUNCPath(path2);
            }

            String[] parts1 = path1.Split(new char[] { '\\', '/' });
            String[] parts2 = path2.Split(new char[] { '\\', '/' });

            int min = Math.Min(parts1.Length, parts2.Length);

            String subpath = null;

            // Components are compared ignoring case up to the first mismatch, and a trailing file
            // name counts like any folder name. The result stays null when the first components
            // already differ.
            for (int i = 0; i < min; i++)
            {
                bool equal = String.Compare(parts1[i], parts2[i], true) == 0;
                if (equal)
                {
                    if (subpath == null)
                    {
                        subpath = parts1[i];
                        // A bare drive such as "c:" gets a separator so that Path.Combine yields
                        // "c:\temp" rather than the drive-relative "c:temp".
                        if (subpath.EndsWith(":"))
                            subpath += "\\";
                    }
                    // Leading separators, as in a UNC path's "\\host", are kept: Path.Combine
                    // would drop the empty parts that stand for them.
                    else if (subpath.Trim('\\', '/').Length == 0)
                        subpath += Path.DirectorySeparatorChar + parts1[i];
                    else
                        subpath = Path.Combine(subpath, parts1[i]);
                }
                else
                {
                    break;
                }
            }

            return subpath;
        }

        private static String Recombine(String root, DirectoryInfo d)
        {
            System.Collections.Stack stack = new System.Collections.Stack();
            // Names are pushed from the leaf upward and popped root-first, so the path is rebuilt
            // under the new root without the original drive root.
            while (d.Parent != null)
            {
                stack.Push((String)d.Name);
                d = d.Parent;
            }
            while (stack.Count > 0)
            {
                root = System.IO.Path.Combine(root, (String)stack.Pop());
            }
            return root;
        }

        /// <summary>
        /// 	<para>Returns a list of UNC paths of all the network drives that are mounted to the computer.</para>
        /// </summary>
        /// 
        /// <returns></returns>
        /// 
        public static String[] FindUNCPaths()
        {
            DriveInfo[] driveInfo = DriveInfo.GetDrives();
            List<String> unc = new List<string>();

            foreach (DriveInfo d in driveInfo)
            {
                if (d.DriveType == DriveType.Network)
                {
                    System.IO.DirectoryInfo dir = d.RootDirectory;
                    // Only the drive letter and colon are passed, e.g. "Z:". With no trailing
                    // separator, the returned UNC path has none either.
                    unc.Add(GetUNCPath(dir.FullName.Substring(0, 2)));
                }
            }

            return unc.ToArray();
        }

        /// <summary>
        /// Provides a method for searching for files using multiple search patterns at once. Search patterns are separated by a pipe character.
        /// </summary>
        public static IEnumerable<string> GetFiles(string searchPatterns, IList<string> names)
        {
            // Only '|' separates patterns here and empty entries are dropped. Surrounding spaces
            // are trimmed later, in Convert.
            string[] patternList = searchPatterns.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);

            return GetFiles(patternList, names);
        }

        /// <summary>
        /// This is an iterator, so patterns are converted, and invalid ones throw, only when the
        /// result is first enumerated, not when GetFiles is called.
        /// </summary>
        public static IEnumerable<string> GetFiles(IList<string> searchPatterns, IList<String> names)
        {
            List<Regex> regExList = new List<Regex>();

            foreach (var searchPattern in searchPatterns)
                regExList.Add(FindFilesPatternToRegex.Convert(searchPattern));

            foreach (var filepath in names)
            {
                for (int i = 0; i < regExList.Count; i++)
                {
                    if (regExList[i].IsMatch(filepath))
                    {
                        yield return filepath;
                        // Stops at the first matching pattern, so each name is yielded at most
                        // once, in the order of names.
                        break;
                    }
                }
            }
        }

        internal static class FindFilesPatternToRegex
        {
            public static Regex Convert(string pattern)
            {
                if (pattern == null)
                    throw new ArgumentNullException();
                pattern = pattern.Trim();

                if (pattern.Length == 0)
                    throw new ArgumentException("Pattern is empty.");

                // Separators, colons and the other listed characters are rejected, so a pattern
                // can describe only a name, not a directory.
                if (IllegalCharactersRegex.IsMatch(pattern))
                    throw new ArgumentException("Patterns contains ilegal characters.");

                bool hasExtension = CatchExtensionRegex.IsMatch(pattern);
                bool matchExact = false;
                // A three-character extension without '?' also matches longer extensions: "*.htm"
                // becomes "^.*\.htm[^.]*$", which matches "a.html" but not "a.htm.bak". Any '?' or
                // any other extension length gives an exact match.
                if (HasQuestionMarkRegEx.IsMatch(pattern))
                    matchExact = true;
                else if (hasExtension)
                    matchExact = CatchExtensionRegex.Match(pattern).Groups[1].Length != 3;
                // Escape turns '*' and '?' into "\*" and "\?", which the two replacements below
                // then rewrite as ".*" and ".".
                string regexString = Regex.Escape(pattern);
                regexString = "^" + Regex.Replace(regexString, @"\\\*", ".*");
                regexString = Regex.Replace(regexString, @"\\\?", ".");
                if (!matchExact && hasExtension)
                    regexString += NonDotCharacters;
                regexString += "$";

                Regex regex = new Regex(regexString, RegexOptions.Compiled | RegexOptions.IgnoreCase);

                return regex;
            }

            private static Regex HasQuestionMarkRegEx = new Regex(@"\?", RegexOptions.Compiled);
            private static Regex IllegalCharactersRegex = new Regex("[" + @"\/:<>|" + "\"]", RegexOptions.Compiled);
            /// <summary>
            /// Group 1 is the text after the last dot. At least one character must come before that
            /// dot, so ".txt" counts as having no extension.
            /// </summary>
            private static Regex CatchExtensionRegex = new Regex(@"^\s*.+\.([^\.]+)\s*$", RegexOptions.Compiled);
            private static string NonDotCharacters = @"[^.]*";
        }
    }
}
