/*
 * Declares the window's routed commands as static RoutedUICommand objects, each built from a
 * display text, a name equal to its field name and Commands as owner type. Being routed, an
 * executed command travels up the element tree from its target until a CommandBinding handles it,
 * so one handler on the window serves every button and menu item that names the command. A menu
 * item bound to a command and given no header of its own shows the command's display text.
 */
using System.Windows.Input;

namespace Melratra
{
    /// <summary>
    /// The window's routed commands. MainWindow.xaml binds each one to its *_Executed (and
    /// *_CanExecute) handler; none carries a key gesture, because the key handlers of the window
    /// and the panes already serve the shortcuts.
    /// </summary>
    public static class Commands
    {
        // Navigation; the parameter is the pane number, 0 for the last used pane.
        public static readonly RoutedUICommand CommandNavigateBack = new RoutedUICommand("Back", "CommandNavigateBack", typeof(Commands));
        /// <summary>
        /// Renaming any of these fields also breaks the references to it in MainWindow.xaml, since
        /// the XAML names the command by its field.
        /// </summary>
        public static readonly RoutedUICommand CommandNavigateForward = new RoutedUICommand("Forward", "CommandNavigateForward", typeof(Commands));
        public static readonly RoutedUICommand CommandNavigateUp = new RoutedUICommand("Up", "CommandNavigateUp", typeof(Commands));

        // The parameter is the archive's full path.
        public static readonly RoutedUICommand CommandOpenArchive = new RoutedUICommand("Open archive", "CommandOpenArchive", typeof(Commands));

        // Between the two panes.
        public static readonly RoutedUICommand CommandInterpanelSwap = new RoutedUICommand("Swap panels", "CommandInterpanelSwap", typeof(Commands));
        /// <summary>
        /// The direction is fixed in each command, so each direction has a command and handler of
        /// its own; the text names the panel that receives the items.
        /// </summary>
        public static readonly RoutedUICommand CommandInterpanelCopyRight = new RoutedUICommand("Copy to right panel", "CommandInterpanelCopyRight", typeof(Commands));
        public static readonly RoutedUICommand CommandInterpanelCopyLeft = new RoutedUICommand("Copy to left panel", "CommandInterpanelCopyLeft", typeof(Commands));
        public static readonly RoutedUICommand CommandInterpanelMoveRight = new RoutedUICommand("Move to right panel", "CommandInterpanelMoveRight", typeof(Commands));
        public static readonly RoutedUICommand CommandInterpanelMoveLeft = new RoutedUICommand("Move to left panel", "CommandInterpanelMoveLeft", typeof(Commands));

        // Toolbar, acting on the focused pane.
        public static readonly RoutedUICommand CommandToolbarNewFile = new RoutedUICommand("New file", "CommandToolbarNewFile", typeof(Commands));
        /// <summary>
        /// These are separate from the menu commands below, so that the toolbar can act on the
        /// focused pane and the menu on the last used one.
        /// </summary>
        public static readonly RoutedUICommand CommandToolbarNewFolder = new RoutedUICommand("New folder", "CommandToolbarNewFolder", typeof(Commands));
        public static readonly RoutedUICommand CommandToolbarNewNote = new RoutedUICommand("New note", "CommandToolbarNewNote", typeof(Commands));
        public static readonly RoutedUICommand CommandToolbarCut = new RoutedUICommand("Cut", "CommandToolbarCut", typeof(Commands));
        public static readonly RoutedUICommand CommandToolbarCopy = new RoutedUICommand("Copy", "CommandToolbarCopy", typeof(Commands));
        public static readonly RoutedUICommand CommandToolbarPaste = new RoutedUICommand("Paste", "CommandToolbarPaste", typeof(Commands));
        public static readonly RoutedUICommand CommandToolbarRename = new RoutedUICommand("Rename", "CommandToolbarRename", typeof(Commands));
        public static readonly RoutedUICommand CommandToolbarDelete = new RoutedUICommand("Delete", "CommandToolbarDelete", typeof(Commands));
        /// <summary>
        /// The toolbar's counterpart of CommandCMDOpen, with its own text.
        /// </summary>
        public static readonly RoutedUICommand CommandToolbarCMD = new RoutedUICommand("Terminal", "CommandToolbarCMD", typeof(Commands));
        public static readonly RoutedUICommand CommandToolbarPreview = new RoutedUICommand("Preview", "CommandToolbarPreview", typeof(Commands));

        // Menu, acting on the last used pane.
        public static readonly RoutedUICommand CommandClipboardFilesCopy = new RoutedUICommand("Copy to clipboard", "CommandClipboardFilesCopy", typeof(Commands));
        public static readonly RoutedUICommand CommandClipboardFilesCut = new RoutedUICommand("Cut to clipboard", "CommandClipboardFilesCut", typeof(Commands));
        /// <summary>
        /// The text sets this paste apart from the toolbar's Paste.
        /// </summary>
        public static readonly RoutedUICommand CommandClipboardPaste = new RoutedUICommand("Paste (Windows)", "CommandClipboardPaste", typeof(Commands));
        public static readonly RoutedUICommand CommandCopyFiles = new RoutedUICommand("Copy left to right", "CommandCopyFiles", typeof(Commands));
        public static readonly RoutedUICommand CommandMoveFiles = new RoutedUICommand("Move left to right", "CommandMoveFiles", typeof(Commands));
        /// <summary>
        /// The 2 suffix marks the right-to-left direction of the pair above, as the texts show.
        /// </summary>
        public static readonly RoutedUICommand CommandCopyFiles2 = new RoutedUICommand("Copy right to left", "CommandCopyFiles2", typeof(Commands));
        public static readonly RoutedUICommand CommandMoveFiles2 = new RoutedUICommand("Move right to left", "CommandMoveFiles2", typeof(Commands));
        /// <summary>
        /// The trailing ellipsis in these texts follows the menu convention for an entry that asks
        /// for more input before it acts.
        /// </summary>
        public static readonly RoutedUICommand CommandToDoOpen = new RoutedUICommand("New to-do…", "CommandToDoOpen", typeof(Commands));
        public static readonly RoutedUICommand CommandNewFileOpen = new RoutedUICommand("New file…", "CommandNewFileOpen", typeof(Commands));
        public static readonly RoutedUICommand CommandNewFolderOpen = new RoutedUICommand("New folder…", "CommandNewFolderOpen", typeof(Commands));
        public static readonly RoutedUICommand CommandRename = new RoutedUICommand("Rename…", "CommandRename", typeof(Commands));
        public static readonly RoutedUICommand CommandCMDOpen = new RoutedUICommand("Command prompt", "CommandCMDOpen", typeof(Commands));
    }
}
