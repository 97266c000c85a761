using System.Threading.Tasks;

namespace Melratra
{
    /// <summary>
    /// The STA schedulers for the shell work of the lists. Each job has its own queue, so that
    /// slow thumbnails do not hold up the icons; FFControl clears the queues of a folder it
    /// leaves.
    /// </summary>
    public static class FactorySTA
    {
        public static readonly StaTaskScheduler MyStaIcon = new StaTaskScheduler(2, "MyStaIcon");
        public static readonly StaTaskScheduler MyStaThumb = new StaTaskScheduler(2, "MyStaThumb");
        public static readonly StaTaskScheduler MyStaMetadata = new StaTaskScheduler(1, "MyStaMetadata");
        public static readonly StaTaskScheduler MyStaFolderSize = new StaTaskScheduler(1, "MyStaFolderSize");
    }

    /// <summary>
    /// The preview pane's work (shell thumbnails and info tips) runs on one STA thread, one
    /// request after the other.
    /// </summary>
    public static class FactoryPreview
    {
        public static readonly TaskFactory factory = new TaskFactory(new StaTaskScheduler(1, "FactoryPreview"));
    }

    /// <summary>
    /// Reverse DNS lookups of the network list run on a few threads of their own, so many slow
    /// lookups do not fill the thread pool.
    /// </summary>
    public static class FactoryIPResolve
    {
        public static readonly TaskFactory factory = new TaskFactory(new StaTaskScheduler(4, "FactoryIPResolve"));
    }
}
