/*
 * Checks that cHelperFiles.LoadSettingsFromFile copies known values from a user settings XML file
 * into Settings.Default, skipping unknown names and values it cannot parse, and that a file it
 * cannot read is reported through MyEventAggregator as a failure. Settings.Default and the
 * aggregator are both static, so the test saves their values first and puts them back in its
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Melratra.Properties;
using Reactive.EventAggregator;
using Xunit;

namespace Melratra.Tests
{
    public partial class AppWinTests
    {
        [Fact]
        public void LoadSettingsFromFile_TakesTheKnownSettingsOfAnOlderUserConfig()
        {
            var s = Settings.Default;
            // The original values, put back at the end so later tests start from them.
            string theme = s.ThemeName; int font = s.ItemFontSize; double luma = s.FileAgeLuma;
            bool thumbs = s.ShowThumbnails; ListSortDirection dir = s.SortFilesDirection; double border = s.ItemBorder;
            var received = new List<MessageEvent>();
            var old = MyEventAggregator.MessageAggregator;
            // A fresh aggregator collects the reports of this test; the old one is restored in
            // finally.
            MyEventAggregator.MessageAggregator = new EventAggregator();
            MyEventAggregator.MessageAggregator.GetEvent<MessageEvent>().Subscribe(received.Add);
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                // The values cover a string, an int, a double, a bool, an enum, a double that
                // cannot be parsed and a name Settings does not have.
                File.WriteAllText(file,
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><userSettings><Melratra.Properties.Settings>" +
                    "<setting name=\"ThemeName\" serializeAs=\"String\"><value>Dark</value></setting>" +
                    "<setting name=\"ItemFontSize\" serializeAs=\"String\"><value>17</value></setting>" +
                    "<setting name=\"FileAgeLuma\" serializeAs=\"String\"><value>0.25</value></setting>" +
                    "<setting name=\"ShowThumbnails\" serializeAs=\"String\"><value>" + !thumbs + "</value></setting>" +
                    "<setting name=\"SortFilesDirection\" serializeAs=\"String\"><value>Descending</value></setting>" +
                    "<setting name=\"ItemBorder\" serializeAs=\"String\"><value>not a number</value></setting>" +
                    "<setting name=\"NoSuchSetting\" serializeAs=\"String\"><value>x</value></setting>" +
                    "</Melratra.Properties.Settings></userSettings></configuration>");
                // Saving afterwards fails under Mono (its RectConverter cannot write the window
                // rectangles), so only the loaded values are checked here, not the report.
                cHelperFiles.LoadSettingsFromFile(file);
                Assert.Equal("Dark", s.ThemeName);
                Assert.Equal(17, s.ItemFontSize);
                Assert.Equal(0.25, s.FileAgeLuma);
                Assert.Equal(!thumbs, s.ShowThumbnails);
                Assert.Equal(ListSortDirection.Descending, s.SortFilesDirection);
                // ItemBorder keeps its old value because "not a number" cannot be parsed, and the
                // unknown name is passed over without an error.
                Assert.Equal(border, s.ItemBorder);

                // A file that is not a settings file is reported and changes nothing.
                s.ThemeName = theme;
                // ThemeName was set back just before, so the check below shows that the bad file
                // leaves it untouched.
                File.WriteAllText(file, "not xml");
                cHelperFiles.LoadSettingsFromFile(file);
                // The failure report names the file and has the type F.
                Assert.Equal("F", received.Last(m => m.Message.Contains(file)).MessageType);
                Assert.Equal(theme, s.ThemeName);
            }
            finally
            {
                MyEventAggregator.MessageAggregator = old;
                // ItemBorder is not restored because it never changed.
                s.ThemeName = theme; s.ItemFontSize = font; s.FileAgeLuma = luma;
                s.ShowThumbnails = thumbs; s.SortFilesDirection = dir;
                File.Delete(file);
            }
        }
    }
}
