/*
 * Shows one metadata panel for a file row, chosen from the row's file type and the user's
 * settings. Changing filetype runs a static callback. If thumbnails are off it does nothing;
 * otherwise it waits for scrolling to stop, clears the grid and calls the first enabled builder
 * whose type test passes. Each builder adds one panel, and the grid clips that panel to its own
 * bounds.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melratra
{
    class ctrlMeta : Grid
    {
        public ctrlMeta()
        {

            // Fixed left offset of 101 units; the other sides stay at zero.
            Margin = new Thickness(101, 0, 0,0);
            ClipToBounds = true;

        }

        public string filetype
        {
            get { return (string)GetValue(filetypeProperty); }
            set { SetValue(filetypeProperty, value); }
        }

        public static readonly DependencyProperty filetypeProperty =
            DependencyProperty.Register("filetype", typeof(string), typeof(ctrlMeta),
              new PropertyMetadata(OnMyDataChanged2));

        /// <summary>
        /// Being async void, this gives control back to WPF at its first await and resumes later on
        /// the UI thread.
        /// </summary>
        private static async void OnMyDataChanged2(
                DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (Melratra.Properties.Settings.Default.ShowThumbnails)
            {
                ctrlMeta m = obj as ctrlMeta;

                // A null type returns before the clear below, so any panel already shown stays in
                // place.
                if (m.filetype == null)
                    return;




                // Checks every 200 ms until scrolling ends. filetype is read only after the wait,
                // so the newest value decides the panel. If several callbacks are waiting, each
                // one clears the grid before it adds, so one panel remains.
                while (Blockers.ScrollingInProgress)
                {



                    await Task.Delay(200);


                }



                // Only the first matching branch runs, so the order sets priority: image support
                // is tested before the mp3, video and audio checks, and a type that several
                // helpers accept gets the earliest enabled one. The panel of the row's earlier type
                // goes first, so a row holds one panel.
                m.Children.Clear();
                // == compares type names exactly, with case, so only mp3, exe, lnk, msg and eml
                // reach those branches. exe, lnk and msg or eml share one builder but each has its
                // own setting. If no branch matches, the row stays empty.
                if (Properties.Settings.Default.MetaImageRow1 && UtilMetadata.isMetadataSupported((string)m.filetype))
                    m.CreateMetadataBlock();
                else if (Properties.Settings.Default.MetaMP3Row1 && (string)m.filetype == "mp3")
                    m.CreateMetadataMP3Block();
                else if ( Properties.Settings.Default.MetaVideoRow1 && UtilMetadataVideo.isMetadataSupported((string)m.filetype))
                    m.CreateMetadataVideoBlock();
                else if (Properties.Settings.Default.MetaDocumentRow1 && UtilMetadataDocument.isMetadataSupported((string)m.filetype))
                    m.CreateMetadataDocumentBlock();
                else if ( Properties.Settings.Default.MetaAudioRow1 && UtilMetadataAudio.isMetadataSupported((string)m.filetype))
                    m.CreateMetadataAudioBlock();
                else if ( Properties.Settings.Default.MetaExe && (string)m.filetype == "exe")
                    m.CreateOtherBlock();
                else if (Properties.Settings.Default.MetaLink && (string)m.filetype == "lnk")
                    m.CreateOtherBlock();
                else if ( Properties.Settings.Default.MetaOther
                        && ((string)m.filetype == "msg" || (string)m.filetype == "eml"))
                    m.CreateOtherBlock();
                else if (Properties.Settings.Default.MetaText && UtilMetadataTextContent.isMetadataSupported((string)m.filetype))
                    m.CreateTextContentBlock();
            }
        }
        public void CreateMetadataBlock()
        {



            MetadataBlock meta1 = new MetadataBlock();



            // The filetype callback clears the row first, so this is its only panel.
            Children.Add(meta1);


        }
        /// <summary>
        /// Like every builder here, this adds without clearing, so a call from outside the filetype
        /// callback would put a second panel over the existing one.
        /// </summary>
        public void CreateMetadataAudioBlock()
        {



            MetadataAudioBlock meta1 = new MetadataAudioBlock();



            Children.Add(meta1);


        }
        public void CreateMetadataMP3Block()
        {



            MetadataMP3Block meta1 = new MetadataMP3Block();



            Children.Add(meta1);


        }
        public void CreateMetadataVideoBlock()
        {



            MetadataVideoBlock meta1 = new MetadataVideoBlock();



            Children.Add(meta1);


        }
        public void CreateMetadataDocumentBlock()
        {



            MetadataDocumentBlock meta1 = new MetadataDocumentBlock();



            Children.Add(meta1);


        }
        public void CreateOtherBlock()
        {
            MetadataOtherBlock meta1 = new MetadataOtherBlock();

            Children.Add(meta1);


        }
        public void CreateTextContentBlock()
        {
            MetadataTextContentBlock meta1 = new MetadataTextContentBlock();

            Children.Add(meta1);


        }
    }
}
