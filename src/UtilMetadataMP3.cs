/*
 * Collects an audio file's tags through shell property columns into a cMetadataMP3. It returns
 * null if the shell lookup throws; otherwise it shortens lengths under an hour to minutes and
 * seconds.
 */
using System.Runtime.CompilerServices;

namespace Melratra {
    static class UtilMetadataMP3 {

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static cMetadataMP3 GetMeta(string mypath) {

            cMetadataMP3 meta = new cMetadataMP3();

            try {

                using (var Shell = new Jam.Shell.ShellBrowser(mypath)) {

                    meta.Artist = Shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnSummaryAuthors, false);
                    meta.Album = Shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnMusicAlbum, false);
                    meta.Song = Shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnSummaryTitle, false);
                    meta.Year = Shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnMusicYear, false);
                    meta.Length = Shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnAudioLength, false);
                    meta.Bitrate = Shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnAudioBitrate, false);
                    meta.Number = Shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnMusicTitlenumber, false);

                }

            } catch {
                // A null result, rather than an empty object, tells the caller that the read
                // failed.
                return null;
            }

            // "00:03:25" parses with zero hours and becomes "03:25"; lengths of an hour or more,
            // and text that does not parse, are kept as the shell returned them.
            if (System.TimeSpan.TryParse(meta.Length, out System.TimeSpan interval)) {
                if (interval.Hours == 0) meta.Length = interval.ToString(@"mm\:ss");
            }

            return meta;
        }
    }
}
