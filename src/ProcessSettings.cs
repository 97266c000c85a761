// Ignore Spelling: Melratra mscorlib System dll localhost AD sRGB

using System;

namespace Melratra
{
    /// <summary>
    /// holds the definition of a process
    /// </summary>
    public class ProcessSettings
    {
        /// <summary>
        /// Paired strings describing the requested operation; stays null until assigned.
        /// </summary>
        public Tuple<string, string> Operation;

        /// <summary>
        /// Each b-prefixed flag goes with the group of values declared after it. All of these flags
        /// default to false.
        /// </summary>
        public bool bSequentialNumberFiles = false;
        public int SequentialNumberFilesStart = 0;

        public bool bResize = false;
        /// <summary>
        /// Width, Height, interpolation and filter all start at zero or Undefined until a resize is
        /// configured.
        /// </summary>
        public uint Width = 0;
        public uint Height = 0;
        public ImageMagick.PixelInterpolateMethod pixelInterpolateMethod = ImageMagick.PixelInterpolateMethod.Undefined;
        public ImageMagick.FilterType filterType = ImageMagick.FilterType.Undefined;
        public ResizeModeEnum ResizeMode = ResizeModeEnum.FitProportional;
        public bool ResizeLargerOnly = false;

        public bool bChangeDPI = false;
        public double DPIX = 0.0;
        public double DPIY = 0.0;

        /// <summary>
        /// Rotation has no enabling flag of its own and defaults to None.
        /// </summary>
        public RotateModeEnum Rotate = RotateModeEnum.None;

        public bool bChangeColorProfile = false;
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public ImageMagick.ColorProfile ImageColorProfile;

        public bool bChangeImageQuality = false;
        /// <summary>
        /// Holds 50 by default even while bChangeImageQuality is false.
        /// </summary>
        public int ImageQuality = 50;

        public bool bAddWatermark = false;

        public string WatermarkText = "";
        public ImageMagick.Gravity WatermarkGravity = ImageMagick.Gravity.Undefined;

        public string ReplacementForInvalid = "_";

        public bool CMDRedirect = false;
    }
}
