/*
 * Reads and writes to-do notes as ".2do" files. Create2Do builds the file name from the first 30
 * characters of the content and replaces unsafe characters with underscores. It writes the whole
 * content and deletes the previous file when the name has changed, returning a status string.
 */
using System;
using System.IO;
using System.Linq;

namespace Melratra {
    class cToDo {
        /// <summary>
        /// Returns an empty string both for a missing file and for a read that throws, so an empty
        /// file and a failure look the same to callers.
        /// </summary>
        public string LoadToDo(string mypath) {
            string foo_content = "";
            if (File.Exists(mypath)) {
                try {
                    foo_content = File.ReadAllText(mypath);
                }
                catch {
                    foo_content = "";
                }
            }
            return foo_content;
        }
        public string Create2Do(string Location, string Content, string originalFileFullPath) {
            if (Directory.Exists(Location)) {
                // Tracing an example, "Call: a.b/c" first has its invalid file-name characters
                // replaced, giving "Call_ a.b_c", and then the second pass turns it into "Call_
                // a_b_c".
                string FileName = Content.Substring(0, Math.Min(Content.Length, 30));
                string FileContent = Content.Substring(0, Content.Length);

                char[] invalidFilenameChars = { ':', '.', '\\', '/'};
                if (String.IsNullOrEmpty(FileName)
                    || FileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                    || FileName.IndexOfAny(invalidFilenameChars) >= 0) {
                    foreach (var c in Path.GetInvalidFileNameChars()) {
                        FileName = FileName.Replace(c, '_');
                    }
                }
                // This second pass always runs, so dots, colons and slashes become underscores
                // even when the first check found nothing invalid.
                foreach (var c in invalidFilenameChars) {
                    {
                        FileName = FileName.Replace(c, '_');
                    }
                }
                var FileFullLocation = Location + "\\" + FileName + ".2do";
                try {
                    File.WriteAllText(FileFullLocation, FileContent);
                    // The original is deleted only after the write succeeds, and only when its
                    // base name differs case-insensitively from the new one. Deleting on a
                    // matching name would remove the file just written. A failing delete also
                    // returns the error text, although the new file remains.
                    if ((!String.IsNullOrWhiteSpace(originalFileFullPath))&&(!(Path.GetFileNameWithoutExtension(originalFileFullPath).Equals(FileName, StringComparison.CurrentCultureIgnoreCase))))
                      File.Delete(originalFileFullPath); //delete original file                    
                    return "OK";
                }
                catch (Exception) {
                    return "System does not allow writing here";
                }
            }
            else
                return "Location does not exsist";
        }
    }
}
