/*
 * Reads video properties for a file through a Jam.Shell.ShellBrowser and turns the raw shell
 * column text into display strings. isMetadataSupported checks an extension against a fixed list.
 * GetMeta fetches and reformats resolution, frame rate, codec, bitrate and length into a
 * cMetadataVideo, and FourCC turns the numeric codec value into its four characters. GetMeta
 * returns null when the shell read throws; otherwise fields it did not read stay empty strings.
 */
using System;
using System.Linq;
using Melratra;

namespace Melratra
{
    /// <summary>
    /// Plain holder of display-ready strings; GetMeta sets every property, using an empty string
    /// where no value was read.
    /// </summary>
    public class cMetadataVideo
    {
        public string Resolution { get; set; }
        public string Framerate { get; set; }
        public string FourCC { get; set; }
        public string Bitrate { get; set; }
        public string Length { get; set; }
    }

    static class  UtilMetadataVideo
    {
        /// <summary>
        /// Extensions without a leading dot, all lower case, filled once by the static constructor.
        /// </summary>
        static string[] MetadataSuportedFormatsArray;

        static UtilMetadataVideo()
        {
                MetadataSuportedFormatsArray = new[]
                {
                    "mp4", "avi", "mov", "wmv", "mpg", "mpeg", "3g2", "3gp", "mkv", "webm", "ogv"
                };
        }

        public static bool isMetadataSupported(string FileType)
        {
            // Array.IndexOf compares with ordinary string equality, so "MP4" or ".mp4" do not
            // match. A null FileType simply gives -1 and false.
            if (Array.IndexOf(MetadataSuportedFormatsArray, FileType) > -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static cMetadataVideo GetMeta(string mypath)
        {
            // Every field starts empty so the reformatting steps below can test length and
            // whitespace without a null check when a column is not read.
            cMetadataVideo m = new cMetadataVideo();
            m.Resolution = "";
            m.Framerate = "";
            m.FourCC = "";
            m.Bitrate = "";
            m.Length = "";

            try
            {
                // Any exception while opening the path or reading a column lands in the catch
                // below and makes the whole call return null, so callers get no partly filled
                // record.
                using(var shellBrowser = new Jam.Shell.ShellBrowser(mypath))
                {
                    string width = shellBrowser.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 3), false);
                    string height = shellBrowser.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 4), false);

                    // Resolution is set only when width has text, and the height is joined as
                    // read, so "1920" and "1080" give "1920 x 1080".
                    if(!string.IsNullOrWhiteSpace(width))
                        m.Resolution = width + " x " + height;

                    m.Bitrate = shellBrowser.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 43), false);//Bitrate
                    m.FourCC = shellBrowser.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 44), false);//FourCC
                    m.Framerate = shellBrowser.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 6), false);
                    m.Length = shellBrowser.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnAudioLength, false);
                }
            }
            catch
            {
                return null;
            }
            var culture = System.Globalization.CultureInfo.InvariantCulture;

            //Length
            TimeSpan t;
            // Only a length below one hour is shortened, so "00:03:07" becomes "03:07" while
            // "01:03:07" stays as read. Text that does not parse is left untouched.
            if (TimeSpan.TryParse(m.Length, out t))
            {
                if (t.Hours == 0)
                    m.Length = t.ToString(@"mm\:ss");
            }

            //Framerate
            //Get only first value. Sometimes Shell.RawValue will returns two or three floats, like 29 /1 29.97002997002997 
            if (m.Framerate.Length > 0)
            {
                m.Framerate = m.Framerate.Split(' ').First();
            }

            //FourCC Convert to ASCII returns four non-ascii characters so we have to convert back to ASCII to avoid Shell.Rawvalue bug
            if (!string.IsNullOrWhiteSpace(m.FourCC))
            {
                // The text "20" is shown as "RAW" and not decoded. Any other text is read as a
                // decimal unsigned number and unpacked by FourCC.
                if(m.FourCC == "20")
                    m.FourCC = "RAW";
                else
                    m.FourCC = FourCC(Convert.ToUInt32(m.FourCC));
            }


            //Birtrate
            if (!string.IsNullOrWhiteSpace(m.Bitrate))
            {
                // Every non-digit is stripped, so "5500 kbps" becomes 5500, which is above 1000
                // and shows as "5.5mbps"; 5000 shows as "5mbps" because "#.#" drops a zero
                // decimal. Values up to 1000, or text that fails to parse (bit stays 0), keep the
                // original string.
                string val = System.Text.RegularExpressions.Regex.Replace(m.Bitrate, @"[^\d]", "");
                int bit = 0;
                int.TryParse(val, out bit);

                if (bit > 1000)
                    m.Bitrate = (bit / 1000.0).ToString("#.#") + "mbps";
            }

            return m;
        }


        //Converts a numeric FourCC codec value back into its four-character string
        public static string FourCC(uint value)
        {
            uint convertvalue = value;
            // The low byte becomes the first character and the high byte the fourth, so 0x34363248
            // gives 'H','2','6','4' = "H264".
            string returnstring = new string(new char[] { (char)(value & 0xFF), (char)((value & 0xFF00) >> 8),
                                        (char)((value & 0xFF0000) >> 16), (char)((value & 0xFF000000) >> 24) });
            return returnstring;
        }

    }
}
