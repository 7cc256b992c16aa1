using UnityEngine;
using System.Collections.Generic;



public class NetworkManager : MonoBehaviour
{
    public class GameObjectNetworkState
    {
        public int NetManagerID;
        public NetworkView NetView;
    };
    
    
    
    private static NetworkManager Inst;
    private static int NextNetManagerID = 0;
    private static NetworkUtilities.NetworkHost JoinedHost;
    public static bool bTimeSynced = false;
    private List <NetworkedSpawnerComponent> SpawnerComponents = new List <NetworkedSpawnerComponent>();
    
    
    
    public void Awake()
    {
        Inst = this;
    }
    
    
    
    public static NetworkManager GetNetworkManager()
    {
        return Inst;
    }
    
    
    
    public static GameObjectNetworkState TrackGameObject(NetworkedComponent ComponentToTrack)
    {
        GameObjectNetworkState NewState = new GameObjectNetworkState();
        NewState.NetManagerID = NextNetManagerID++;
        NewState.NetView = ComponentToTrack.networkView;
        return NewState;
    }
    
    
    
    public static void AddSpawnerComponent(NetworkedSpawnerComponent Spawner)
    {
        Inst.SpawnerComponents.Add(Spawner);
    }
    
    
    
    //###LOGIC: The server itself plus everyone connected to it.
    public int GetPlayerCount()
    {
        return Network.connections.Length + 1;
    }
    
    
    
    //###USAGE: The game's HandleHostJoin calls this; it returns false for a join the finder repeats.
    public static bool JoinHost(NetworkUtilities.NetworkHost Host, bool bIsServer)
    {
        if (JoinedHost != null && JoinedHost.IP == Host.IP)
        {
            return false;
        }
        
        JoinedHost = Host;
        bTimeSynced = false;
        NetworkUtilities.bIsServer = bIsServer;
        if (bIsServer)
        {
            Network.InitializeServer(PeerFinder.MaxConnections, PeerFinder.AppPort + 2, false);
        }
        else
        {
            Network.Connect(Host.IP, PeerFinder.AppPort + 2);
        }
        
        //####LOGIC: Keep the finder answering until the other side has surely heard it; PlayerJoined stops it then.
        Inst.Invoke("PlayerJoined", NetworkUtilities.NetworkDelayBeforeAssumingMessageSent);
        return true;
    }
    
    
    
    private void PlayerJoined()
    {
        PeerFinder.PlayerJoined();
        PeerFinder.Stop();
    }
    
    
    
    //###USAGE: Called from the time sync thread once the offset has been applied.
    public static void TimeSyncDone()
    {
        bTimeSynced = true;
        TimeSync.Stop();
    }
    
    
    
    public void Update()
    {
        PeerFinder.Update();
        NetworkUtilities.ProcessQueuedRPCs();
        
        if (Network.isServer)
        {
            foreach (NetworkedSpawnerComponent Spawner in SpawnerComponents)
            {
                if (Spawner)
                {
                    Spawner.CheckEnoughPlayers();
                }
            }
        }
    }
    
    
    
    //###RULE: The finder and sync threads must end with the game, or the process can't.
    public void OnApplicationQuit()
    {
        PeerFinder.ResetPeerFinderData();
        TimeSync.Stop();
    }
}
