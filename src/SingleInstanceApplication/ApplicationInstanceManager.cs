using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;

namespace SingleInstanceApplication
{
    /// <summary>
    /// One instance per user: the first start owns a named mutex and serves an InstanceProxy over
    /// an IPC channel; a later start hands its command-line arguments to that proxy, signals the
    /// first and reports false so it can exit.
    /// </summary>
    public static class ApplicationInstanceManager
    {
        private const string ProxyUri = "InstanceProxy";

        /// <summary>
        /// Held for the life of the first instance, so the name stays taken until it exits.
        /// </summary>
        private static Mutex instanceMutex;
        private static EventWaitHandle argumentsWaiting;
        private static RegisteredWaitHandle argumentsWait;
        private static IpcServerChannel serverChannel;

        /// <summary>
        /// Returns true in the first instance, which from then on raises callback (on a pool
        /// thread) each time a later start hands over its arguments. Returns false in a later
        /// start once its arguments are handed over.
        /// </summary>
        public static bool CreateSingleInstance(string name, string[] commandLineArgs, EventHandler<InstanceCallbackEventArgs> callback)
        {
            // Per user, so two users on one machine each get their own instance.
            string uniqueName = name + "_" + Environment.UserDomainName + "_" + Environment.UserName;

            bool createdNew;
            Mutex mutex = new Mutex(true, uniqueName + "_Mutex", out createdNew);
            if (createdNew)
            {
                instanceMutex = mutex;

                argumentsWaiting = new EventWaitHandle(false, EventResetMode.AutoReset, uniqueName + "_Arguments");
                argumentsWait = ThreadPool.RegisterWaitForSingleObject(argumentsWaiting, delegate
                {
                    // The proxy's static properties now hold what the later start sent.
                    callback?.Invoke(null, new InstanceCallbackEventArgs(InstanceProxy.IsFirstInstance, InstanceProxy.CommandLineArgs));
                }, null, Timeout.Infinite, false);

                serverChannel = new IpcServerChannel(uniqueName, uniqueName);
                ChannelServices.RegisterChannel(serverChannel, false);
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(InstanceProxy), ProxyUri, WellKnownObjectMode.Singleton);
                return true;
            }

            mutex.Close();
            HandOver(uniqueName, commandLineArgs);
            return false;
        }

        private static void HandOver(string uniqueName, string[] commandLineArgs)
        {
            IpcClientChannel clientChannel = new IpcClientChannel();
            ChannelServices.RegisterChannel(clientChannel, false);
            try
            {
                InstanceProxy proxy = (InstanceProxy)Activator.GetObject(typeof(InstanceProxy), "ipc://" + uniqueName + "/" + ProxyUri);
                proxy.SetCommandLineArgs(false, commandLineArgs);

                EventWaitHandle signal;
                if (EventWaitHandle.TryOpenExisting(uniqueName + "_Arguments", out signal))
                {
                    signal.Set();
                    signal.Close();
                }
            }
            catch (Exception)
            {
                // The first instance is still starting or already closing: nothing takes the
                // arguments, and this start exits all the same.
            }
            finally
            {
                ChannelServices.UnregisterChannel(clientChannel);
            }
        }
    }
}
