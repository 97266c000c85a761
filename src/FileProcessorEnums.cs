namespace Melratra
{
    /// <summary>
    /// Kinds of rename rule, in the order of RenameRuleData.SelectedRuleTypeIndex.
    /// </summary>
    public enum RuleTypeEnum
    {
        Simple,
        RegEx,
        MP3,
        Image,
        Video,
        Document
    }

    public enum ResizeModeEnum
    {
        FitProportional,
        FitWithin,
        MinimumSize,
        FixedWidth,
        FixedHeight
    }

    /// <summary>
    /// Rotation of a converted image; each value is the clockwise angle in degrees.
    /// </summary>
    public enum RotateModeEnum
    {
        None = 0,
        R0 = 0,
        RLeft = 270,
        RRight = 90,
        R180 = 180
    }
}
