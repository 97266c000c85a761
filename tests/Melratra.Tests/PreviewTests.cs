/*
 * Tests RenameRuleData, which turns a list index into a rule type and its help text and raises
 * change notifications, and the metadata readers. The metadata tests build small files in a fresh
 * temporary folder (a packaged document, a WAV sound, an AVI header) and check the strings each
 * reader produces, and which extensions each reader accepts.
 */
using System.Collections.Generic;
using Xunit;

namespace Melratra.Tests
{
    public class RenameRuleDataTests
    {
        /// <summary>
        /// The index follows the order of the rule types: 0 Simple, 1 RegEx, 2 MP3, 3 Image, 4
        /// Video, 5 Document.
        /// </summary>
        [Theory]
        [InlineData(0, RuleTypeEnum.Simple, "# Seqential number")]
        [InlineData(1, RuleTypeEnum.RegEx, "RegEx Replace Pattern")]
        [InlineData(2, RuleTypeEnum.MP3, "$Artist")]
        [InlineData(3, RuleTypeEnum.Image, "$Resolution \n$Color")]
        [InlineData(4, RuleTypeEnum.Video, "$FourCC")]
        [InlineData(5, RuleTypeEnum.Document, "$Pages")]
        public void IndexPicksTheRuleTypeAndItsHelpText(int index, RuleTypeEnum type, string help)
        {
            var rule = new RenameRuleData(true, index);
            Assert.Equal(type, rule.RuleType);
            // TagCloud holds the whole help text, so only a fragment of it is checked.
            Assert.Contains(help, rule.TagCloud);
        }

        [Fact]
        public void IndexOutsideTheListFallsBackToSimpleAndKeepsTheLastHelpText()
        {
            var rule = new RenameRuleData(true, 2);
            Assert.Equal(RuleTypeEnum.MP3, rule.RuleType);
            // Index 9 has no rule type: RuleType falls back to Simple, but TagCloud is not
            // replaced and still holds the MP3 text.
            rule.SelectedRuleTypeIndex = 9;
            Assert.Equal(RuleTypeEnum.Simple, rule.RuleType);
            Assert.Contains("$Artist", rule.TagCloud);
        }

        [Fact]
        public void ChangingTheTypeReactivatesTheRuleAndNotifiesTheTypeOnlyOnRealChange()
        {
            var rule = new RenameRuleData(true, 0);
            rule.IsActive = false;
            rule.IsEnabled = false;
            var changed = new List<string>();
            rule.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Setting the index it already has raises no notification at all.
            rule.SelectedRuleTypeIndex = 0;
            Assert.Empty(changed);

            rule.SelectedRuleTypeIndex = 1;
            // A real change first reactivates the rule, then announces the index and RuleType, in
            // that order.
            Assert.Equal(new[] { "IsActive", "IsEnabled", "SelectedRuleTypeIndex", "RuleType" }, changed);
            Assert.True(rule.IsActive && rule.IsEnabled);

            // A binding reading RuleType after its change gets the new help text, announced too.
            changed.Clear();
            Assert.Equal(RuleTypeEnum.RegEx, rule.RuleType);
            // Reading RuleType is what refreshes TagCloud, and that read raises the TagCloud
            // change.
            Assert.Equal(new[] { "TagCloud" }, changed);
        }
    }
}

namespace Melratra.Tests
{
    using System;
    using System.IO;
    using System.IO.Packaging;
    using System.Text;

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder: the constructor
    /// creates it and Dispose deletes it with all its contents.
    /// </summary>
    public class MetadataTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public MetadataTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes a package with core properties only; withDetails adds a revision and an
        /// extended-properties part holding editing time, pages and characters.
        /// </summary>
        private string Docx(string name, bool withDetails)
        {
            string path = Path.Combine(dir, name);
            using (Package package = Package.Open(path, FileMode.Create))
            {
                package.PackageProperties.Title = "Report";
                package.PackageProperties.LastModifiedBy = "Bob";
                // Returning inside the using still closes the package, so the file holds only
                // title and author.
                if (!withDetails) return path;
                package.PackageProperties.Revision = "3";
                // The package-level relationship written below gives this part the
                // extended-properties type, which is how such a part is found in a package.
                PackagePart app = package.CreatePart(new Uri("/docProps/app.xml", UriKind.Relative), "application/vnd.openxmlformats-officedocument.extended-properties+xml");
                using (var w = new StreamWriter(app.GetStream()))
                    w.Write("<Properties xmlns=\"http://schemas.openxmlformats.org/officeDocument/2006/extended-properties\"><TotalTime>45</TotalTime><Pages>2</Pages><Characters>1200</Characters></Properties>");
                package.CreateRelationship(app.Uri, TargetMode.Internal, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties");
            }
            return path;
        }

        [Fact]
        public void DocumentReaderAddsSuffixesAndRevisionOnlyToValuesPresent()
        {
            cMetadataDocument full = UtilMetadataDocument.GetMeta(Docx("full.docx", true));
            Assert.Equal("Report", full.Title);
            Assert.Equal("Bob", full.Author);
            Assert.Equal("2 Pages", full.Pages);
            Assert.Equal("1200 Characters", full.Characters);
            // Pages and Characters gain their word, and Details joins the revision to the editing
            // time: a TotalTime of 45 minutes shows as 00:45:00.
            Assert.Equal("Rev 3, Editing 00:45:00", full.Details);

            cMetadataDocument bare = UtilMetadataDocument.GetMeta(Docx("bare.docx", false));
            // With no such values each field is an empty string, not null and not "0 Pages".
            Assert.Equal("", bare.Pages);
            Assert.Equal("", bare.Characters);
            Assert.Equal("", bare.Details);

            // A file that does not exist gives null, not an empty object.
            Assert.Null(UtilMetadataDocument.GetMeta(Path.Combine(dir, "missing.docx")));
        }

        [Fact]
        public void Mp3ReaderShowsLengthsUnderAnHourWithoutHoursAndGivesNullForUnreadableFiles()
        {
            // Two seconds of 8 kHz, 8-bit mono sound.
            string path = Path.Combine(dir, "tone.wav");
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // RIFF size is 36 header bytes after it plus the 16000 data bytes; the fmt chunk
                // is 16 bytes long.
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + 16000); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // PCM, one channel, 8000 samples a second, one byte a sample: 16000 bytes last
                // 16000 / 8000 = 2 seconds.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(16000); w.Write(new byte[16000]);
            }
            // Under an hour the length shows minutes and seconds only, so two seconds give 00:02;
            // the reader named for MP3 reads this WAV file too.
            Assert.Equal("00:02", UtilMetadataMP3.GetMeta(path).Length);
            Assert.Null(UtilMetadataMP3.GetMeta(Path.Combine(dir, "missing.mp3")));
        }

        [Fact]
        public void StripsAreChosenByExactLowerCaseExtension()
        {
            Assert.True(UtilMetadataVideo.isMetadataSupported("mkv"));
            // Matching is case sensitive: the upper-case form is refused.
            Assert.False(UtilMetadataVideo.isMetadataSupported("MKV"));
            Assert.True(UtilMetadataAudio.isMetadataSupported("flac"));
            // The extension is passed without its dot; with the dot it is refused.
            Assert.False(UtilMetadataAudio.isMetadataSupported(".flac"));
            Assert.True(UtilMetadataDocument.isMetadataSupported("docx"));
            Assert.True(UtilMetadataOther.isMetadataSupported("lnk"));
            Assert.False(UtilMetadataOther.isMetadataSupported("txt"));
        }

        [Fact]
        public void ExifDateStringGivesTheDateTakenAndZerosMeanUnset()
        {
            Assert.True(UtilMetadata.TryParseExifDateString("2020:05:01 13:45:10", out DateTime taken));
            Assert.Equal(new DateTime(2020, 5, 1, 13, 45, 10), taken);
            // A stamp of all zeros counts as unset: the parse returns false and sets the out value
            // to DateTime.MinValue.
            Assert.False(UtilMetadata.TryParseExifDateString("0000:00:00 00:00:00", out taken));
            Assert.Equal(DateTime.MinValue, taken);
        }

        [Fact]
        public void VideoReaderGivesTheCodecsFourCharactersAndTheFrameSize()
        {
            // An AVI header of one 320 x 240 H264 video stream and no frames.
            string path = Path.Combine(dir, "clip.avi");
            using (var w = new BinaryWriter(File.Create(path)))
            {
                Action<string> fcc = t => w.Write(Encoding.ASCII.GetBytes(t));
                // The RIFF size counts what follows it: the form type (4), the hdrl list header
                // (12), avih (8 + 56), the strl list header (12), strh (8 + 56), strf (8 + 40) and
                // the empty movi list (12).
                fcc("RIFF"); w.Write(4 + 12 + 8 + 56 + 12 + 8 + 56 + 8 + 40 + 12); fcc("AVI ");
                fcc("LIST"); w.Write(4 + 8 + 56 + 12 + 8 + 56 + 8 + 40); fcc("hdrl");
                // The main header gives 40000 microseconds a frame, zero frames, one stream and a
                // frame size of 320 by 240.
                fcc("avih"); w.Write(56); w.Write(40000); w.Write(new byte[12]); w.Write(0); w.Write(0); w.Write(1); w.Write(0); w.Write(320); w.Write(240); w.Write(new byte[16]);
                fcc("LIST"); w.Write(4 + 8 + 56 + 8 + 40); fcc("strl");
                fcc("strh"); w.Write(56); fcc("vids"); fcc("H264"); w.Write(new byte[8]); w.Write(1); w.Write(25); w.Write(new byte[32]);
                // The stream format is a 40-byte bitmap header: 320 x 240, one plane, 24 bits,
                // compression H264.
                fcc("strf"); w.Write(40); w.Write(40); w.Write(320); w.Write(240); w.Write((short)1); w.Write((short)24); fcc("H264"); w.Write(new byte[20]);
                fcc("LIST"); w.Write(4); fcc("movi");
            }
            cMetadataVideo meta = UtilMetadataVideo.GetMeta(path);
            Assert.Equal("H264", meta.FourCC);
            // The frame size comes back as width, " x ", height.
            Assert.Equal("320 x 240", meta.Resolution);
        }
    }
}
