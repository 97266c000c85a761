// Stands in for Jam.Shell's ShellBrowser (not served by any registry here): one file, folder or
// set of items as the Windows shell sees them. This part holds the items and their context menu.
// The shell's own context menu is a host program of its own and is not shown; the verbs the
// program invokes by name are carried out here through the clipboard, Process.Start and the
// shell's automation object.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Jam.Shell
{
    public class BeforeShellCommandEventArgs : EventArgs
    {
        public BeforeShellCommandEventArgs(string verb)
        {
            Verb = verb;
            CommandString = verb;
            ExecuteShellCommand = true;
        }

        public string Verb { get; private set; }

        public string CommandString { get; private set; }

        /// <summary>
        /// A handler sets this to false when it carries out the command itself.
        /// </summary>
        public bool ExecuteShellCommand { get; set; }
    }

    public partial class ShellBrowser : IDisposable
    {
        public ShellBrowser()
        {
            MultiObjects = new List<string>();
        }

        public ShellBrowser(string path) : this()
        {
            FullPath = path;
        }

        /// <summary>
        /// The single item; for several items see Folder and MultiObjects.
        /// </summary>
        public string FullPath { get; set; }

        /// <summary>
        /// The folder that holds MultiObjects given by bare name.
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// Several items at once, as names inside Folder or as full paths.
        /// </summary>
        public List<string> MultiObjects { get; private set; }

        /// <summary>
        /// Raised for a command chosen in the shell's menu. That menu is not shown here, so no
        /// command is chosen.
        /// </summary>
        public event EventHandler<BeforeShellCommandEventArgs> BeforeShellCommand;

        /// <summary>
        /// The real library merges the shell's menu for the items into menu and shows it at
        /// point. The shell's menu is not available, and menu alone holds only hints for it, so
        /// nothing is shown.
        /// </summary>
        public void ShowContextMenu(System.Drawing.Point point, ContextMenuStrip menu)
        {
        }

        /// <summary>
        /// Carries out a shell verb on the items: "cut" and "copy" put them on the clipboard as
        /// Explorer does, "open" and "runas" start them, "openas" asks which program opens them,
        /// any other verb ("paste" into a folder, "eject" a drive, "properties", "delete") goes to
        /// the shell's automation object for each item. Returns false when there is no item.
        /// </summary>
        public bool InvokeContextMenuCommand(string command)
        {
            List<string> items = Items();
            if (items.Count == 0) return false;

            switch (command)
            {
                case "cut":
                case "copy":
                    StringCollection files = new StringCollection();
                    files.AddRange(items.ToArray());
                    DataObject data = new DataObject();
                    data.SetFileDropList(files);
                    // Explorer's "Preferred DropEffect": 2 move, 5 copy or link.
                    data.SetData("Preferred DropEffect", new MemoryStream(BitConverter.GetBytes(command == "cut" ? 2 : 5)));
                    Clipboard.SetDataObject(data, true);
                    break;
                case "open":
                case "runas":
                    foreach (string item in items)
                        Process.Start(new ProcessStartInfo(item) { UseShellExecute = true, Verb = command, WorkingDirectory = Path.GetDirectoryName(item) ?? "" });
                    break;
                case "openas":
                    foreach (string item in items)
                        Process.Start("rundll32.exe", "shell32.dll,OpenAs_RunDLL " + item);
                    break;
                default:
                    foreach (string item in items)
                        InvokeVerb(item, command);
                    break;
            }
            return true;
        }

        /// <summary>
        /// The items as full paths.
        /// </summary>
        private List<string> Items()
        {
            List<string> items = new List<string>();
            if (MultiObjects.Count > 0)
            {
                foreach (string item in MultiObjects)
                    items.Add(Path.IsPathRooted(item) || string.IsNullOrEmpty(Folder) ? item : Path.Combine(Folder, item));
            }
            else if (!string.IsNullOrEmpty(FullPath))
                items.Add(FullPath);
            else if (!string.IsNullOrEmpty(Folder))
                items.Add(Folder);
            return items;
        }

        /// <summary>
        /// Shell.Application: the item's folder (for a drive, the computer's folder, 17) parses the
        /// item, which invokes the verb.
        /// </summary>
        private static void InvokeVerb(string path, string verb)
        {
            Type shellType = Type.GetTypeFromProgID("Shell.Application", true);
            object shell = Activator.CreateInstance(shellType);
            string parent = Path.GetDirectoryName(path.TrimEnd('\\'));
            object folder = shellType.InvokeMember("NameSpace", BindingFlags.InvokeMethod, null, shell,
                new object[] { string.IsNullOrEmpty(parent) ? (object)17 : parent });
            if (folder == null) throw new DirectoryNotFoundException(path);
            string name = string.IsNullOrEmpty(parent) ? path : Path.GetFileName(path.TrimEnd('\\'));
            object item = folder.GetType().InvokeMember("ParseName", BindingFlags.InvokeMethod, null, folder, new object[] { name });
            if (item == null) throw new FileNotFoundException(path);
            item.GetType().InvokeMember("InvokeVerb", BindingFlags.InvokeMethod, null, item, new object[] { verb });
        }

        public void Dispose()
        {
            if (tagFile != null) tagFile.Dispose();
            tagFile = null;
        }
    }
}
