/*
 * Detects whether certain third-party tools are present by probing for registry keys opened
 * read-only, without reading any values. Each check returns true if at least one of its keys
 * exists and false otherwise. The opened keys are disposed by the using declarations when the
 * method exits.
 */
using Microsoft.Win32;
using System.Runtime.CompilerServices;

namespace Melratra
{
    internal class HelperRegistry
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsGeoSetterInstalled()
        {
            using RegistryKey fileKey1 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\*\shellex\ContextMenuHandlers\GeoSetterShellExt", false);
            using RegistryKey fileKey2 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\*\shellex\ContextMenuHandlers\GeoSetterShellExt64", false);
            using RegistryKey folderKey1 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Folder\ShellEx\ContextMenuHandlers\GeoSetterShellExt", false);
            using RegistryKey folderKey2 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Folder\ShellEx\ContextMenuHandlers\GeoSetterShellExt64", false);

            if (fileKey1 != null || fileKey2 != null || folderKey1 != null || folderKey2 != null)
            {
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsBandizipInstalled()
        {
            using RegistryKey fileKey1 = Registry.ClassesRoot.OpenSubKey(@"Applications\Bandizip.exe\Shell\Open\Command", false);
            using RegistryKey fileKey2 = Registry.CurrentUser.OpenSubKey(@"Software\Bandizip", false);

            if (fileKey1 != null || fileKey2 != null)
            {
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsCairoInstalled()
        {
            using RegistryKey fileKey1 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CairoShell", false);

            if (fileKey1 != null)
            {
                return true;
            }
            return false;
        }
    }
}
