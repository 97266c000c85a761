// Stands in for Jam.Shell's SHCOLUMNID (not served by any registry here): a shell column, named by
// its property set (format id) and property id, with the columns the program reads by name.
using System;

namespace Jam.Shell
{
    public struct SHCOLUMNID
    {
        public readonly Guid fmtid;
        public readonly int pid;

        public SHCOLUMNID(Guid fmtid, int pid)
        {
            this.fmtid = fmtid;
            this.pid = pid;
        }

        internal static readonly Guid FMTID_SummaryInformation = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9");
        internal static readonly Guid FMTID_AudioSummaryInformation = new Guid("64440490-4C8B-11D1-8B70-080036B11A03");
        internal static readonly Guid FMTID_VideoSummaryInformation = new Guid("64440491-4C8B-11D1-8B70-080036B11A03");
        internal static readonly Guid FMTID_MusicInformation = new Guid("56A3372E-CE9C-11D2-9F0E-006097C686F6");
        internal static readonly Guid FMTID_Version = new Guid("0CEF7D53-FA64-11D1-A203-0000F81FEDEE");
        internal static readonly Guid FMTID_Link = new Guid("B9B4B3FC-2B51-4A42-B5D8-324146AFCF25");
        internal static readonly Guid FMTID_Storage = new Guid("28636AA6-953D-11D2-B5D6-00C04FD918D0");
        internal static readonly Guid FMTID_ItemTypeText = new Guid("B725F130-47EF-101A-A5F1-02608C9EEBAC");
        internal static readonly Guid FMTID_GPSLatitude = new Guid("8727CFFF-4868-4EC6-AD5B-81B98521D1AB");
        internal static readonly Guid FMTID_GPSLongitude = new Guid("C4C4DBB2-B593-466B-BBDA-D03D27D5E43A");
        internal static readonly Guid FMTID_GPSAltitude = new Guid("827EDB4F-5B73-44A7-891D-FDFFABEA35CA");
        internal static readonly Guid FMTID_GPSLatitudeRef = new Guid("029C0252-5B86-46C7-ACA0-2769FFC8E3D4");
        internal static readonly Guid FMTID_GPSLongitudeRef = new Guid("33DCF22B-28D5-464C-8035-1EE9EFD25278");

        public static readonly SHCOLUMNID ShellColumnSummaryTitle = new SHCOLUMNID(FMTID_SummaryInformation, 2);
        public static readonly SHCOLUMNID ShellColumnSummaryAuthors = new SHCOLUMNID(FMTID_SummaryInformation, 4);
        public static readonly SHCOLUMNID ShellColumnAudioLength = new SHCOLUMNID(FMTID_AudioSummaryInformation, 3);
        public static readonly SHCOLUMNID ShellColumnAudioBitrate = new SHCOLUMNID(FMTID_AudioSummaryInformation, 4);
        public static readonly SHCOLUMNID ShellColumnMusicAlbum = new SHCOLUMNID(FMTID_MusicInformation, 4);
        public static readonly SHCOLUMNID ShellColumnMusicYear = new SHCOLUMNID(FMTID_MusicInformation, 5);
        public static readonly SHCOLUMNID ShellColumnMusicTitlenumber = new SHCOLUMNID(FMTID_MusicInformation, 7);
        public static readonly SHCOLUMNID ShellColumnPerceivedType = new SHCOLUMNID(FMTID_Storage, 9);
        public static readonly SHCOLUMNID ShellColumnElementType = new SHCOLUMNID(FMTID_ItemTypeText, 4);
    }
}
