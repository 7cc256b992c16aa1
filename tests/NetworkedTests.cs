/*
 * Tests NetworkedComponent and NetworkedSpawnerComponent against the stub engine: state written to
 * and read from a BitStream, timed RPCs, error logging, offline calls, view IDs and the spawner's
 * cache of IDs. Ship records each RPC it receives as text and counts LocalUpdate runs, and Turret
 * opens up spawning and the ID queue. Most tests start with Server(), which resets the host, sets
 * the server flag and adds a NetworkManager. Host.Step then drives frames, while
 * NetworkUtilities.NetworkTime is set by hand to move the network clock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Each RPC method appends its name and arguments to Calls, so a test can check which calls
/// arrived, in what order and with what values; Aim keeps only At.x and Move only Heading.y.
/// </summary>
public class Ship : NetworkedComponent
{
    public List<string> Calls = new List<string>();
    public int LocalUpdates;

    public override void LocalUpdate() { LocalUpdates++; }
    public void Hit(int Damage) { Calls.Add("Hit " + Damage); }
    public void Aim(float Angle, Vector3 At) { Calls.Add("Aim " + Angle + " " + At.x); }
    public void Move(int From, int To, Vector3 Heading) { Calls.Add("Move " + From + " " + To + " " + Heading.y); }
    public void Boom() { Calls.Add("Boom"); }
}

/// <summary>
/// Spawn and Queue wrap the base class's SpawnNewObject and QueuedIDs so the tests can call and
/// read them.
/// </summary>
public class Turret : NetworkedSpawnerComponent
{
    public int LocalUpdates;

    public override void LocalUpdate() { LocalUpdates++; }
    public GameObject Spawn(GameObject Prefab) { return SpawnNewObject(Prefab); }
    public List<NetworkViewID> Queue { get { return QueuedIDs; } }
}

public class NetworkedTests
{
    static T Make<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    /// <summary>
    /// Host.Reset comes first, so each test starts from a fresh host before the server flag is set
    /// and the NetworkManager is made.
    /// </summary>
    static void Server()
    {
        Host.Reset();
        Network.InitializeServer(4, 0, false);
        Make<NetworkManager>("NetworkManager");
    }

    // Steps past the component's first half second, so its queue is sent.
    static void PastEnableQueue()
    {
        // NetworkTime jumps a whole second, more than the 0.1 s delays the tests queue, so those
        // RPCs are also due once the queue is sent.
        NetworkUtilities.NetworkTime += 1;
        Host.Step(0.1f);
        Host.Step(0.1f);
    }

    [Fact]
    public void ServerWritesStateAndClientExtrapolatesIt()
    {
        Server();
        Ship serverShip = Make<Ship>("Ship");
        serverShip.transform.position = new Vector3(1, 2, 3);
        BitStream written = new BitStream();
        // On the server the component writes: the stream gets position, rotation and a flag in
        // that order, which is why the client part below feeds the same three values.
        serverShip.OnSerializeNetworkView(written, new NetworkMessageInfo());
        Host.Step(0.1f);
        Assert.Equal(new Vector3(1, 2, 3), (Vector3)written.values[0]);
        Assert.Equal(3, written.values.Count);
        // On the server LocalUpdate ran once for the one step.
        Assert.Equal(1, serverShip.LocalUpdates);

        // The same ship is now built as a client that reads what the server wrote; reading sets
        // the position at once.
        Host.Reset();
        Network.Connect("127.0.0.1", 0);
        Ship clientShip = Make<Ship>("Ship");
        clientShip.OnSerializeNetworkView(new BitStream(written.values), new NetworkMessageInfo());
        Assert.Equal(new Vector3(1, 2, 3), clientShip.transform.position);
        // Five snapshots one network second apart move x from 0 to 4, one unit per second.
        for (int i = 0; i < 5; ++i)
        {
            NetworkUtilities.NetworkTime = 100 + i;
            List<object> state = new List<object> { new Vector3(i, 0, 0), Quaternion.identity, true };
            clientShip.OnSerializeNetworkView(new BitStream(state), new NetworkMessageInfo());
        }
        NetworkUtilities.NetworkTime = 105;
        // At NetworkTime 105, one second after the last snapshot (time 104, x = 4), the client
        // puts the ship at about x = 5 by carrying on at the snapshots' speed, and it does not run
        // LocalUpdate.
        Host.Step(0.1f);
        Assert.Equal(0, clientShip.LocalUpdates);
        Assert.InRange(clientShip.transform.position.x, 4.99f, 5.01f);
    }

    [Fact]
    public void TimedRPCsWaitForEnableThenArriveOnTimeOnce()
    {
        Server();
        Ship ship = Make<Ship>("Ship");
        // All three requests are queued before the component is enabled, each with a 0.1 s delay
        // and different argument types.
        ship.QueueRPCRequest(ship, "Hit", RPCMode.All, 0.1f, 5);
        ship.QueueRPCRequest(ship, "Aim", RPCMode.All, 0.1f, 1.5f, new Vector3(2, 0, 0));
        ship.QueueRPCRequest(ship, "Move", RPCMode.All, 0.1f, 1, 2, new Vector3(0, 3, 0));
        Host.Step(0.1f);
        // Until the component is enabled, the requests wait in QueueForEnabled and nothing goes
        // through the network view.
        Assert.Equal(3, ship.QueueForEnabled.Count);
        Assert.Empty(ship.networkView.sent);

        PastEnableQueue();
        Assert.Empty(ship.QueueForEnabled);
        Assert.Equal(new[] { "Hit 5", "Aim 1.5 2", "Move 1 2 3" }, ship.Calls);
        // The name sent is QueueRPCRequestInternal followed by the argument type names, here
        // Int32, Int32 and Vector3 for Move's 1, 2 and heading.
        Assert.Equal("QueueRPCRequestInternalInt32Int32Vector3", ship.networkView.sent[2].name);

        // Once the component is enabled, a request with a 1 s delay is sent on the next step but
        // not yet called.
        ship.QueueRPCRequest(ship, "Hit", RPCMode.All, 1.0f, 7);
        Host.Step(0.1f);
        Assert.Equal(4, ship.networkView.sent.Count);
        Assert.Equal(3, ship.Calls.Count);
        // Moving NetworkTime 1.5 s on passes the 1 s delay; of the two steps that follow, Hit 7
        // arrives once and is not repeated.
        NetworkUtilities.NetworkTime += 1.5f;
        Host.Step(0.1f);
        Host.Step(0.1f);
        Assert.Equal("Hit 7", ship.Calls[3]);
        Assert.Equal(4, ship.Calls.Count);
    }

    [Fact]
    public void UnsupportedTypesAndMissingViewLogAndSendNothing()
    {
        Server();
        Ship ship = Make<Ship>("Ship");
        PastEnableQueue();
        StringWriter log = new StringWriter();
        TextWriter oldError = Console.Error;
        // The stub's Debug writes to standard error, so redirecting Console.Error captures the
        // log; the finally block restores it for other tests.
        Console.SetError(log);
        try
        {
            // A string argument is not a set-up type, so the request is logged and nothing is
            // sent.
            ship.QueueRPCRequest(ship, "Hit", RPCMode.All, 0, "five", 5);
            Assert.Contains("You're using a type that hasn't been set up", log.ToString());
            Assert.Empty(ship.networkView.sent);

            UnityEngine.Object.Destroy(ship.networkView);
            Host.Step(0.1f);
            // With the view destroyed and a step taken, a request logs the missing view and names
            // the method it did not call.
            ship.QueueRPCRequest(ship, "Hit", RPCMode.All, 0, 5);
            Assert.Contains("This should have a network view.  Not calling Hit()", log.ToString());
        }
        finally
        {
            Console.SetError(oldError);
        }
        // A further step shows that neither rejected request reached Ship.
        Host.Step(0.1f);
        Assert.Empty(ship.Calls);
    }

    [Fact]
    public void CallRPCOfflineCallsTheMethodByName()
    {
        // No server is started, so CallRPC works offline, and both calls, with and without
        // arguments, reach Ship by method name.
        Host.Reset();
        Ship ship = Make<Ship>("Ship");
        ship.CallRPC("Boom", RPCMode.All);
        ship.CallRPC("Hit", RPCMode.All, 5);
        Host.Step(0.1f);
        Assert.Equal(new[] { "Boom", "Hit 5" }, ship.Calls);
    }

    [Fact]
    public void NewViewIDsKeepTheViewSettingsAndTrackedIDsDiffer()
    {
        Server();
        Ship ship = Make<Ship>("Ship");
        Ship other = Make<Ship>("Other");
        // Each component gets its own NetManagerID.
        Assert.NotEqual(ship.GameObjectNetState.NetManagerID, other.GameObjectNetState.NetManagerID);
        ship.networkView.stateSynchronization = NetworkStateSynchronization.Unreliable;

        NetworkViewID id = Network.AllocateViewID();
        Assert.NotEqual(id, Network.AllocateViewID());
        // The new ID is applied by the following step; the view then observes the ship and keeps
        // the Unreliable setting made earlier.
        ship.SetNetworkViewID(id);
        Host.Step(0.1f);
        NetworkView view = ship.networkView;
        Assert.Equal(id, view.viewID);
        Assert.Same(ship, view.observed);
        Assert.Equal(NetworkStateSynchronization.Unreliable, view.stateSynchronization);
        Assert.Same(view, ship.GameObjectNetState.NetView);

        // Rebuilding replaces the NetworkView component with a new one that keeps the ID, and
        // GameObjectNetState then points to the new view.
        ship.RebuildNetworkView();
        Host.Step(0.1f);
        Assert.NotSame(view, ship.networkView);
        Assert.Equal(id, ship.networkView.viewID);
        Assert.Same(ship.networkView, ship.GameObjectNetState.NetView);
    }

    [Fact]
    public void SpawnerCachesIDsOnceEveryPlayerAnnounced()
    {
        Server();
        Turret turret = new GameObject("Turret").AddComponent<Turret>();
        // With NetIDsToCache at 2, one server step fills the queue with two IDs.
        turret.NetIDsToCache = 2;
        GameObject prefab = new GameObject("Bullet");
        prefab.AddComponent<NetworkView>();
        Host.Step(0.1f);
        Assert.Equal(2, turret.Queue.Count);
        NetworkViewID first = turret.Queue[0];

        // Spawning gives the bullet's view the first queued ID, and the next step tops the queue
        // back up to 2.
        GameObject bullet = turret.Spawn(prefab);
        Assert.Equal(first, bullet.GetComponent<NetworkView>().viewID);
        Host.Step(0.1f);
        Assert.Equal(2, turret.Queue.Count);

        // With one connected player that has not announced itself, the spawned ID is not replaced
        // and LocalUpdate is skipped on the next step.
        Network.connections = new NetworkPlayer[1];
        turret.Spawn(prefab);
        int updates = turret.LocalUpdates;
        Host.Step(0.1f);
        Assert.Single(turret.Queue);
        Assert.Equal(updates, turret.LocalUpdates);
        // Announce sent with RPCMode.Server reaches this peer because it is the server; it refills
        // the queue at once, and the next step runs LocalUpdate again.
        turret.networkView.RPC("Announce", RPCMode.Server);
        Assert.Equal(2, turret.Queue.Count);
        Host.Step(0.1f);
        Assert.Equal(updates + 1, turret.LocalUpdates);

        Host.Reset();
        Network.Connect("127.0.0.1", 0);
        Turret clientTurret = new GameObject("Turret").AddComponent<Turret>();
        Host.Step(0.1f);
        // On its first step a client sends Announce to the server exactly once.
        SentRPC announce = Assert.Single(clientTurret.networkView.sent);
        Assert.Equal("Announce", announce.name);
        Assert.Equal(RPCMode.Server, announce.mode);

        // The client spawned twice while the server spawned once, so the server's next ID is for its third slot.
        NetworkViewID[] ids = { Network.AllocateViewID(), Network.AllocateViewID(), Network.AllocateViewID(), Network.AllocateViewID() };
        clientTurret.NetIDsToCache = 3;
        // GotID carries an ID and a slot number; slots 0 to 2 get ids[0] to ids[2].
        for (int i = 0; i < 3; ++i)
            clientTurret.networkView.RPC("GotID", RPCMode.All, ids[i], i);
        clientTurret.Spawn(prefab);
        clientTurret.Spawn(prefab);
        clientTurret.networkView.RPC("GotID", RPCMode.All, ids[3], 2);
        // The two spawns used ids[0] and ids[1], and ids[3] goes behind ids[2], which gives the
        // asserted queue.
        Assert.Equal(new[] { ids[2], ids[3] }, clientTurret.Queue);
    }
}
