using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Melratra
{
    /// <summary>
    /// Test panel that draws a fixed sentence as one glyph run from the shared typeface.
    /// </summary>
    class TextBlockGlyph : Panel
    {
        private TextData mTextData;
        private string Text;
        private GlyphRun run;

        public TextBlockGlyph()
        {
            Text = "The quick brown fox";
            // Requires MainWindow.textData and its typeface to be set before this panel is built.
            mTextData = MainWindow.textData;
            ushort[] Glyphs = new ushort[Text.Length];
            double[] advanceWidths = new double[Text.Length];
            int fontSize = 12;
            double totalWidth = 0;

            // Get glyphs for the characters, calculate their sizes, and add them to the run
            for (int i = 0; i < Text.Length; i++)
            {
                // For simple scripts, we can just turn a character into a glyph with a character-to-glyph map
                ushort glyphIndex;
                // A character missing from the map leaves index 0, so it draws as that glyph.
                mTextData.cachedTypeface.CharacterToGlyphMap.TryGetValue((int)Text[i], out glyphIndex);
                Glyphs[i] = glyphIndex;

                // Figure out the advance widths of each character based on the size they're rendered at
                double w = mTextData.cachedTypeface.AdvanceWidths[glyphIndex] * fontSize;
                advanceWidths[i] = w;
                totalWidth += w;
            }

            // Ignore pixel snapping and other positioning
            run = new GlyphRun(
                    mTextData.cachedTypeface, //glyphTypeface
                    0, //bidiLevel
                    false, //isSideways
                    fontSize,  //renderingEmSize
                    Glyphs, //glyphIndices
                    new Point(0, Math.Round(mTextData.cachedTypeface.Baseline * fontSize)), //baselineOrigin
                    advanceWidths, //advanceWidths
                    null, //glyphOffsets
                    null, //characters
                    null, //deviceFontName
                    null, //clusterMap
                    null, //caretStops
                    null //language
                    );
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Uses the shared brush at draw time, so changing it affects the next render.
            drawingContext.DrawGlyphRun(MainWindow.textData.brush, run);

            // Raise the event through the dispatcher, after rendering
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => OnFrameRendered(EventArgs.Empty)));
        }

        public event EventHandler FrameRendered;
        protected virtual void OnFrameRendered(EventArgs e)
        {
            if (FrameRendered != null)
            {
                FrameRendered(this, e);
            }
        }

    }

    public class TextData
    {
        public GlyphTypeface cachedTypeface;
        public GlyphRun run;
        public Brush brush = new SolidColorBrush(Colors.Black);
    }

}
