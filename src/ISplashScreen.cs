namespace Melratra
{
    /// <summary>
    /// What the start and the main window call on the splash. The splash runs on its own thread,
    /// so each member hands its work to the splash's dispatcher.
    /// </summary>
    public interface ISplashScreen
    {
        void AddMessage(string message);
        void LoadComplete();
    }
}
