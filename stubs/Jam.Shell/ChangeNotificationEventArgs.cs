// Stands in for Jam.Shell's change notification types (not served by any registry here): the kind
// of file system change and the paths it concerns, as FFControl.ProcessChange reads them.
using System;

namespace Jam.Shell
{
    public enum NotificationEvents
    {
        ItemCreated,
        ItemDeleted,
        ItemUpdated,
        ItemRenamed,
        DirectoryCreated,
        DirectoryDeleted,
        DirectoryRenamed,
    }

    public class ChangeNotificationEventArgs : EventArgs
    {
        public ChangeNotificationEventArgs(NotificationEvents notificationEvent, string path1, string path2)
        {
            Event = notificationEvent;
            Path1 = path1;
            Path2 = path2;
        }

        public NotificationEvents Event { get; private set; }

        /// <summary>
        /// The item changed; for a rename, its old path.
        /// </summary>
        public string Path1 { get; private set; }

        /// <summary>
        /// For a rename, the new path; otherwise null.
        /// </summary>
        public string Path2 { get; private set; }
    }
}
