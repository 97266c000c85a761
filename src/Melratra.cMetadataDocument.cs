/*
 * Holds document metadata for MetadataDocumentBlock and reads it from shell property columns of
 * Office file types. GetMeta fetches the raw column text and then turns it into display strings.
 * Counts get a unit word, and the revision and last editor are merged into one Details line.
 */
using System;



namespace Melratra
{
    public class cMetadataDocument
    {
        private string _Author;
        public string Author
        {
            get => _Author;
            set => _Author = value;
        }
        private string _Characters;
        public string Characters
        {
            get => _Characters;
            set => _Characters = value;
        }
        private string _Pages;
        public string Pages
        {
            get => _Pages;
            set => _Pages = value;
        }
        private string _Details;
        public string Details
        {
            get => _Details;
            set => _Details = value;
        }
        private string _Title;
        public string Title
        {
            get => _Title;
            set => _Title = value;
        }
    }

    static class UtilMetadataDocument
    {
        /// <summary>
        /// Matches exact, case-sensitive, lowercase extension names written without a dot.
        /// </summary>
        static string[] MetadataSuportedFormatsArray = new string[]{ "doc", "xls", "docx", "xlsx" };
        public static bool isMetadataSupported(string FileType)
        {
           if(Array.IndexOf(MetadataSuportedFormatsArray,FileType) > -1)
           {
                return true;
           }
           else { return false; }
        }
        public static cMetadataDocument GetMeta(string mypath)
        {
            cMetadataDocument metadata = new cMetadataDocument();
            // Author, Characters, Details and Title start as empty strings, while Pages stays null
            // until the shell read assigns it.
            metadata.Author = "";
            metadata.Characters = "";
            metadata.Details = "";
            metadata.Title = "";
            // The revision and last editor are kept only in locals; they reach the result only
            // through the combined Details text.
            string LastModifiedBy, Revision;
            try
            {
               
                using (var shell = new Jam.Shell.ShellBrowser(mypath))
                {

                    metadata.Author = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 8), false);
                    metadata.Pages = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 14), false);
                    metadata.Characters = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 16), false);
                    LastModifiedBy = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 10), false);
                    Revision = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 9), false);
                    metadata.Title = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 2), false);

                }
            }
            catch
            {
                // A failure anywhere in the read returns null instead of partly filled metadata.
                return null;
            }

            // Blank counts are left unchanged; otherwise a value of "12" becomes "12 Pages", and
            // Characters gets " Characters" in the same way.
            if(!string.IsNullOrWhiteSpace(metadata.Pages))
                metadata.Pages = metadata.Pages + " Pages";

            if(!string.IsNullOrWhiteSpace(metadata.Characters))
                metadata.Characters = metadata.Characters + " Characters";

            // Details is built only when a revision exists. A revision of "3" gives "Rev 3", and a
            // known last editor appends ", Editing " followed by the name. An editor without a
            // revision is dropped.
            if (!string.IsNullOrWhiteSpace(Revision))
            {
                metadata.Details = "Rev " + Revision;
                if(!string.IsNullOrWhiteSpace(LastModifiedBy))
                    metadata.Details = metadata.Details +", Editing " + LastModifiedBy;
            }

            return metadata;
        }




    }
}
