/*
 * Holds the audio fields shown by MetadataAudioBlock and fills them from Windows shell property
 * columns. isMetadataSupported tells whether a file type is in the audio list, and GetMeta reads
 * the values for a path. The values stay as the text strings the shell returns, and a failed read
 * yields null rather than a partly filled object.
 */
using System;



namespace Melratra
{
    /// <summary>
    /// Plain string holder; values are not parsed or converted.
    /// </summary>
    public class cMetadataAudio
    {
        private string _Format;
        public string Format
        {
            get => _Format;
            set => _Format = value;
        }

        private string _SampleRate;
        public string SampleRate
        {
            get => _SampleRate;
            set => _SampleRate = value;
        }
        private string _SampleSize;
        public string SampleSize
        {
            get => _SampleSize;
            set => _SampleSize = value;
        }
        private string _Bitrate;
        public string Bitrate
        {
            get => _Bitrate;
            set => _Bitrate = value;
        }
        private string _Channels;
        public string Channels
        {
            get => _Channels;
            set => _Channels = value;
        }
        private string _Length;
        public string Length
        {
            get => _Length;
            set => _Length = value;
        }
    }

    static class UtilMetadataAudio
    {
        /// <summary>
        /// The names are lowercase with no leading dot, and Array.IndexOf compares them exactly, so
        /// "WAV" or ".wav" does not match.
        /// </summary>
        static string[] MetadataSuportedFormatsArray = new string[]{ "wav", "aac", "wma", "flac", "ogg", "aiff", "m4a" };
        public static bool isMetadataSupported(string FileType)
        {
           if(Array.IndexOf(MetadataSuportedFormatsArray,FileType) > -1)
           {
                return true;
           }
           else { return false; }
        }
        /// <summary>
        /// Opens a ShellBrowser on the path and reads each field as the display text of a shell
        /// column, selected by a format GUID and a property number; the using block disposes the
        /// browser.
        /// </summary>
        public static cMetadataAudio GetMeta(string mypath)
        {
            cMetadataAudio metadata = new cMetadataAudio();
            try
            {
                using (var shell = new Jam.Shell.ShellBrowser(mypath))
                {

                    metadata.Channels = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 7), false);
                    metadata.Format = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 10), false);
                    metadata.SampleRate = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 5), false);
                    metadata.SampleSize = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 6), false);
                    metadata.Bitrate = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 4), false);
                    string test = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 44), false);
                    metadata.Length = shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnAudioLength, false);
                }
            }
            catch
            {
                // Any exception while opening the path or reading a column discards the whole
                // object and returns null.
                return null;
            }

   

            return metadata;
        }




    }
}
