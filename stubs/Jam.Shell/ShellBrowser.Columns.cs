// Stands in for Jam.Shell's ShellBrowser (not served by any registry here): the column texts and
// the info tip the Windows shell shows for an item. Media columns (audio, video, music, photo GPS)
// are read with TagLibSharp; type, version and shortcut columns come from the file itself and the
// file type registry; document summary columns from Office Open XML packages (docx, xlsx, pptx).
// A column with nothing to show gives "".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Win32;

namespace Jam.Shell
{
    public partial class ShellBrowser
    {
        private TagLib.File tagFile;
        private bool tagFileRead;

        /// <summary>
        /// The text the shell shows in column for FullPath. The callers ask for display text
        /// (rawValue false), the only form given here.
        /// </summary>
        public string GetColumnText(SHCOLUMNID column, bool rawValue)
        {
            string path = FullPath;
            Guid set = column.fmtid;
            int pid = column.pid;

            if (set == SHCOLUMNID.FMTID_Storage && pid == 9)
                return PerceivedType(path);
            if (set == SHCOLUMNID.FMTID_ItemTypeText && pid == 4)
                return TypeText(path);
            if (set == SHCOLUMNID.FMTID_Version)
            {
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(path);
                if (pid == 4) return version.FileVersion ?? "";
                if (pid == 7) return version.ProductName ?? "";
                return "";
            }
            if (set == SHCOLUMNID.FMTID_Link && pid == 2)
                return LinkTarget(path);
            if (set == SHCOLUMNID.FMTID_SummaryInformation && IsOfficeOpenXml(path))
                return DocumentColumn(path, pid);

            TagLib.File file = TagFile();
            if (file == null) return "";
            TagLib.Properties media = file.Properties;
            TagLib.Tag tag = file.Tag;

            if (set == SHCOLUMNID.FMTID_SummaryInformation)
            {
                if (pid == 2) return tag.Title ?? "";
                if (pid == 4) return tag.JoinedPerformers ?? "";
            }
            else if (set == SHCOLUMNID.FMTID_MusicInformation)
            {
                if (pid == 4) return tag.Album ?? "";
                if (pid == 5) return tag.Year == 0 ? "" : tag.Year.ToString();
                if (pid == 7) return tag.Track == 0 ? "" : tag.Track.ToString();
            }
            else if (set == SHCOLUMNID.FMTID_AudioSummaryInformation && media != null)
            {
                if (pid == 3) return media.Duration > TimeSpan.Zero ? media.Duration.ToString(@"hh\:mm\:ss") : "";
                if (pid == 4) return media.AudioBitrate > 0 ? media.AudioBitrate + "kbps" : "";
                if (pid == 5) return media.AudioSampleRate > 0 ? (media.AudioSampleRate / 1000.0).ToString("0.#") + " kHz" : "";
                if (pid == 6) return media.BitsPerSample > 0 ? media.BitsPerSample + " bit" : "";
                if (pid == 7) return media.AudioChannels == 0 ? "" : media.AudioChannels + (media.AudioChannels == 1 ? " (mono)" : media.AudioChannels == 2 ? " (stereo)" : "");
                if (pid == 10) return media.Codecs.OfType<TagLib.IAudioCodec>().Select(c => c.Description).FirstOrDefault() ?? "";
            }
            else if (set == SHCOLUMNID.FMTID_VideoSummaryInformation && media != null)
            {
                if (pid == 3) return media.VideoWidth > 0 ? media.VideoWidth.ToString() : "";
                if (pid == 4) return media.VideoHeight > 0 ? media.VideoHeight.ToString() : "";
                // TagLibSharp reads no frame rate.
                if (pid == 6) return "";
                if (pid == 43)
                {
                    double seconds = media.Duration.TotalSeconds;
                    return seconds > 0 ? ((long)(new FileInfo(path).Length * 8 / seconds / 1000)).ToString() + "kbps" : "";
                }
                // The codec's four characters as one number, as the shell gives them (AVI only).
                if (pid == 44) return media.Codecs.OfType<TagLib.Riff.BitmapInfoHeader>().Select(c => c.CompressionId.ToUInt(false).ToString()).FirstOrDefault() ?? "";
            }
            else if (file is TagLib.Image.File)
            {
                TagLib.Image.ImageTag image = ((TagLib.Image.File)file).ImageTag;
                if (set == SHCOLUMNID.FMTID_GPSLatitude) return DegreesMinutesSeconds(image.Latitude);
                if (set == SHCOLUMNID.FMTID_GPSLongitude) return DegreesMinutesSeconds(image.Longitude);
                if (set == SHCOLUMNID.FMTID_GPSAltitude) return image.Altitude.HasValue ? image.Altitude.Value.ToString(CultureInfo.InvariantCulture) : "";
                if (set == SHCOLUMNID.FMTID_GPSLatitudeRef) return image.Latitude.HasValue ? (image.Latitude.Value < 0 ? "S" : "N") : "";
                if (set == SHCOLUMNID.FMTID_GPSLongitudeRef) return image.Longitude.HasValue ? (image.Longitude.Value < 0 ? "W" : "E") : "";
            }
            return "";
        }

        /// <summary>
        /// What the shell shows when the pointer rests on the item: for a folder its creation
        /// date, total size and the first names of its folders and files; for a file its type,
        /// size and modification date.
        /// </summary>
        public string GetInfoTip()
        {
            string path = FullPath;
            if (Directory.Exists(path))
            {
                DirectoryInfo folder = new DirectoryInfo(path);
                List<string> lines = new List<string>();
                lines.Add("Date created: " + folder.CreationTime.ToString("g"));
                lines.Add("Size: " + SizeText(FolderSize(folder)));
                string folders = FirstNames(SafeList(() => folder.GetDirectories().Select(d => d.Name).ToArray()));
                if (folders.Length > 0) lines.Add("Folders: " + folders);
                string files = FirstNames(SafeList(() => folder.GetFiles().Select(f => f.Name).ToArray()));
                if (files.Length > 0) lines.Add("Files: " + files);
                return string.Join(Environment.NewLine, lines);
            }

            FileInfo info = new FileInfo(path);
            return "Type: " + TypeText(path) + Environment.NewLine
                + "Size: " + SizeText(info.Length) + Environment.NewLine
                + "Date modified: " + info.LastWriteTime.ToString("g");
        }

        /// <summary>
        /// Read once per browser; null when TagLibSharp does not know the format or finds the file broken.
        /// </summary>
        private TagLib.File TagFile()
        {
            if (!tagFileRead)
            {
                tagFileRead = true;
                try
                {
                    tagFile = TagLib.File.Create(FullPath);
                }
                catch (TagLib.UnsupportedFormatException)
                {
                }
                catch (TagLib.CorruptFileException)
                {
                }
            }
            return tagFile;
        }

        /// <summary>
        /// The perceived type registered for the extension ("Image", "Audio", "Text", ...), or
        /// "Unspecified".
        /// </summary>
        private static string PerceivedType(string path)
        {
            string ext = Path.GetExtension(path);
            if (!string.IsNullOrEmpty(ext))
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(ext))
                {
                    string type = key == null ? null : key.GetValue("PerceivedType") as string;
                    if (!string.IsNullOrWhiteSpace(type))
                        return char.ToUpperInvariant(type[0]) + type.Substring(1).ToLowerInvariant();
                }
            return "Unspecified";
        }

        /// <summary>
        /// The friendly name of the extension's registered file type ("Text Document"), or, as
        /// the shell does for an unregistered one, "TXT File".
        /// </summary>
        private static string TypeText(string path)
        {
            string ext = Path.GetExtension(path);
            if (string.IsNullOrEmpty(ext)) return "File";
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(ext))
            {
                string progId = key == null ? null : key.GetValue("") as string;
                if (!string.IsNullOrWhiteSpace(progId))
                    using (RegistryKey type = Registry.ClassesRoot.OpenSubKey(progId))
                    {
                        string name = type == null ? null : type.GetValue("") as string;
                        if (!string.IsNullOrWhiteSpace(name)) return name;
                    }
            }
            return ext.Substring(1).ToUpperInvariant() + " File";
        }

        /// <summary>
        /// A shortcut's target, read through the Windows Script Host's shortcut object.
        /// </summary>
        private static string LinkTarget(string path)
        {
            Type shellType = Type.GetTypeFromProgID("WScript.Shell", true);
            object shell = Activator.CreateInstance(shellType);
            object link = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { path });
            return link.GetType().InvokeMember("TargetPath", BindingFlags.GetProperty, null, link, null) as string ?? "";
        }

        private static bool IsOfficeOpenXml(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            return ext == ".docx" || ext == ".xlsx" || ext == ".pptx";
        }

        /// <summary>
        /// Summary columns of an Office Open XML package: 2 title, 4 author, 8 last author,
        /// 9 revision from its core properties; 10 editing time, 14 pages, 16 characters from its
        /// application properties.
        /// </summary>
        private static string DocumentColumn(string path, int pid)
        {
            using (Package package = Package.Open(path, FileMode.Open, FileAccess.Read))
            {
                PackageProperties core = package.PackageProperties;
                if (pid == 2) return core.Title ?? "";
                if (pid == 4) return core.Creator ?? "";
                if (pid == 8) return core.LastModifiedBy ?? "";
                if (pid == 9) return core.Revision ?? "";

                string name = pid == 10 ? "TotalTime" : pid == 14 ? "Pages" : pid == 16 ? "Characters" : null;
                if (name == null) return "";
                PackageRelationship app = package.GetRelationshipsByType("http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties").FirstOrDefault();
                if (app == null) return "";
                using (Stream stream = package.GetPart(PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), app.TargetUri)).GetStream(FileMode.Open, FileAccess.Read))
                {
                    XElement value = XDocument.Load(stream).Root.Elements().FirstOrDefault(e => e.Name.LocalName == name);
                    if (value == null) return "";
                    if (pid == 10 && int.TryParse(value.Value, out int minutes))
                        return TimeSpan.FromMinutes(minutes).ToString(@"hh\:mm\:ss");
                    return value.Value;
                }
            }
        }

        /// <summary>
        /// Signed decimal degrees as the shell shows them, "degrees; minutes; seconds" without
        /// sign (the reference column holds N/S or E/W).
        /// </summary>
        private static string DegreesMinutesSeconds(double? value)
        {
            if (!value.HasValue) return "";
            double degrees = Math.Abs(value.Value);
            int whole = (int)degrees;
            double minutes = (degrees - whole) * 60;
            int wholeMinutes = (int)minutes;
            double seconds = (minutes - wholeMinutes) * 60;
            return whole + "; " + wholeMinutes + "; " + seconds.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// All files below folder; folders that can not be read count as empty.
        /// </summary>
        private static long FolderSize(DirectoryInfo folder)
        {
            long size = 0;
            foreach (FileInfo file in SafeList(() => folder.GetFiles()))
                size += file.Length;
            foreach (DirectoryInfo sub in SafeList(() => folder.GetDirectories()))
                if ((sub.Attributes & FileAttributes.ReparsePoint) == 0)
                    size += FolderSize(sub);
            return size;
        }

        private static T[] SafeList<T>(Func<T[]> list)
        {
            try
            {
                return list();
            }
            catch (UnauthorizedAccessException)
            {
                return new T[0];
            }
            catch (IOException)
            {
                return new T[0];
            }
        }

        private static string FirstNames(string[] names)
        {
            if (names.Length <= 5) return string.Join(", ", names);
            return string.Join(", ", names.Take(5)) + ", ...";
        }

        /// <summary>
        /// Three significant digits, as the shell writes sizes: "512 bytes", "1.50 KB", "12.3 MB".
        /// </summary>
        private static string SizeText(long bytes)
        {
            if (bytes < 1024) return bytes + " bytes";
            string[] units = { "KB", "MB", "GB", "TB", "PB" };
            double value = bytes / 1024.0;
            int unit = 0;
            while (value >= 1000 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            string format = value < 10 ? "0.00" : value < 100 ? "0.0" : "0";
            return value.ToString(format) + " " + units[unit];
        }
    }
}
