// The example of the library (library/), on the engine stand-in.
//   peer PORT ANNOUNCE_ADDRESS NAME connect|wait SECONDS
//     finds the other device, connects (accepting any prompt) and syncs the clocks
//   touch [SCRIPT] [--anchor-moves] [--tap-moves-anchor]
//     plays a script of touches ("frame id phase x y" in pixels, or a lone frame number) from a
//     file or standard input through a twin-stick controller and a monitor of each gesture kind
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        // Invariant culture makes float.Parse read "12.5" and ToString("F3") write a dot whatever
        // the machine's locale, so scripts and printed times look the same everywhere.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Host.Reset();
        // Only exactly six arguments select peer mode: port, announce address, device name,
        // "connect" (anything else waits) and run length in seconds. A bad number or address
        // throws from Parse.
        if (args.Length == 6 && args[0] == "peer")
            Peer(int.Parse(args[1]), IPAddress.Parse(args[2]), args[3], args[4] == "connect", float.Parse(args[5]));
        else if (args.Length >= 1 && args[0] == "touch")
            Touches(args);
        else
        {
            Console.Error.WriteLine("usage: peer PORT ANNOUNCE_ADDRESS NAME connect|wait SECONDS | touch [SCRIPT] [--anchor-moves] [--tap-moves-anchor]");
            return 2;
        }
        return 0;
    }

    /// <summary>
    /// Flushing after every line makes each event show at once when the output is piped, not when
    /// the buffer fills.
    /// </summary>
    static void Print(string line)
    {
        Console.WriteLine(line);
        Console.Out.Flush();
    }

    /// <summary>
    /// The device name and announce address are set before the NetworkManager exists and before
    /// anything else runs, because GetDeviceName caches the first value it reads.
    /// </summary>
    static void Peer(int port, IPAddress announceAddress, string name, bool bConnect, float seconds)
    {
        SystemInfo.deviceName = name;
        PeerFinder.AnnounceAddress = announceAddress;
        // The component's Awake sets the instance that JoinHost uses, and its Update drives the
        // finder and the queued RPCs on each Host.Step.
        new GameObject("NetworkManager").AddComponent<NetworkManager>();

        // Only the first found peer gets a connection attempt in connect mode, even if the found
        // delegate fires again for it or for others.
        bool bAsked = false;
        NetworkUtilities.PeerFoundDelegate = Client =>
        {
            Print("found " + Client.ClientName + " " + Client.Client.IP);
            if (bConnect && !bAsked)
            {
                bAsked = true;
                PeerFinder.AttemptNewConnection(Client.Client);
            }
        };
        NetworkUtilities.PeerLostDelegate = Client => Print("lost " + Client.ClientName + " " + Client.Client.IP);
        NetworkUtilities.PromptForConnectRequest = Client =>
        {
            Print("prompt " + Client.ClientName + ", accepting");
            PeerFinder.AcceptConnectRequest();
        };
        // JoinHost returns false when the same IP is joined again, so "joined" prints once per
        // host.
        NetworkUtilities.HandleHostJoin = (JoinedHost, bIsServer) =>
        {
            if (NetworkManager.JoinHost(JoinedHost, bIsServer))
                Print("joined " + JoinedHost.IP + " as " + (bIsServer ? "server" : "client"));
        };
        NetworkUtilities.HandleRejection = () => Print("rejected");
        // Every delegate is assigned before the finder starts, so it has a handler from its first
        // event.
        PeerFinder.Start(port);
        Print("started " + NetworkUtilities.GetDeviceName() + " " + NetworkUtilities.GetIP());

        Stopwatch clock = Stopwatch.StartNew();
        bool bShownSync = false;
        int shownSecond = 0;
        float last = 0;
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            // Steps by the real time since the last pass; for example, now 0.512 and last 0.501
            // step by 0.011 seconds.
            Host.Step(now - last);
            last = now;
            // Prints the offset once, on the first pass where the sync flag is true. A later
            // re-sync prints nothing.
            if (NetworkManager.bTimeSynced && !bShownSync)
            {
                bShownSync = true;
                Print("synced offset " + TimeSync.CalculatedOffset.ToString("F4"));
            }
            // Prints at most once per pass. After a stall from 1.2 to 3.7 seconds it prints once
            // and sets shownSecond to 3.
            if (now >= shownSecond + 1)
            {
                shownSecond = (int)now;
                // Wall-clock Unix seconds are printed next to the network time, so two devices'
                // lines can be compared.
                double wall = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
                Print("time " + NetworkUtilities.NetworkTime.ToString("F3") + " wall " + wall.ToString("F3"));
            }
            Thread.Sleep(10);
        }
        // NetworkManager.OnApplicationQuit is where the finder and sync threads get stopped.
        Application.Quit();
    }

    static void Touches(string[] args)
    {
        // A second argument that isn't a flag names the script file; otherwise touches come from
        // standard input.
        TextReader script = args.Length > 1 && !args[1].StartsWith("--") ? new StreamReader(args[1]) : Console.In;
        SortedDictionary<int, List<Touch>> frames = new SortedDictionary<int, List<Touch>>();
        string line;
        while ((line = script.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped.
            if (words.Length == 0 || words[0].StartsWith("#"))
                continue;
            // Every other line must start with an integer frame, or int.Parse throws.
            int frame = int.Parse(words[0]);
            if (!frames.ContainsKey(frame))
                frames[frame] = new List<Touch>();
            // Only five-word lines add a touch. A lone frame number, or any other count, just
            // registers the frame with no touches.
            if (words.Length == 5)
            {
                Touch touch = new Touch();
                touch.fingerId = int.Parse(words[1]);
                // The phase is matched ignoring case, so "began" gives TouchPhase.Began.
                touch.phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), words[2], true);
                touch.position = new Vector2(float.Parse(words[3]), float.Parse(words[4]));
                frames[frame].Add(touch);
            }
        }

        // Both flags are found anywhere in args, including when no script file is given.
        TwinStickManager sticks = new TwinStickManager(Array.IndexOf(args, "--anchor-moves") >= 0, Array.IndexOf(args, "--tap-moves-anchor") >= 0, new Material(), new Material());
        sticks.Initialize();
        TouchManager touches = TouchManager.GetInstance();
        touches.AddTapMonitor((Location, TapTime, ID) => Print("  tap " + ID + " at " + Location));
        touches.AddDirSwipeMonitor((Direction, Start, SwipeTime, ID) => Print("  swipe " + ID + " " + Direction + " from " + Start));
        touches.AddPinchMonitor((Type, Finger1, Finger2, PinchTime, ID1, ID2) => Print("  pinch " + Type + " " + ID1 + "+" + ID2));
        touches.AddDragMonitor((Start, Delta, ID) => Print("  drag " + ID + " from " + Start + " by " + Delta), 0.01f);

        // Thumbs are collected in Host.Roots order after Initialize. At least two must exist, or
        // thumbs[stick] throws in the loop.
        List<Transform> thumbs = new List<Transform>();
        foreach (GameObject root in Host.Roots)
            if (root.name == "TouchPoint")
                thumbs.Add(root.transform);
        // SortedDictionary keys come out ascending, so the last key is the highest frame.
        int lastFrame = 0;
        foreach (int frame in frames.Keys)
            lastFrame = frame;
        // Every frame from 1 to the last is played. A script with frames 2 and 5 plays 1 to 5, and
        // 1, 3 and 4 have no touches. Frames below 1 never play.
        for (int frame = 1; frame <= lastFrame; ++frame)
        {
            // The touches are set before the step, so the monitors and the controller all read
            // this frame's touches.
            Input.touches = frames.ContainsKey(frame) ? frames[frame].ToArray() : new Touch[0];
            Print("frame " + frame);
            Host.Step(1 / 30f);
            sticks.Update();
            sticks.Draw();
            // Stick positions are printed after Update and Draw have used this frame's touches.
            for (int stick = 0; stick < 2; ++stick)
                Print("  stick " + stick + " " + sticks.GetJoystickPosition(stick) + " thumb at " + thumbs[stick].position);
        }
    }
}
