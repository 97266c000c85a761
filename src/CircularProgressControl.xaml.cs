/*
 * Draws a circular progress ring as a WPF shape whose arc grows clockwise from the top as Value
 * rises toward 100. Value is a dependency property that is clamped on every set and marked to
 * re-render. Each change therefore rebuilds the arc in DefiningGeometry from the current render
 * size.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Melratra
{
    public class CircularProgress : Shape
    {
        /// <summary>
        /// AffectsRender makes WPF redraw the shape whenever Value changes, and CoerceValue runs on
        /// each set before the value is stored.
        /// </summary>
        private static FrameworkPropertyMetadata valueMetadata = new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender, null, CoerceValue);
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(Double), typeof(CircularProgress), valueMetadata);

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Clamps the value into 0 to 99.999, because at a full 100 the arc would end on its own
        /// start point, and an arc between identical points draws nothing.
        /// </summary>
        private static object CoerceValue(DependencyObject depObj, object baseVal)
        {
            double val = (double)baseVal;
            val = Math.Min(val, 99.999);
            val = Math.Max(val, 0);

            return val;
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                StrokeThickness = 3;

                double start = 90;
                // The end angle counts down from 90 (the top) by Value percent of a full turn:
                // Value 25 gives 0 (three o'clock), and Value 75 gives -180 (nine o'clock).
                double arc = 90 - Value / 100 * 360;

                // The stroke thickness is subtracted so the stroke stays inside the render bounds,
                // and the result is clamped at 0 for a zero-sized control.
                double arcDeg = Math.Max(0, RenderSize.Width - StrokeThickness);
                double arcReg = Math.Max(0, RenderSize.Height - StrokeThickness);
                
                // begin position
                double xstart = (arcDeg / 2) * Math.Cos((start) * Math.PI / 180);
                double ystart = (arcReg / 2) * Math.Sin((start) * Math.PI / 180);

                // end position
                double xend = (arcDeg / 2) * Math.Cos((arc) * Math.PI / 180);
                double yend = (arcReg / 2) * Math.Sin((arc) * Math.PI / 180);

                StreamGeometry streamGeometry = new StreamGeometry();
                using (StreamGeometryContext ctx = streamGeometry.Open())
                {
                    // Y is subtracted because screen y grows downward while the sine assumes y up.
                    // The large-arc flag of the ArcTo call below turns on once start minus arc
                    // exceeds 180, which means Value above 50.
                    ctx.BeginFigure(new Point((RenderSize.Width / 2) + xstart, (RenderSize.Height / 2) - ystart), true, false);
                    // Draw "outer" circle
                    ctx.ArcTo(new Point((RenderSize.Width / 2) + xend, (RenderSize.Height / 2) - yend), new Size(arcDeg / 2, arcReg / 2), 0, (start - arc) > 180, SweepDirection.Clockwise, true, false);
                }

                return streamGeometry;
            }
        }
    }
}
