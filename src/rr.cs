/*
 * Browses the local network. cNetwork checks whether one host answers a ping and lists a
 * computer's disk shares as ShareData with full UNC paths. PortScanner pings .1 to .254 under the
 * local IPv4 prefix all at once, collects the hosts that answer in a static list under a lock, and
 * blocks on a CountdownEvent until every ping has reported. It then raises ProbeCompleted with
 * that list. ComputerData shows its IP as the name until a background reverse-DNS lookup supplies
 * a host name, and cPathHistory keeps visited paths newest-first with a back/forward cursor.
 */
using System;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.ComponentModel;


namespace Melratra
{
    class cNetwork
    {
        /// <summary>
        /// Sends one ping with default settings and returns true only on a Success status; a
        /// PingException is swallowed and also gives false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool computerExists(string computer)
        {
            bool result = false;

            Ping test;
            test = new System.Net.NetworkInformation.Ping();
            try
            {
                PingReply reply = test.Send(computer);
                result = (reply.Status == IPStatus.Success);
            }
            catch (PingException) { }

            return result;
        }

        /// <summary>
        /// The UNC root is built as "\\compname\". With prompt set, any existing connection to it
        /// is dropped and remade with null credentials before the shares are listed. Only shares of
        /// type 0 (disk shares in SHARE_INFO_1) are kept, so special shares are left out because
        /// their type carries the special flag. For example, compname "srv" and share "docs" give
        /// "\\srv\docs".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ObservableCollection<Object> GetSharedDrives ( string compname,  bool prompt ) 
        {
        string name = @"\\" + compname + "\\";
        string netresult = string.Empty;
       
        if (prompt)
        {
            ConnectToNas.PinvokeWindowsNetworking.disconnectRemote(name);
            netresult = ConnectToNas.PinvokeWindowsNetworking.connectToRemote(name, null, null, true);
        }

        ObservableCollection<Object> datas = new ObservableCollection<object>();

        GetNetShares netshares = new GetNetShares();

        GetNetShares.SHARE_INFO_1[] enN = netshares.EnumNetShares(compname);
        foreach (GetNetShares.SHARE_INFO_1 shares in enN)
        {
            if (shares.shi1_type==0)
            {
            string netname = shares.shi1_netname.ToString();
            datas.Add(new ShareData (netname, name+netname));
            }
        }

            return datas;
        }
    }


/// <summary>
/// Payload of ProbeCompleted holding the addresses that answered.
/// </summary>
public class PingProbeCompletedArguments : EventArgs
{
    public List<string> ip_adresses_list_of_host;
}

public class PortScanner
{
    public event PingProbeCompleted ProbeCompleted;
    /// <summary>
    /// These fields are static, so all PortScanner instances share one sweep at a time, and
    /// listeners get the same list object that the next sweep clears.
    /// </summary>
    static List<string> ip_adresses = new List<string>();
    static object lockObj = new object();
    static CountdownEvent countdown;
    /// <summary>
    /// A non-null countdown means a sweep is already running, so the call returns at once. The
    /// countdown starts at 1 so it cannot reach zero while pings are still being queued. Each ping
    /// adds one and each completion signals, and the final Signal drops the starting count before
    /// Wait blocks the caller.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void run_ping_probe()
    {
        if (countdown != null)
            return;

        ip_adresses.Clear();
        countdown = null;
        countdown = new CountdownEvent(1);

        string myIPAdress = GetMyIP();
        string ip_header_three_th = myIPAdress.Substring(0, myIPAdress.LastIndexOf(".") + 1);

        // Covers .1 to .254 under the same first three octets whatever the real subnet mask is,
        // with a 1000 ms timeout; each address travels as its own user state.
        for (int i = 1; i < 255; i++)
        {
            string ip = ip_header_three_th + i.ToString();
            Ping ping = new Ping();
            ping.PingCompleted += new PingCompletedEventHandler(p_PingCompleted);
            countdown.AddCount();
            ping.SendAsync(ip, 1000, ip);
        }

        countdown.Signal();
        countdown.Wait();

        PingProbeCompletedArguments args = new PingProbeCompletedArguments();
        args.ip_adresses_list_of_host = ip_adresses;
        // A scanner nobody listens to still ends its sweep, so the next one can start.
        ProbeCompleted?.Invoke(this, args);

        countdown = null;
    }

    /// <summary>
    /// Handles every ping's completion, possibly on different threads, which is why the shared list
    /// is added to under the lock.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void p_PingCompleted(object sender, PingCompletedEventArgs e)
    {
        string ip = (string)e.UserState;
        // A ping that failed with an error has no reply; it counts as not answered.
        if (e.Reply != null && e.Reply.Status == IPStatus.Success)
        {
            lock (lockObj)
            {
                ip_adresses.Add(ip);
            }
        }
        // Signals on every outcome, success or not, because Wait in run_ping_probe returns only
        // after all 254 signals.
        countdown.Signal();
    }
    /// <summary>
    /// Returns the last IPv4 address in the host's own DNS entry, or "?" when there is none.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private string GetMyIP()
    {
        IPHostEntry host;
        string result = "?";
        host = Dns.GetHostEntry(Dns.GetHostName());

        foreach (IPAddress ip in host.AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                result = ip.ToString();
            }
        }

        return result;
    }
}
/// <summary>
/// Holds a scanned address and its display name, and reports name changes through PropertyChanged.
/// </summary>
public class ComputerData : INotifyPropertyChanged
{
    private string _ip;
    private string _name;
    private CancellationTokenSource tokenSource;
    private PropertyChangedEventHandler propertyChanged;

    /// <summary>
    /// Unlike ComputerName, changing IP raises no change notification.
    /// </summary>
    public string IP
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get { return this._ip; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set
        {
            if (this._ip != value)
            {
                this._ip = value;
            }
        }
    }
    public string ComputerName
    {

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get { return this._name; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set
        {
            if (this._name != value)
            {
                this._name = value;
                this.OnPropertyChanged("ComputerName");
            }
        }
    }

    /// <summary>
    /// The name starts as the IP so there is something to show at once. The task then sets
    /// ComputerName from a worker thread, so PropertyChanged is raised on that thread. The token
    /// only stops the task if it is cancelled before the task starts.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public ComputerData(string ip)
    {
        this.tokenSource = new CancellationTokenSource();
        this._ip = ip;

        // The lambda captures this local rather than reading the field later.
        string myip = this._ip;

        this._name = ip;
        Task task = FactoryIPResolve.factory.StartNew(() =>
        {
            string hostname = "";

            try
            {
                IPHostEntry heset = Dns.GetHostEntry(myip);
                hostname = heset.HostName;
            }
            catch (SocketException) { }

            // An empty host name means the lookup threw SocketException, so the name stays the IP.
            if (hostname != "")
                this.ComputerName = hostname;

        }, tokenSource.Token);
    }
    /// <summary>
    /// Uses the given name as is and starts no lookup.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public ComputerData(string ip, string name)
    {
        this.tokenSource = new CancellationTokenSource();
        this._ip = ip;
        this._name = name;
    }

    /// <summary>
    /// Watches the handler list change: the first subscriber swaps in a fresh token source and the
    /// last one to leave cancels it.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        add
        {
            bool wasNull = (this.propertyChanged == null);
            this.propertyChanged += value;
            bool isNowNotNull = (this.propertyChanged != null);

            if (wasNull && isNowNotNull)
                this.OnPropertyChangedAttached();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        remove
        {
            bool wasNotNull = (this.propertyChanged != null);
            this.propertyChanged -= value;
            bool isNowNull = (this.propertyChanged == null);

            if (wasNotNull && isNowNull)
            {
                this.OnPropertyChangedDetached();
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnPropertyChangedAttached()
    {
        tokenSource.Dispose();
        tokenSource = new CancellationTokenSource();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnPropertyChangedDetached()
    {
        tokenSource.Cancel();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnPropertyChanged(string propertyName)
    {
        if (this.propertyChanged != null)
            this.propertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
}
/// <summary>
/// Index 0 is the newest path, and currentposition counts how many steps back the user has gone.
/// </summary>
public class cPathHistory
{
    public List<string> PathList;
    private int currentposition;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void PathStore(string path)
    {
        if (PathList.Count > 0)
            if (path == PathList[currentposition])
                return;

        PathList.Insert(currentposition, path);
        if (currentposition != 0)
        {
            PathList.RemoveRange(0, currentposition);
        }
        PathList = PathList.Distinct().ToList<string>();
        currentposition = 0;
    }

    /// <summary>
    /// Moves one step toward older entries and stops at the last one. Call it only after a
    /// PathStore, since an empty list has no index 0.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string PathGetPrevious()
    {
        if (!(this.currentposition + 1 > this.PathList.Count() - 1))
            this.currentposition++;

        return this.PathList[currentposition];
    }
    /// <summary>
    /// Moves one step toward newer entries and stops at index 0.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string PathGetNext()
    {
        if (!(this.currentposition - 1 < 0))
            this.currentposition--;

        return this.PathList[currentposition];

    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public cPathHistory()
    {
        this.PathList = new List<string>();
        this.currentposition = 0;
    }
}
}
