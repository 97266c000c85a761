namespace Melratra
{
    /// <summary>
    /// What the items of a context menu or toolbar action are, and where they were picked.
    /// </summary>
    public enum FileItemType
    {
        UNKNOWN,
        FILE,
        FOLDER_ACTIVE,
        FOLDER_IN_FF,
        FOLDER_FLB,
        FOLDER_PATH,
        MIXED,
        Drive
    }
}
