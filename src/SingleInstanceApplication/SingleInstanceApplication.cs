/*
 * InstanceProxy derives from MarshalByRefObject, so calls to SetCommandLineArgs can cross an
 * application domain boundary by proxy. The first-instance flag and the arguments are stored in
 * static properties, readable anywhere in the receiving domain. InstanceCallbackEventArgs carries
 * the same two values to event handlers, and only this assembly can construct it.
 */
using System;
using System.Security.Permissions;
using System.Windows;

namespace SingleInstanceApplication
{
    [Serializable]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    class InstanceProxy : MarshalByRefObject
    {
        static public bool IsFirstInstance { get; internal set; }
        static public string[] CommandLineArgs { get; internal set; }
        public void SetCommandLineArgs(bool isFirstInstance, string[] commandLineArgs)
        {
            IsFirstInstance = isFirstInstance;
            CommandLineArgs = commandLineArgs;
        }
    }

    public class InstanceCallbackEventArgs : EventArgs
    {
        internal InstanceCallbackEventArgs(bool isFirstInstance,
            string[] commandLineArgs)
        {
            IsFirstInstance = isFirstInstance;
            CommandLineArgs = commandLineArgs;
        }
        public bool IsFirstInstance { get; private set; }
        public string[] CommandLineArgs { get; private set; }
    }
}
