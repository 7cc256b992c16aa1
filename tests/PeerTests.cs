/*
 * Tests peer discovery, connect prompts, the choice of server and clock sync. Two tests run the
 * Example program with the ip tool inside Linux network namespaces, so they need the rights to add
 * and delete namespaces. The socket tests run PeerFinder and TimeSync in this process instead,
 * with a UdpClient on loopback playing a remote peer while Host steps game time. Each of those
 * resets the host, adds a NetworkManager, points announcements at loopback and stops its threads
 * in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class PeerTests
{
    /// <summary>
    /// Example.dll is looked for beside the test assembly and started with dotnet.
    /// </summary>
    static readonly string Example = Path.Combine(AppContext.BaseDirectory, "Example.dll");
    static readonly byte[] GhostAnnounce = new byte[] { 0xFA, 0x7D, 0x64, 0x14 }.Concat(Encoding.ASCII.GetBytes("127.0.0.2;Ghost")).ToArray();

    /// <summary>
    /// Standard output is read to the end before WaitForExit, so the child is not left blocked on a
    /// full pipe; a non-zero exit fails the test and reports the command and its standard error.
    /// </summary>
    static string Run(string file, string args)
    {
        ProcessStartInfo start = new ProcessStartInfo(file, args);
        start.RedirectStandardOutput = true;
        start.RedirectStandardError = true;
        using (Process process = Process.Start(start))
        {
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, file + " " + args + ": " + process.StandardError.ReadToEnd());
            return output;
        }
    }

    /// <summary>
    /// Splits the last line that starts with "time " on spaces and subtracts the fourth field from
    /// the second; for "time 7.25 x 2.00" that gives 5.25.
    /// </summary>
    static double ClockOffset(string output)
    {
        string[] time = output.Split('\n').Last(line => line.StartsWith("time ")).Split(' ');
        return double.Parse(time[1], CultureInfo.InvariantCulture) - double.Parse(time[3], CultureInfo.InvariantCulture);
    }

    // Two example peers on two test hosts: network namespaces joined by a veth pair.
    [Fact]
    public void TwoDevicesFindEachOtherConnectAndAgreeOnTheClock()
    {
        // The process ID in the namespace and link names keeps parallel runs from clashing.
        string a = "gpa" + Environment.ProcessId, b = "gpb" + Environment.ProcessId;
        try
        {
            Run("ip", "netns add " + a);
            Run("ip", "netns add " + b);
            Run("ip", "link add va" + Environment.ProcessId + " netns " + a + " type veth peer name vb" + Environment.ProcessId + " netns " + b);
            Run("ip", "-n " + a + " addr add 10.233.77.1/24 dev va" + Environment.ProcessId);
            Run("ip", "-n " + b + " addr add 10.233.77.2/24 dev vb" + Environment.ProcessId);
            Run("ip", "-n " + a + " link set va" + Environment.ProcessId + " up");
            Run("ip", "-n " + b + " link set vb" + Environment.ProcessId + " up");

            string alpha = null, beta = null;
            // Alpha runs on its own thread and gets a 1.5 s head start; Beta then runs to its end,
            // and Join waits for Alpha to exit.
            Thread first = new Thread(() => alpha = Run("ip", "netns exec " + a + " dotnet " + Example + " peer 47000 10.233.77.2 Alpha wait 9"));
            first.Start();
            Thread.Sleep(1500);
            beta = Run("ip", "netns exec " + b + " dotnet " + Example + " peer 47000 10.233.77.1 Beta connect 8");
            first.Join();

            Assert.Contains("found Beta 10.233.77.2", alpha);
            Assert.Contains("found Alpha 10.233.77.1", beta);
            // Alpha, at the lower address, is prompted, accepts and becomes the server, while Beta
            // joins as client.
            Assert.Contains("prompt Beta, accepting", alpha);
            Assert.Contains("joined 10.233.77.2 as server", alpha);
            Assert.Contains("joined 10.233.77.1 as client", beta);
            // Only the client syncs its clock, exactly once, and the last offsets the two
            // processes print agree within 50 ms.
            Assert.Single(beta.Split('\n'), line => line.StartsWith("synced offset"));
            Assert.DoesNotContain("synced", alpha);
            Assert.InRange(Math.Abs(ClockOffset(alpha) - ClockOffset(beta)), 0, 0.05);
        }
        finally
        {
            // Process.Start is used here instead of Run, so a failed deletion cannot throw and
            // hide the test's own failure; deleting a namespace also removes the veth end inside
            // it.
            Process.Start("ip", "netns del " + a).WaitForExit();
            Process.Start("ip", "netns del " + b).WaitForExit();
        }
    }

    [Fact]
    public void BothSidesPickTheSameServer()
    {
        NetworkUtilities.NetworkHost low = NetworkUtilities.NetworkHost.CreateHost("10.0.0.1");
        NetworkUtilities.NetworkHost high = NetworkUtilities.NetworkHost.CreateHost("10.0.0.2");
        Assert.Same(low, NetworkUtilities.GetServerHostForConnection(new List<NetworkUtilities.NetworkHost> { low, high }));
        Assert.Same(low, NetworkUtilities.GetServerHostForConnection(new List<NetworkUtilities.NetworkHost> { high, low }));
    }

    // A fake peer on loopback: the packet goes to the finder once a frame for 1.5 s.
    static void SendEachFrame(byte[] packet, int port)
    {
        using (UdpClient fake = new UdpClient())
        {
            for (int i = 0; i < 30; ++i)
            {
                fake.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, port));
                // Each 0.05 s game step is matched by 50 ms of wall time, so game time and the
                // socket traffic move together.
                Host.Step(0.05f);
                Thread.Sleep(50);
            }
        }
    }

    // A device whose network has no route to the announce address: every send fails, and the finder runs on.
    [Fact]
    public void AFinderWhoseSendsFailKeepsRunning()
    {
        string alone = "gpc" + Environment.ProcessId;
        try
        {
            Run("ip", "netns add " + alone);
            Run("ip", "-n " + alone + " link set lo up");
            string output = Run("ip", "netns exec " + alone + " dotnet " + Example + " peer 47000 10.233.79.2 Alone wait 2");
            Assert.Contains("started Alone", output);
        }
        finally
        {
            Process.Start("ip", "netns del " + alone).WaitForExit();
        }
    }

    // Starting the finder or the clock sync again stops the thread that is running first.
    [Fact]
    public void StartingAgainLeavesOneThreadOnThePort()
    {
        const int port = 47120;
        Host.Reset();
        new GameObject("NetworkManager").AddComponent<NetworkManager>();
        List<string> found = new List<string>();
        NetworkUtilities.PeerFoundDelegate = Client => found.Add(Client.ClientName);
        PeerFinder.AnnounceAddress = IPAddress.Loopback;
        // Each service is started twice on the same port; a single Ghost entry shows that only one
        // thread received the packets.
        PeerFinder.Start(port);
        PeerFinder.Start(port);
        TimeSync.Start(port + 1, NetworkUtilities.NetworkHost.CreateHost("127.0.0.2"));
        TimeSync.Start(port + 1, NetworkUtilities.NetworkHost.CreateHost("127.0.0.2"));
        try
        {
            SendEachFrame(GhostAnnounce, port);
            Assert.Equal(new[] { "Ghost" }, found);
        }
        finally
        {
            // Stopping in finally keeps this test's threads from running on into later tests when
            // an assert fails.
            PeerFinder.Stop(true);
            TimeSync.Stop(true);
        }
    }

    // A fake peer announces on loopback, then goes quiet.
    [Fact]
    public void APeerIsListedOnceAndDroppedAfterItsSilence()
    {
        const int port = 47100;
        Host.Reset();
        new GameObject("NetworkManager").AddComponent<NetworkManager>();
        List<string> found = new List<string>(), lost = new List<string>();
        NetworkUtilities.PeerFoundDelegate = Client => found.Add(Client.ClientName);
        NetworkUtilities.PeerLostDelegate = Client => lost.Add(Client.ClientName);
        PeerFinder.AnnounceAddress = IPAddress.Loopback;
        PeerFinder.Start(port);
        try
        {
            SendEachFrame(GhostAnnounce, port);
            // Thirty announcements give one found call, and the listed IP is the one carried in
            // the packet text.
            Assert.Equal(new[] { "Ghost" }, found);
            Assert.Equal("127.0.0.2", Assert.Single(PeerFinder.GetClientList()).Client.IP);

            // Once the peer falls silent, game time just under
            // NetworkDelayBeforeAssumingMessageSent does not drop it; one more second does, and
            // three further seconds do not drop it again.
            Thread.Sleep(300);
            Host.Run(NetworkUtilities.NetworkDelayBeforeAssumingMessageSent - 0.5f, 0.05f);
            Assert.Empty(lost);
            Host.Run(1.0f, 0.05f);
            Assert.Equal(new[] { "Ghost" }, lost);
            Assert.Empty(PeerFinder.GetClientList());
            Host.Run(3);
            Assert.Single(lost);
        }
        finally
        {
            PeerFinder.Stop(true);
        }
    }

    // A fake asker on loopback keeps sending its connect request after the prompt is accepted.
    [Fact]
    public void AnAcceptedConnectIsPromptedOnce()
    {
        const int port = 47110;
        Host.Reset();
        new GameObject("NetworkManager").AddComponent<NetworkManager>();
        int prompts = 0;
        NetworkUtilities.PromptForConnectRequest = Client =>
        {
            // The handler accepts at once, so any prompt after the first would come from a request
            // repeated after acceptance.
            ++prompts;
            PeerFinder.AcceptConnectRequest();
        };
        NetworkUtilities.HandleHostJoin = (JoinedHost, bIsServer) => NetworkManager.JoinHost(JoinedHost, bIsServer);
        PeerFinder.AnnounceAddress = IPAddress.Loopback;
        PeerFinder.Start(port);
        try
        {
            byte[] request = new byte[] { 0xFA, 0x7D, 0x64, 0x15 }.Concat(Encoding.ASCII.GetBytes("127.0.0.2;0")).ToArray();
            // The first request arrives while the finder has seen only the level's first frame.
            PeerFinder.Update();
            using (UdpClient early = new UdpClient())
                early.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, port));
            // The pause lets the early packet arrive before the stepped frames begin.
            Thread.Sleep(300);
            SendEachFrame(request, port);
            Host.Run(NetworkUtilities.NetworkDelayBeforeAssumingMessageSent, 0.05f);
            // The early request, thirty repeats and a further wait of the message delay together
            // gave exactly one prompt.
            Assert.Equal(1, prompts);
        }
        finally
        {
            PeerFinder.Stop(true);
            TimeSync.Stop(true);
        }
    }
}
