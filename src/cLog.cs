/*
 * Builds diagnostic text for crash and feedback reports and either shows it in a dialog or mails
 * it. prepareErrorReport assembles the exception strings, version, running time, OS, GPU details
 * from WMI, and a dump of saved user settings. It then increments and saves the crash counter and
 * hands the text to SendReport or OpenCrashDialog. SendReport prefixes the subject with the C:
 * volume serial from GetHDDID and the version, then starts an SMTP send without waiting for it.
 * Most steps swallow their own exceptions, so whatever text was gathered still gets delivered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace Melratra
{
    internal class cLog
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetHDDID()
        {
            // Queries WMI for logical disk C: only. Any exception along the way yields the literal
            // UNKNOWN instead.
            try
            {
                var win1dr = new System.Management.ManagementObject("win32_logicaldisk.deviceid=\"c:\"");
                win1dr.Get();
                string VolumeSerialNumber = win1dr["VolumeSerialNumber"].ToString();
                return VolumeSerialNumber;
            }
            catch
            {
                return ("UNKNOWN");
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetGPU()
        {
            // Starts empty so that a failed query returns an empty string rather than throwing.
            string s = "";
            try
            {
                System.Management.ManagementObjectSearcher mgmtObjSeacher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_VideoController");
                // Each video controller appends Name and DriverVersion lines. An exception partway
                // through ends the loop but keeps the lines already appended.
                foreach (System.Management.ManagementObject mgmtObj in mgmtObjSeacher.Get())
                {
                    s += ("Video Card: " + mgmtObj["Name"].ToString());
                    s += Environment.NewLine;
                    s += ("Video Driver: " + mgmtObj["DriverVersion"].ToString());
                    s += Environment.NewLine;
                    if (mgmtObj["AdapterRAM"] != null)
                    {
                        // AdapterRAM is in bytes, and dividing by 1024 twice gives mebibytes, e.g.
                        // 2147483648 becomes 2048 MB.
                        double RamMB = ((double.Parse(mgmtObj["AdapterRAM"].ToString()) / 1024.0) / 1024.0);
                        s += ("Video RAM: " + RamMB + " MB");
                    }
                    // Appended even when AdapterRAM is null, so every controller block ends with a
                    // line break.
                    s += Environment.NewLine;
                }
            }
            catch { }
            return s;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetAllSettings()
        {
            // Lines are collected and joined once at the end with newlines; the "-" entries
            // separate groups.
            List<string> InfoList = new List<string>();



            // There is no try block here, so an exception from any of these reads propagates to
            // the caller. In prepareErrorReport, that ends report building early.
            InfoList.Add("Version: " + Assembly.GetExecutingAssembly().GetName().Version);
            InfoList.Add("IsPro: " + Properties.Settings.Default.IsPro.ToString());
            InfoList.Add("IsUWP: " + Properties.Settings.Default.IsUWP.ToString());
            InfoList.Add("-");

            // WorkArea is the primary display's area excluding taskbars, in device-independent
            // units.
            double screenWidth = SystemParameters.WorkArea.Width;
            double screenHeight = SystemParameters.WorkArea.Height;
            InfoList.Add("screenWidth: " + screenWidth.ToString());
            InfoList.Add("screenHeight: " + screenHeight.ToString());
            InfoList.Add("windowWidth: " + Properties.Settings.Default.WindowPosition.Width.ToString());
            InfoList.Add("windowHeight: " + Properties.Settings.Default.WindowPosition.Height.ToString());
            InfoList.Add("windowX: " + Properties.Settings.Default.WindowPosition.X.ToString());
            InfoList.Add("windowY: " + Properties.Settings.Default.WindowPosition.Y.ToString());
            InfoList.Add("-");

            InfoList.Add("Theme: " + Properties.Settings.Default.ThemeName.ToString());
            InfoList.Add("-");

            InfoList.Add("MetaText: " + Properties.Settings.Default.MetaText.ToString());
            InfoList.Add("MetaTextHeight: " + Properties.Settings.Default.MetaTextHeight.ToString());
            InfoList.Add("MetaTextExtensions: " + Properties.Settings.Default.MetaTextExtensions.ToString());
            InfoList.Add("-");

            InfoList.Add("Boldify Numbers: " + Properties.Settings.Default.BoldifyNumbers.ToString());
            InfoList.Add("-");

            InfoList.Add("InterceptPaste: " + Properties.Settings.Default.InterceptPaste.ToString());
            InfoList.Add("InterceptClose: " + Properties.Settings.Default.InterceptClose.ToString());
            InfoList.Add("-");

            InfoList.Add("Item Font Size: " + Properties.Settings.Default.ItemFontSize.ToString());
            InfoList.Add("Item border: " + Properties.Settings.Default.ItemBorder.ToString());
            InfoList.Add("-");

            InfoList.Add("ShowThumbnails: " + Properties.Settings.Default.ShowThumbnails.ToString());
            InfoList.Add("Filesize view: " + Properties.Settings.Default.FileSizeView.ToString());
            InfoList.Add("ShowDates: " + Properties.Settings.Default.ShowDates.ToString());
            InfoList.Add("ShowFileExtension: " + Properties.Settings.Default.ShowFileExtension.ToString());
            InfoList.Add("-");

            InfoList.Add("FileAgeType: " + Properties.Settings.Default.FileAgeType.ToString());
            InfoList.Add("FileAgeSaturation: " + Properties.Settings.Default.FileAgeSaturation.ToString());
            InfoList.Add("FileAgeLuma: " + Properties.Settings.Default.FileAgeLuma.ToString());
            InfoList.Add("-");

            InfoList.Add("LayoutMode: " + Properties.Settings.Default.LayoutMode.ToString());
            InfoList.Add("SecondPanelVisible: " + Properties.Settings.Default.SecondPanelVisible.ToString());
            InfoList.Add("-");

            InfoList.Add("FoldersOnTopBrowser1: " + Properties.Settings.Default.FoldersOnTopBrowser1.ToString());
            InfoList.Add("FoldersOnTopBrowser2: " + Properties.Settings.Default.FoldersOnTopBrowser2.ToString());
            InfoList.Add("-");

            InfoList.Add("RadarEnabled: " + Properties.Settings.Default.RadarEnabled.ToString());
            InfoList.Add("-");

            InfoList.Add("Taskmaster Mode: " + Properties.Settings.Default.TaskmasterMode.ToString());
            InfoList.Add("-");

            InfoList.Add("Show system files: " + Properties.Settings.Default.ShowSystemFiles.ToString());
            InfoList.Add("Sort files by: " + Properties.Settings.Default.SortFilesBy.ToString());
            InfoList.Add("Sort files direction: " + Properties.Settings.Default.SortFilesDirection.ToString());
            InfoList.Add("-");

            InfoList.Add("ShellUseNewThread: " + Properties.Settings.Default.ShellUseNewThread.ToString());
            InfoList.Add("UseShellContextMenuAsPrimary: " + Properties.Settings.Default.UseShellContextMenuAsPrimary.ToString());
            InfoList.Add("-");

            InfoList.Add("FoldersSortByNameAlways: " + Properties.Settings.Default.FoldersSortByNameAlways.ToString());
            InfoList.Add("FolderColumnsMode: " + Properties.Settings.Default.FolderColumnsMode.ToString());
            InfoList.Add("UseAcrylic: " + Properties.Settings.Default.UseAcrylic.ToString());
            InfoList.Add("ForceSoftwareRendering " + Properties.Settings.Default.ForceSoftwareRendering.ToString());
            InfoList.Add("Runs: " + Properties.Settings.Default.NumberOfRuns.ToString());
            InfoList.Add("Crashes: " + Properties.Settings.Default.NumberOfCrashes.ToString());


            // Each entry becomes one line, and no newline is added after the last one.
            string report = string.Join(Environment.NewLine, InfoList.ToArray());

            return report;
        }

        /// <summary>
        /// handle a caught exception by preaparing the user feedback report
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void prepareErrorReport(string exceptionString, string innerExceptionString, System.DateTime ProgramStartTime, bool send, string AdditionalInfo = "")
        {
            // The report begins with a newline. When sent, the body is the feedback text, a
            // newline, then this text, which leaves a blank line between them.
            string report = Environment.NewLine;

            // There is one outer try: if a step throws, the later steps are skipped, but the text
            // built so far is still sent or shown.
            try
            {
                report += exceptionString + Environment.NewLine;
                report += "Version " + Assembly.GetExecutingAssembly().GetName().Version + Environment.NewLine;
                if (Environment.Is64BitProcess)
                {
                    report += "64 bit" + Environment.NewLine;
                }
                report += System.DateTime.Now.ToString() + Environment.NewLine;
                // Wrapped in its own try so that a failure computing running time does not skip
                // the rest of the report.
                try
                {
                    report += "Running time: " + (System.DateTime.Now - ProgramStartTime).TotalMinutes.ToString() + Environment.NewLine;
                }
                catch { }
                report += "OSVersion: " + Environment.OSVersion.ToString() + Environment.NewLine;
                report += GetGPU();
                report += Environment.NewLine;

                // The exception text was already added at the top; these two headers are followed
                // only by the inner exception string.
                report += "Exception information:" + Environment.NewLine;
                report += "Inner Exception information:" + Environment.NewLine;
                report += innerExceptionString + Environment.NewLine;

                // No newline is added after the last item, so the settings dump starts on the same
                // line.
                report += "last item: " + Properties.Settings.Default.DebugLastItem;
                try
                {
                    // The crash is counted and saved before the report is delivered, so it is
                    // recorded even if delivery fails; a failed save is ignored.
                    Properties.Settings.Default.NumberOfCrashes += 1;
                    Properties.Settings.Default.Save();
                }
                catch (Exception) { }
                report += GetAllSettings() + Environment.NewLine;

                report += AdditionalInfo;
            }
            catch (Exception) { }

            // SendReport returns a Task that is not awaited here, and "X" is passed as its
            // feedback text.
            if (send)
                SendReport("X", report, "AUTO CRASH REPORT");
            else
                OpenCrashDialog(report);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OpenCrashDialog(string report)
        {
            // As a WPF window, this has to run on the UI thread, and ShowDialog blocks until the
            // user closes it.
            CrashDialog cf = new CrashDialog();
            cf.AddReport(report);
            cf.AddException("");
            cf.Owner = Application.Current.MainWindow;
            cf.ShowDialog();
        }

        /// <summary>
        /// Send feedback or crash report by mail
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task SendReport(string userFeedback, string information, string subject)
        {
            // Called outside the try, but GetHDDID catches its own errors and returns UNKNOWN
            // rather than throwing.
            string hddid = GetHDDID();
            try
            {
                System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage();
                // On port 587 with EnableSsl set, SmtpClient upgrades the connection with
                // STARTTLS.
                System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient("smtp.gmail.com", 587)
                {
                    Credentials = new System.Net.NetworkCredential("report-sender@mail.example", "SMTP_PASSWORD_PLACEHOLDER"),
                    EnableSsl = true
                };
                message.To.Add("reports@mail.example");
                // Example: for a non-store build with subject AUTO CRASH REPORT and serial
                // UNKNOWN, the result is "UNKNOWN - {version} AUTO CRASH REPORT".
                message.Subject = hddid + " - " + Assembly.GetExecutingAssembly().GetName().Version + " ";
                if (Properties.Settings.Default.IsUWP)
                {
                    message.Subject += " Store ";
                }
                message.Subject += subject;
                // Only subjects containing FEEDBACK get the saved e-mail appended and, further
                // down, the thank-you message.
                if (subject.Contains("FEEDBACK"))
                {
                    if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.EMail))
                        message.Subject += " " + Properties.Settings.Default.EMail;
                }
                message.From = new System.Net.Mail.MailAddress("report-sender@mail.example");
                message.Body = userFeedback + Environment.NewLine + information;
                // Reply-To is set only for a non-blank saved address that differs from the fixed
                // sample string compared here.
                if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.EMail) && Properties.Settings.Default.EMail != "your@email.com")
                {
                    message.ReplyToList.Add(Properties.Settings.Default.EMail);
                }
                // SendAsync returns at once, so the catch below covers only exceptions thrown
                // while building the message or starting the send.
                smtp.SendAsync(message, null);
                if (subject.Contains("FEEDBACK"))
                {
                    // Shown right after the send starts, not after it completes.
                    MyEventAggregator.TwoMessages(true, "Thank you for the feedback!", "");
                }
            }
            catch { }
        }
    }
}
