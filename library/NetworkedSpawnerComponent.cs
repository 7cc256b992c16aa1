/*
 * Pre-allocates network view IDs on the server and broadcasts them to every peer; each peer then
 * hands cached IDs, oldest first, to objects it spawns from prefabs. The server waits until every
 * other player has announced itself, then allocates enough IDs to refill the cache. Update logic
 * is paused while the server waits for a refill.
 */
using UnityEngine;
using System.Collections.Generic;


public class NetworkedSpawnerComponent : NetworkedComponent
{
    public int NetIDsToCache;
    
    protected List <NetworkViewID> QueuedIDs = new List <NetworkViewID>();

    private int AnnouncedPlayers;
    private bool bWaitingOnIDQueue;
    
    
    
    public override void Start()
    {
        if (Network.isServer)
        {
            bWaitingOnIDQueue = true;
            NetworkManager.AddSpawnerComponent(this);
        }
        else if (Network.isClient)
        {
            Announce();
        }
    }
    
    
    
    [RPC]
    protected void Announce()
    {
        if (Network.isClient)
        {
            // A client forwards the announce to the server, and the server's run of this method
            // counts it.
            networkView.RPC("Announce", RPCMode.Server);
        }
        
        if (Network.isServer)
        {
            ++AnnouncedPlayers;
            CheckEnoughPlayers();
        }
    }
    
    
    
    public void CheckEnoughPlayers()
    {
        // Counts announces from everyone but the server, so with three players two announces
        // trigger a refill; the counter then resets.
        if (AnnouncedPlayers == NetworkManager.GetNetworkManager().GetPlayerCount() - 1)
        {
            CacheIDs();
            AnnouncedPlayers = 0;
        }
    }
    
    
    
    protected void CacheIDs()
    {
        if (Network.isServer)
        {
            // Only the shortfall is allocated: with a cache size of 3 and 2 IDs left, one new ID
            // is made. RPCMode.All delivers GotID to the server too.
            for (int x = QueuedIDs.Count; x < NetIDsToCache; ++x)
            {
                NetworkViewID NewID = Network.AllocateViewID();
                
                networkView.RPC("GotID", RPCMode.All, NewID, x);
            }
        }
    }
    
    
    
    [RPC]
    private void GotID(NetworkViewID NewID, int Index)
    {
        QueuedIDs.Add(NewID);
        // Waiting ends only when the cache is exactly full.
        if (QueuedIDs.Count == NetIDsToCache)
        {
            bWaitingOnIDQueue = false;
        }
    }
    
    
    
    protected GameObject SpawnNewObject(GameObject Prefab)
    {
        GameObject NewBullet = (GameObject)Instantiate(Prefab);
        // Uses the oldest cached ID, if any, for the new object's NetworkView. Afterwards the
        // server pauses for a refill, and a client announces again to trigger one.
        if (QueuedIDs.Count > 0)
        {
            NetworkViewID NewID = QueuedIDs[0];
            QueuedIDs.RemoveAt(0);
            NetworkView NewView = NewBullet.GetComponent <NetworkView>();
            if (NewView != null)
            {
                NewView.viewID = NewID;
            }
        }
        if (Network.isServer)
        {
            bWaitingOnIDQueue = true;
        }
        else
        {
            Announce();
        }
        return NewBullet;
    }
    
    
    
    public override void Update()
    {
        if (!bWaitingOnIDQueue)
        {
            base.Update();
        }
    }
}
