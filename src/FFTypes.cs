namespace Melratra
{
    /// <summary>
    /// The job of an FFControl: a folder browser pane, the watcher, the search results or the
    /// drop list.
    /// </summary>
    public enum FFTypes
    {
        NONE,
        BROWSER,
        WATCHER,
        SEARCHER,
        DROPLIST
    }
}
