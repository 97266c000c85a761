/*
 * A plain mutable holder for one audio file's tag strings, filled by UtilMetadataMP3.GetMeta and
 * drawn by MetadataMP3Block.
 */
namespace Melratra {
    public class cMetadataMP3 {
        string artist;
        string album;
        string song;
        string year;
        string length;
        string bitrate;
        string number;

        /// <summary>
        /// Each property passes straight through with no validation, and an unset one stays null.
        /// </summary>
        public string Artist { get => artist; set => artist = value; }
        public string Album { get => album; set => album = value; }
        public string Song { get => song; set => song = value; }
        public string Year { get => year; set => year = value; }
        public string Length { get => length; set => length = value; }
        public string Bitrate { get => bitrate; set => bitrate = value; }
        public string Number { get => number; set => number = value; }
    }
}
