// Stand-in for the engine's (UnityEngine's) networking: one process with no real peer. Starting a
// server or connecting sets the flags; an RPC reaches this peer's own object when its mode
// includes this peer and is otherwise only recorded.
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace UnityEngine
{
    public enum RPCMode
    {
        Server, Others, OthersBuffered, All, AllBuffered
    }

    public enum NetworkStateSynchronization
    {
        Off, ReliableDeltaCompressed, Unreliable
    }

    public struct NetworkViewID
    {
        internal int id;

        public override string ToString() { return "ViewID " + id; }
    }

    /// <summary>
    /// This carries no timestamp or sender, unlike Unity's NetworkMessageInfo.
    /// </summary>
    public struct NetworkMessageInfo
    {
    }

    public struct NetworkPlayer
    {
        // This machine's first IPv4 address that is up and not loopback.
        public string ipAddress
        {
            // Every NetworkPlayer here, including each one in connections, reports this machine's
            // address, unlike Unity, where a connection's player gives that peer's address.
            get
            {
                foreach (NetworkInterface card in NetworkInterface.GetAllNetworkInterfaces())
                    if (card.OperationalStatus != OperationalStatus.Down && card.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        foreach (UnicastIPAddressInformation address in card.GetIPProperties().UnicastAddresses)
                            if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                                return address.Address.ToString();
                return "127.0.0.1";
            }
        }
    }

    public static class Network
    {
        static int LastViewID = 0;

        public static bool isServer { get; private set; }
        public static bool isClient { get; private set; }
        public static NetworkPlayer player { get { return new NetworkPlayer(); } }
        public static NetworkPlayer[] connections = new NetworkPlayer[0];

        /// <summary>
        /// This opens no socket and ignores its arguments, unlike Unity, which listens on
        /// listenPort; Connect sets isClient at once, where Unity waits for the connection to
        /// succeed.
        /// </summary>
        public static void InitializeServer(int connections, int listenPort, bool useNat) { isServer = true; isClient = false; }
        public static void Connect(string IP, int remotePort) { isClient = true; isServer = false; }
        public static void Disconnect() { isServer = isClient = false; }

        public static NetworkViewID AllocateViewID()
        {
            NetworkViewID id = new NetworkViewID();
            id.id = ++LastViewID;
            return id;
        }
    }

    public class SentRPC
    {
        public string name;
        public RPCMode mode;
        public object[] args;
    }

    public class NetworkView : Component
    {
        public Component observed;
        public NetworkStateSynchronization stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
        public NetworkViewID viewID;
        public List<SentRPC> sent = new List<SentRPC>();

        public void RPC(string name, RPCMode mode, params object[] args)
        {
            SentRPC record = new SentRPC();
            record.name = name;
            record.mode = mode;
            record.args = args;
            sent.Add(record);
            if (mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && Network.isServer))
                foreach (Component c in gameObject.components.ToArray())
                    Host.Call(c, name, args);
        }
    }

    // A writing stream keeps the values in order; a reading one gives them back in order.
    public class BitStream
    {
        public List<object> values = new List<object>();
        int next = -1;

        public BitStream() { }
        public BitStream(List<object> valuesToRead) { values = valuesToRead; next = 0; }

        public bool isReading { get { return next >= 0; } }

        public void Serialize(ref Vector3 value) { value = (Vector3)Pass(value); }
        public void Serialize(ref Quaternion value) { value = (Quaternion)Pass(value); }
        public void Serialize(ref bool value) { value = (bool)Pass(value); }

        object Pass(object value)
        {
            if (isReading)
                return values[next++];
            values.Add(value);
            return value;
        }
    }
}
