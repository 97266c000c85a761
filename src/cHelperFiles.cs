using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.Xml.Serialization;
using AlphaFS = Alphaleonis.Win32.Filesystem;

namespace Melratra
{
    /// <summary>
    /// File and path helpers shared by the whole program. The string rules (splitting, cleaning,
    /// character checks, sizes) follow Windows naming rules and touch no file system, so they work
    /// the same on any platform; the members that read or write files go through AlphaFS.
    /// </summary>
    public static class cHelperFiles
    {
        #region Path rules

        // Characters Windows refuses anywhere in a path (besides the control characters 0-31).
        // A colon is allowed only after a drive letter; "*" and "?" are wildcards, never names.
        private static readonly char[] InvalidPathChars = { '"', '<', '>', '|', '*', '?', ':' };

        // Characters Windows refuses in a single file or folder name.
        private static readonly char[] InvalidFilenameChars = { '"', '<', '>', '|', '*', '?', ':', '/', '\\' };

        /// <summary>
        /// Extensions, with the leading dot, of the archives the extract window opens.
        /// </summary>
        public static readonly string[] ArchivesSupported =
        {
            ".zip", ".7z", ".rar", ".arj", ".tar", ".gz", ".tgz", ".bz2", ".tbz2", ".xz", ".txz", ".lz"
        };

        // File types (lower case, no dot) the shell gives thumbnails for.
        private static readonly string[] ThumbFormats =
        {
            "jpg", "jpeg", "jpe", "jfif", "png", "bmp", "gif", "tif", "tiff", "ico", "webp", "heic", "heif",
            "tga", "cr2", "nef", "raw", "dng", "psd",
            "mp4", "m4v", "avi", "mov", "mkv", "wmv", "mpg", "mpeg", "3gp", "3g2", "webm", "ogv",
            "pdf", "max"
        };

        /// <summary>
        /// A path is usable when it is not empty and holds no character Windows refuses in a path;
        /// a refused path is reported.
        /// </summary>
        public static bool Check(string path)
        {
            return IsPathValidAndReport(path);
        }

        /// <summary>
        /// False for an empty path (not reported) and for a path with refused characters, which is
        /// reported as a failure message.
        /// </summary>
        public static bool IsPathValidAndReport(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;

            if (ContainsInvalidPathCharacters(path))
            {
                MyEventAggregator.TwoMessages(false, "", "Invalid characters in path: " + path);
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when a character Windows refuses in a path appears: control characters,
        /// " &lt; &gt; | * ? and any colon other than the one after a drive letter. The long path
        /// prefix \\?\ is allowed.
        /// </summary>
        public static bool ContainsInvalidPathCharacters(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;

            string p = path;
            if (p.StartsWith(@"\\?\")) p = p.Substring(4);
            if (p.Length >= 2 && p[1] == ':' && char.IsLetter(p[0])) p = p.Substring(2);

            foreach (char c in p)
            {
                if (c < 32 || Array.IndexOf(InvalidPathChars, c) > -1) return true;
            }
            return false;
        }

        /// <summary>
        /// True when the name holds a character Windows refuses in a file name. The text may carry
        /// a folder part in front of the name (a watcher reports "sub\name" for sub folders, some
        /// callers pass a full path): that part is held to the path rules, the name after the last
        /// backslash to the name rules.
        /// </summary>
        public static bool ContainsInvalidFilenameCharacters(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return false;

            int last = filename.LastIndexOf('\\');
            if (last > -1)
            {
                if (ContainsInvalidPathCharacters(filename.Substring(0, last + 1))) return true;
                filename = filename.Substring(last + 1);
            }

            foreach (char c in filename)
            {
                if (c < 32 || Array.IndexOf(InvalidFilenameChars, c) > -1) return true;
            }
            return false;
        }

        /// <summary>
        /// True when the path does not fit the classic Windows limit of 260 characters (259 plus
        /// the terminating null), which the shell, drag and drop and FileSystemWatcher still keep.
        /// </summary>
        public static bool IsPathTooLong(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            return path.Length >= 260;
        }

        /// <summary>
        /// A network path such as \\server\share; the long path prefix \\?\ alone does not make one.
        /// </summary>
        public static bool IsUncPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            if (path.StartsWith(@"\\?\UNC\", StringComparison.OrdinalIgnoreCase)) return true;
            if (path.StartsWith(@"\\?\")) return false;
            return path.StartsWith(@"\\") || path.StartsWith("//");
        }

        /// <summary>
        /// The folder part of a path, split by hand for paths the system refuses: the text before
        /// the last separator ("C:\a\b.txt" gives "C:\a"), or "" when there is none.
        /// </summary>
        public static string ExtractDir(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            int last = path.LastIndexOfAny(new[] { '\\', '/' });
            if (last < 0) return "";
            return path.Substring(0, last);
        }

        /// <summary>
        /// The name part of a path, split by hand for paths the system refuses: the text after the
        /// last separator ("C:\a\b.txt" gives "b.txt").
        /// </summary>
        public static string ExtractFilename(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            int last = path.LastIndexOfAny(new[] { '\\', '/' });
            return path.Substring(last + 1);
        }

        /// <summary>
        /// Tidies a typed path: trims spaces, turns "/" into "\", folds doubled separators (the
        /// leading "\\" of a network path stays), drops a trailing separator except on a root, and
        /// gives a bare drive "C:" its root "C:\".
        /// </summary>
        public static string CleanPath(string path)
        {
            if (path == null) return "";

            string p = path.Trim().Replace('/', '\\');
            string lead = p.StartsWith(@"\\") ? @"\\" : "";
            string rest = p.Substring(lead.Length);

            while (rest.Contains(@"\\")) rest = rest.Replace(@"\\", @"\");

            if (rest.Length > 1 && rest.EndsWith("\\") && !(rest.Length == 3 && rest[1] == ':')) rest = rest.TrimEnd('\\');
            if (rest.Length == 2 && rest[1] == ':') rest += "\\";
            return lead + rest;
        }

        /// <summary>
        /// Replaces %NAME% parts with the value of the environment variable, e.g. "%TEMP%\x";
        /// unknown names stay as typed.
        /// </summary>
        public static string TranslateEnvironmentPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;
            return Environment.ExpandEnvironmentVariables(path);
        }

        /// <summary>
        /// The folder above the given one ("C:\a\b" gives "C:\a", "C:\a" gives "C:\", "\\server\share"
        /// gives "\\server"). A root, and a path without a parent, stays as it is.
        /// </summary>
        public static string GetParent(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return path;

            string p = path;
            if (p.Length > 3 && p.EndsWith("\\") && p != @"\\") p = p.TrimEnd('\\');

            int last = p.LastIndexOf('\\');
            if (last < 0 || last == p.Length - 1) return path;

            if (IsUncPath(p))
            {
                // "\\server" has no parent to show; "\\server\share" goes up to "\\server".
                if (last < 2) return path;
                return p.Substring(0, last);
            }

            // "C:\a" goes up to the root "C:\", which keeps its separator.
            if (last == 2 && p[1] == ':') return p.Substring(0, 3);
            return p.Substring(0, last);
        }

        /// <summary>
        /// Makes a file name from any text (for example the last part of a web address): every
        /// character Windows refuses in a name becomes "_".
        /// </summary>
        public static string GetPathClean(string name)
        {
            if (string.IsNullOrEmpty(name)) return "";

            StringBuilder sb = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                if (c < 32 || Array.IndexOf(InvalidFilenameChars, c) > -1) sb.Append('_');
                else sb.Append(c);
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// A random prefix for a file written under a temporary name before it gets its own,
        /// e.g. "~tmp3kd9x2qa_".
        /// </summary>
        public static string GetRandomTempName()
        {
            return "~tmp" + Guid.NewGuid().ToString("N").Substring(0, 8) + "_";
        }

        /// <summary>
        /// Readable size: FileSizeView "KB" shows kilobytes, "MB" megabytes with one decimal, and
        /// anything else (the "var" default) picks the unit, e.g. "512 B", "14 KB", "3.2 MB".
        /// </summary>
        public static string FileSizeConverter(long size)
        {
            if (size < 0) size = 0;

            string view = Properties.Settings.Default.FileSizeView;
            if (view == "KB")
                return ((size + 1023) / 1024).ToString("#,0") + " KB";
            if (view == "MB")
                return (size / 1048576.0).ToString("#,0.0") + " MB";

            if (size < 1024) return size + " B";
            if (size < 1048576) return Math.Round(size / 1024.0).ToString("#,0") + " KB";
            if (size < 1073741824) return (size / 1048576.0).ToString("#,0.0") + " MB";
            if (size < 1099511627776) return (size / 1073741824.0).ToString("#,0.0") + " GB";
            return (size / 1099511627776.0).ToString("#,0.0") + " TB";
        }

        /// <summary>
        /// Whether the shell gives a thumbnail for the type (lower case, without the dot).
        /// </summary>
        public static bool IsSupportedThumbFormat(string fileType)
        {
            if (string.IsNullOrEmpty(fileType)) return false;
            return Array.IndexOf(ThumbFormats, fileType.ToLowerInvariant()) > -1;
        }

        #endregion

        #region File system

        /// <summary>
        /// True only for an existing file (a folder or a missing path gives false).
        /// </summary>
        public static bool isFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;
            try
            {
                return AlphaFS.File.Exists(path);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The pair a browser pane navigates to: (folder, "") for a folder, (its folder, the file)
        /// for a file, so the file gets selected. A path that does not exist keeps the folder form,
        /// and the pane reports it. Null for an empty or unreadable path.
        /// </summary>
        public static Tuple<string, string> ConvertPathToTupple(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;

            try
            {
                if (AlphaFS.File.Exists(path))
                    return new Tuple<string, string>(AlphaFS.Path.GetDirectoryName(path), path);
                return new Tuple<string, string>(path, "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Where the program keeps its own files (last screen, cache, templates): a "Settings"
        /// folder beside the program when SettingsSaveLocal is on, otherwise the user's local
        /// application data. It is created when missing.
        /// </summary>
        public static string GetSettingsDir()
        {
            string dir;
            if (Properties.Settings.Default.SettingsSaveLocal)
                dir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings");
            else
                dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melratra");

            try
            {
                if (!AlphaFS.Directory.Exists(dir)) AlphaFS.Directory.CreateDirectory(dir);
            }
            catch
            {
            }
            return dir;
        }

        /// <summary>
        /// Prepares the settings folder chosen by SettingsSaveLocal at first start; a failure is
        /// reported.
        /// </summary>
        public static void SetupSettingsLocation()
        {
            string dir = GetSettingsDir();
            if (!AlphaFS.Directory.Exists(dir))
                MyEventAggregator.TwoMessages(false, "", "Could not create the settings folder " + dir);
        }

        /// <summary>
        /// The folder whose files the New File popup offers as templates, inside the settings
        /// folder; created when missing.
        /// </summary>
        public static string GetTemplatesDir()
        {
            string dir = System.IO.Path.Combine(GetSettingsDir(), "Templates");
            try
            {
                if (!AlphaFS.Directory.Exists(dir)) AlphaFS.Directory.CreateDirectory(dir);
            }
            catch
            {
            }
            return dir;
        }

        /// <summary>
        /// Creates the templates folder at first start and puts an empty text document in it when
        /// it holds nothing, so New File has something to offer.
        /// </summary>
        public static void SetupTemplatesDir()
        {
            string dir = GetTemplatesDir();
            try
            {
                if (!AlphaFS.Directory.EnumerateFileSystemEntries(dir).Any())
                    AlphaFS.File.WriteAllText(System.IO.Path.Combine(dir, "New Text Document.txt"), "");
            }
            catch (Exception ex)
            {
                MyEventAggregator.TwoMessages(false, "", "Could not set up the templates folder " + dir + ". " + ex.Message.TrimEnd('\r', '\n'));
            }
        }

        /// <summary>
        /// Reads the settings of a user.config file (the XML the settings store writes) into
        /// Settings.Default and saves them. Settings the program does not know, and values that do
        /// not convert, are skipped.
        /// </summary>
        public static void LoadSettingsFromFile(string path)
        {
            try
            {
                XDocument doc = XDocument.Load(path);
                XElement userSettings = doc.Root?.Element("userSettings");
                XElement section = userSettings?.Elements().FirstOrDefault();
                if (section == null) return;

                var settings = Properties.Settings.Default;
                foreach (XElement setting in section.Elements("setting"))
                {
                    try
                    {
                        string name = (string)setting.Attribute("name");
                        SettingsProperty property = settings.Properties[name];
                        XElement value = setting.Element("value");
                        if (property == null || value == null) continue;
                        // The licence and edition flags belong to this installation, not to an imported file.
                        if (name == "LicenseAccepted" || name == "IsPro" || name == "IsUWP") continue;

                        Type type = property.PropertyType;
                        object result;
                        if ((string)setting.Attribute("serializeAs") == "Xml")
                        {
                            XElement content = value.Elements().FirstOrDefault();
                            if (content == null) continue;
                            using (var reader = content.CreateReader())
                                result = new XmlSerializer(type).Deserialize(reader);
                        }
                        else if (type == typeof(string))
                            result = value.Value;
                        else
                            result = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value.Value);

                        settings[name] = result;
                    }
                    catch
                    {
                    }
                }

                settings.Save();
                MyEventAggregator.TwoMessages(true, "Settings loaded from " + path, "");
            }
            catch (Exception ex)
            {
                MyEventAggregator.TwoMessages(false, "", "Could not load settings from " + path + ". " + ex.Message.TrimEnd('\r', '\n'));
            }
        }

        /// <summary>
        /// Renames (or moves) a file. The same name again counts as done; an existing target, or a
        /// failure, is reported and gives false.
        /// </summary>
        public static bool Rename(string oldPath, string newPath)
        {
            return RenameWith(oldPath, newPath, (o, n) => AlphaFS.File.Move(o, n, AlphaFS.MoveOptions.None));
        }

        /// <summary>
        /// Renames a folder, with the same rules as Rename.
        /// </summary>
        public static bool RenameFolder(string oldPath, string newPath)
        {
            return RenameWith(oldPath, newPath, (o, n) => AlphaFS.Directory.Move(o, n, AlphaFS.MoveOptions.None));
        }

        private static bool RenameWith(string oldPath, string newPath, Action<string, string> move)
        {
            if (oldPath == newPath) return true;

            try
            {
                bool caseOnly = string.Equals(oldPath, newPath, StringComparison.OrdinalIgnoreCase);
                if (!caseOnly && (AlphaFS.File.Exists(newPath) || AlphaFS.Directory.Exists(newPath)))
                {
                    MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_RenameFileErrorExists"));
                    return false;
                }

                move(oldPath, newPath);
                MyEventAggregator.TwoMessages(true, (string)Application.Current.FindResource("MSG_T_RenameFileOK"), "");
                return true;
            }
            catch (Exception ex)
            {
                MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_RenameFileError") + " " + ex.Message.TrimEnd('\r', '\n'));
                return false;
            }
        }

        /// <summary>
        /// A free name in the folder: "base.ext", then "base (2).ext", "base (3).ext" and so on.
        /// </summary>
        private static string GetFreeName(string folder, string baseName, string extension)
        {
            string path = System.IO.Path.Combine(folder, baseName + "." + extension);
            int i = 2;
            while (AlphaFS.File.Exists(path) || AlphaFS.Directory.Exists(path))
            {
                path = System.IO.Path.Combine(folder, baseName + " (" + i + ")." + extension);
                i++;
            }
            return path;
        }

        /// <summary>
        /// Writes the text into a new file of the given type in the folder, named after the time,
        /// e.g. "Text 2024-05-01 14-03-22.txt". Errors are left to the caller.
        /// </summary>
        public static void CreateFile(string folder, string extension, string text)
        {
            string path = GetFreeName(folder, "Text " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"), extension);
            AlphaFS.File.WriteAllText(path, text ?? "", Encoding.UTF8);
            MyEventAggregator.TwoMessages(true, "Created " + AlphaFS.Path.GetFileName(path), "");
        }

        /// <summary>
        /// Saves the picture as a new png file in the folder, named after the time. Errors are left
        /// to the caller.
        /// </summary>
        public static void CreateFile(string folder, BitmapSource image)
        {
            string path = GetFreeName(folder, "Image " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"), "png");
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (FileStream stream = AlphaFS.File.Create(path))
            {
                encoder.Save(stream);
            }
            MyEventAggregator.TwoMessages(true, "Created " + AlphaFS.Path.GetFileName(path), "");
        }

        /// <summary>
        /// Writes an internet shortcut (.url) to the address found in the text, named after the
        /// site and page, e.g. "example.com_docs_page.url". Errors are left to the caller.
        /// </summary>
        public static void CreateShortcutFromUrl(string folder, string text)
        {
            string url = GetCleanURL(text);
            Uri uri = new Uri(url);

            string name = GetPathClean((uri.Host + uri.AbsolutePath).TrimEnd('/'));
            if (name.Length > 100) name = name.Substring(0, 100);
            if (string.IsNullOrWhiteSpace(name)) name = "Link";

            string path = GetFreeName(folder, name, "url");
            AlphaFS.File.WriteAllText(path, "[InternetShortcut]\r\nURL=" + url + "\r\n", Encoding.ASCII);
            MyEventAggregator.TwoMessages(true, "Created " + AlphaFS.Path.GetFileName(path), "");
        }

        /// <summary>
        /// The first web address in the text: from "http://" or "https://" up to the first space,
        /// quote or angle bracket. Text without one comes back trimmed.
        /// </summary>
        public static string GetCleanURL(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";

            string t = text.Trim();
            int start = t.IndexOf("http://", StringComparison.OrdinalIgnoreCase);
            int startS = t.IndexOf("https://", StringComparison.OrdinalIgnoreCase);
            if (start < 0 || (startS > -1 && startS < start)) start = startS;
            if (start < 0) return t;

            int end = start;
            while (end < t.Length && !char.IsWhiteSpace(t[end]) && t[end] != '"' && t[end] != '<' && t[end] != '>')
                end++;
            return t.Substring(start, end - start);
        }

        /// <summary>
        /// The address a link ends at after the server's redirects (asked with a HEAD request);
        /// the link itself when that fails.
        /// </summary>
        public static string GetFinalURL(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                request.AllowAutoRedirect = true;
                request.Timeout = 5000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return response.ResponseUri.ToString();
                }
            }
            catch
            {
                return url;
            }
        }

        /// <summary>
        /// True for a shortcut (.lnk) whose target is a program (.exe).
        /// </summary>
        public static bool IsLinkToExe(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)) return false;
            try
            {
                using (ShellLink link = new ShellLink(path))
                {
                    string target = link.TargetPath;
                    return !string.IsNullOrEmpty(target) && target.EndsWith(".exe", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The start of a text file for the preview line under its row. With a marker, only the
        /// rest of the first line that starts with it (a .url file's "URL=" gives the address).
        /// Gives "" when the file cannot be read.
        /// </summary>
        public static async Task<string> ReadFileContent(string path, string marker)
        {
            try
            {
                using (FileStream stream = AlphaFS.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true))
                {
                    if (!string.IsNullOrEmpty(marker))
                    {
                        string line;
                        while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                        {
                            if (line.StartsWith(marker, StringComparison.OrdinalIgnoreCase))
                                return line.Substring(marker.Length).Trim();
                        }
                        return "";
                    }

                    char[] buffer = new char[2000];
                    int read = await reader.ReadBlockAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
                    return new string(buffer, 0, read);
                }
            }
            catch
            {
                return "";
            }
        }

        #endregion
    }
}
