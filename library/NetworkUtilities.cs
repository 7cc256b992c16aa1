using UnityEngine;
using System.Collections.Generic;
using System.Reflection;



public class NetworkUtilities
{
    public class NetworkHost
    {
        public string IP;
        public int Port;
        
        
        
        public static NetworkHost CreateHost(string IP)
        {
            NetworkHost NewHost = new NetworkHost();
            NewHost.IP = IP;
            NewHost.Port = PeerFinder.AppPort;
            return NewHost;
        }
    };
    
    
    private class QueuedRPCEntry
    {
        public NetworkedComponent CallingObject;
        public string RPCFunction;
        public float NetworkTimeToMakeTheCall;
        public object[] Params;
    };
    
    
    public delegate void ClientDelegate(PeerFinder.ClientData Client);
    public delegate void HostJoinDelegate(NetworkHost Host, bool bIsServer);
    public delegate void RejectionDelegate();
    
    //###USAGE: The game hands these in; the finder calls the first two without checking.
    public static ClientDelegate PeerFoundDelegate = delegate {};
    public static ClientDelegate PeerLostDelegate = delegate {};
    public static ClientDelegate PromptForConnectRequest;
    public static HostJoinDelegate HandleHostJoin;
    public static RejectionDelegate HandleRejection;
    
    //###RULE: Well above the finder's announce interval (one loop, at most 100ms of waiting), so a quiet frame never drops a peer.
    public static float NetworkDelayBeforeAssumingMessageSent = 2.0f;
    public static bool bIsServer = false;
    
    private static System.Diagnostics.Stopwatch NetworkClock = System.Diagnostics.Stopwatch.StartNew();
    private static double NetworkClockOffset = 0.0;
    private static object NetworkClockLock = new object();
    private static string CachedIP;
    private static string CachedDeviceName;
    private static List <QueuedRPCEntry> QueuedRPCs = new List <QueuedRPCEntry>();
    
    
    
    //###LOGIC: Seconds of real time; setting it moves the clock by the difference.  The finder and sync threads use it too.
    public static float NetworkTime
    {
        get
        {
            lock (NetworkClockLock)
            {
                return (float)(NetworkClock.Elapsed.TotalSeconds + NetworkClockOffset);
            }
        }
        set
        {
            lock (NetworkClockLock)
            {
                NetworkClockOffset = value - NetworkClock.Elapsed.TotalSeconds;
            }
        }
    }
    
    
    
    //###RULE: Read first on the main thread, then kept for the finder and sync threads.
    public static string GetIP()
    {
        if (CachedIP == null)
        {
            CachedIP = Network.player.ipAddress;
        }
        return CachedIP;
    }
    
    
    
    public static string GetDeviceName()
    {
        if (CachedDeviceName == null)
        {
            CachedDeviceName = SystemInfo.deviceName;
        }
        return CachedDeviceName;
    }
    
    
    
    public static NetworkHost GetLocalNetHost()
    {
        return NetworkHost.CreateHost(GetIP());
    }
    
    
    
    //###RULE: Both devices must make the same pick from the same two hosts, whatever their order: the lowest IP serves.
    public static NetworkHost GetServerHostForConnection(List <NetworkHost> Hosts)
    {
        NetworkHost ServerHost = Hosts[0];
        foreach (NetworkHost CurrentHost in Hosts)
        {
            if (string.CompareOrdinal(CurrentHost.IP, ServerHost.IP) < 0)
            {
                ServerHost = CurrentHost;
            }
        }
        return ServerHost;
    }
    
    
    
    //###USAGE: The finder can answer a join more than once, so a running or finished sync is left alone.
    public static void StartTimeSync(NetworkHost PeerToSyncWith)
    {
        if (!TimeSync.bKeepSyncing && !NetworkManager.bTimeSynced)
        {
            TimeSync.Start(PeerFinder.AppPort + 1, PeerToSyncWith);
        }
    }
    
    
    
    public static float CalculateDelayForRPCRequest(float DelayBeforeCalling)
    {
        return NetworkTime + DelayBeforeCalling;
    }
    
    
    
    public static void QueueRPCRequestInternal(NetworkedComponent CallingObject, string RPCFunction, float NetworkTimeToMakeTheCall, object[] Params)
    {
        QueuedRPCEntry NewEntry = new QueuedRPCEntry();
        NewEntry.CallingObject = CallingObject;
        NewEntry.RPCFunction = RPCFunction;
        NewEntry.NetworkTimeToMakeTheCall = NetworkTimeToMakeTheCall;
        NewEntry.Params = Params;
        QueuedRPCs.Add(NewEntry);
    }
    
    
    
    //###USAGE: Called by the NetworkManager each frame; makes the queued calls whose time has come.
    public static void ProcessQueuedRPCs()
    {
        float CurrentTime = NetworkTime;
        for (int EntryIndex = 0; EntryIndex < QueuedRPCs.Count; )
        {
            QueuedRPCEntry CurrentEntry = QueuedRPCs[EntryIndex];
            if (CurrentEntry.NetworkTimeToMakeTheCall > CurrentTime)
            {
                ++EntryIndex;
                continue;
            }
            
            QueuedRPCs.RemoveAt(EntryIndex);
            if (CurrentEntry.CallingObject)
            {
                MethodInfo RPCFunc = CurrentEntry.CallingObject.GetType().GetMethod(CurrentEntry.RPCFunction, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                RPCFunc.Invoke(CurrentEntry.CallingObject, CurrentEntry.Params);
            }
        }
    }
}
