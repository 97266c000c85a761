/*
 * Opens a FileData entry through the Windows shell, reporting progress and failures with
 * MyEventAggregator.TwoMessages and texts from application resources. Shortcuts are resolved with
 * ShellLink. A target that is an existing folder comes back as the result instead of being
 * launched, while other targets are started by launching the .lnk itself. Other files start
 * through their shell association on a background task. The exception is supported archives, which
 * go to the open-archive command when HandleAllArchives is set. Every other outcome returns null.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Alphaleonis.Win32.Filesystem;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Melratra.Properties;

namespace Melratra
{
    class FileOperations
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OpenArchive(string fullpath)
        {
            Commands.CommandOpenArchive.Execute(fullpath, null);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string OpenFile(FileData f)
        {

            // Used only by the shortcut branch; other files get their own ProcessStartInfo below.
            Process proc = new Process();


            // Only this test lowercases the type, so "LNK" counts as a shortcut, while "EXE" below
            // falls through to the generic notice.
            if (f.FileType.ToLower() == "lnk")
            {

                //test case: does the shortcut includes a folder, or a file?

                string location;

                try
                {
                    using (ShellLink shortcut = new ShellLink(f.FullPath))
                    {
                        location = shortcut.TargetPath;
                    }
                }
                catch (Exception e)
                {
                    // Trailing line breaks are trimmed from the exception text before it is shown.
                    MyEventAggregator.TwoMessages(false, "", e.Message.ToString().TrimEnd(new char[] { '\r', '\n' }));
                    return null;
                }

                if (string.IsNullOrWhiteSpace(location))
                {
                    MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_ShortcutInvalid"));
                    return null;
                }

                //before doing anything, test the shortcut, in case it points to a place with invalid chars.


                if (Path.GetInvalidPathChars().Where((x) => location.Contains(x)).Count() > 0)
                {
                    try
                    {
                        // The .lnk itself goes to the shell, so the target string with invalid
                        // characters never reaches the Path or Directory calls below. This start
                        // runs on the calling thread.
                        System.Diagnostics.Process.Start(f.FullPath);
                    }
                    catch (Exception e)
                    {
                        MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_ShortcutBroken") + e.Message.ToString());
                    }
                    return null;
                }

                if (Directory.Exists(location))
                {
                    return location;
                }

                try
                {

                    // The notice is sent before starting, so it shows even when the task later
                    // reports a broken shortcut.
                    MyEventAggregator.TwoMessages(true, (string)Application.Current.FindResource("MSG_I_ShortcutOpened"), "");

                    // The working directory is the shortcut's own folder, not the folder of its
                    // target.
                    proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(f.FullPath);
                    proc.StartInfo.FileName = f.FullPath;
                    // Start runs on a task so the UI thread is not held while the shell launches
                    // the target; a failed start is reported from there.
                    Task.Factory.StartNew(() =>
                    {
                        try { proc.Start(); }
                        catch (Exception) { MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_ShortcutBroken")); }
                    });

                }
                catch (Exception e)
                {
                    // Only failures while preparing the start land here; exceptions from
                    // proc.Start are caught inside the task.
                    MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_ShortcutBroken"));
                }
            }
            else
            {
                try
                {

                    if (f.FileType == "exe")
                        MyEventAggregator.TwoMessages(true, (string)Application.Current.FindResource("MSG_I_ProgramLaunched"), "");
                    else if (f.FileType == "2do" || f.FileType == "2dx")
                        MyEventAggregator.TwoMessages(true, (string)Application.Current.FindResource("MSG_I_FileOpened2do"), "");
                    else
                    {

                        // The type gets a leading dot and is compared ignoring case, so "ZIP"
                        // matches ".zip" if that is listed. Without HandleAllArchives, archives
                        // are launched like any other file.
                        if (cHelperFiles.ArchivesSupported.Any(s => s.Equals("." + f.FileType, StringComparison.InvariantCultureIgnoreCase))
                        && Settings.Default.HandleAllArchives)
                        {
                            OpenArchive(f.FullPath);
                            return null;
                        }
                        MyEventAggregator.TwoMessages(true, (string)Application.Current.FindResource("MSG_I_FileOpened"), "");
                    }

                    ProcessStartInfo startInfo = new ProcessStartInfo();

                    startInfo.WorkingDirectory = Path.GetDirectoryName(f.FullPath);
                    startInfo.FileName = f.FullPath;
                    // A start that fails on the task (no associated program, no access) is
                    // reported from there.
                    Task.Factory.StartNew(() =>
                    {
                        try { Process.Start(startInfo); }
                        catch (Exception ex) { MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_OperationNotAllowed") + ex.Message.ToString()); }
                    });

                }
                catch (Exception e)
                {
                    // Reached when preparing the start throws, such as FindResource on a missing
                    // key; the exception text is appended to the message.
                    MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_OperationNotAllowed") + e.Message.ToString());
                }
            }
            return null;
        }

    }

}
