using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class PeerFinder
{
	public class ClientData
	{
		public NetworkUtilities.NetworkHost Client;
		public string ClientName;
	};

    private class DeleteQueueEntry
    {
        public string IP;
        public float TimeToDelete;
    };
	
	public class ConnectRequest
	{
		public string IP;
		public bool bIsRemoteServer;
	};
	
	private enum PacketType{
		Packet_None = 0,
		Packet_Announce = 1,
		Packet_ConnectRequest = 2,
		Packet_ConnectValid = 3,
		Packet_ConnectInvalid = 4,
		Packet_StartServer = 5,
		Packet_ServerStarted = 6
	};
	
	public static int MaxConnections;
	public static int MaxAttempts = 30;
	public static int AppPort;
	//###USAGE: Where the announces go; point it at the other device's address where broadcasts can't be used.
	public static IPAddress AnnounceAddress = IPAddress.Broadcast;
	
	private static byte[] AnnounceMagic = new byte[]{ 0xFA, 0x7D, 0x64, 0x14};
	private static byte[] ConnectMagic = new byte[]{ 0xFA, 0x7D, 0x64, 0x15};
	private static byte[] ConnectValidMagic = new byte[]{ 0xFA, 0x7D, 0x64, 0x16};
	private static byte[] ConnectInvalidMagic = new byte[]{ 0xFA, 0x7D, 0x64, 0x17};
	private static byte[] ConnectStartServerMagic = new byte[]{ 0xFA, 0x7D, 0x64, 0x18};
	private static byte[] ConnectServerStartedMagic = new byte[]{ 0xFA, 0x7D, 0x64, 0x19};
	
	public static bool bKeepLooking = false;
	public static bool bFinished = false;
	
	static List<ClientData> FirstList;
	static List<ClientData> SecondList;
	static List<ClientData> FullClientList;
    static List<DeleteQueueEntry> QueuedForDelete;
	static object NewClientLock = new object();
	static bool bUseFirstListOnFinderThread = true;

	static NetworkUtilities.NetworkHost GameRequestedConnection;
	
	static ConnectRequest PendingRequest;
	static float DelayUntilReconnect = 0.0f;
	static float DelayStopSendingInvalid = 0.0f;
	static float LastGameTickTime = 0.0f;
	static bool bPendingConnectRequest = false;
	static bool bQueueValidConnect = false;
	static bool bQueueInvalidConnect = false;
	static bool bQueueServerStarted = false;
	static bool bPendingStartServer = false;
	static bool bPendingValidConnect = false;
	static bool bPendingInvalidConnect = false;
	static bool bConnectInProgress = false;
	static bool bIsLocalServer = false;
	
	
	
	public static void Log(string StringToLog)
	{
		//###DEBUG: For plugins, we won't be able to log to file
	}

	public static void ResetPeerFinderData()
	{
		FirstList = new List<ClientData>();
		SecondList = new List<ClientData>();
		FullClientList = new List<ClientData>();
        QueuedForDelete = new List<DeleteQueueEntry>();
		bPendingConnectRequest = false;
		bQueueValidConnect = false;
		bQueueInvalidConnect = false;
		bQueueServerStarted = false;
		bPendingStartServer = false;
		bPendingValidConnect = false;
		bPendingInvalidConnect = false;
		bConnectInProgress = false;
		bIsLocalServer = false;
		
		PendingRequest = null;
		GameRequestedConnection = null;
		bUseFirstListOnFinderThread = true;
		bKeepLooking = false;
		bFinished = false;		
	}
	
	public static void Start(int PortToUse)
	{
		Log("Starting PeerFinder");
		if(bKeepLooking)
		{
			Stop(true);
		}
		
		ResetPeerFinderData();
		NetworkUtilities.GetIP();
		NetworkUtilities.GetDeviceName();
		
		AppPort = PortToUse;
		
		bKeepLooking = true;
		
		Log("Starting PeerFinder Thread");
		Thread NewThread = new Thread(() => ThreadedLoop());
		NewThread.Start();
		Log("PeerFinder Running");
	}
	
	public static void Stop(bool bBlock = false)
	{
		Log("Stopping PeerFinder");
		UpdateList();
		bKeepLooking = false;
		bConnectInProgress = false;
		while(!bFinished && bBlock)
		{
			Thread.Sleep(100);
		}	
		Log("PeerFinder Stopped");
	}
	
	public static void ThreadedLoop()
	{
		bFinished = false;
		
		Log("PeerFinder Thread Started");
		IPEndPoint AnnounceDestination = new IPEndPoint(AnnounceAddress, AppPort);
		
		string DataToSend = NetworkUtilities.GetIP() + ";" + NetworkUtilities.GetDeviceName();
		
		//###RULE: Since we've opened our data socket for receiving, make sure we send at least one packet per 200ms so other devices know we're still there
		while(bKeepLooking || bQueueServerStarted || bQueueValidConnect)
		{
			AttemptConnect();
			SendUDPPacket(ref AnnounceDestination, DataToSend, ref AnnounceMagic);
			
			HandleSocketRead();
		}
		bFinished = true;
		Log("PeerFinder done looking.");
	}
	
	public static void MarshallNewClient(ClientData NewClient)
	{
		//####LOGIC: We're gonna add to one of two lists based on what list the process is currently reading.  This way we don't end up adding to a list during read.
		lock(NewClientLock)
		{
			if(bUseFirstListOnFinderThread)
			{
				FirstList.Add(NewClient);
			}
			else
			{
				SecondList.Add(NewClient);
			}
		}
	}
	
	public static void Update()
	{
		UpdateList();
		UpdateConnectRequest();
		LastGameTickTime = Time.timeSinceLevelLoad;
	}
	
	static void UpdateList()
	{
		//###RULE: Since the state of two lists is managed by two different threads, we need to make sure someone doesn't get clobbered.
		//####LOGIC: If the peer finder thread is still running, and they started adding devices to the second list that means they're not using the first list anymore, so switch.  
		//If the peer finder thread is still running and the game thread is done with the first list and we STILL haven't gotten any new additions, 
		//flip back since all things are quiet.
		if(bKeepLooking)
		{
			lock(NewClientLock)
			{
				//If the finder thread has switched to the second list and we're on the first one, switch so we don't clobber people.
				if(bUseFirstListOnFinderThread && FirstList.Count > 0 && SecondList.Count == 0)
				{
					bUseFirstListOnFinderThread = false;
				}
				//If the finder thread switched back to the first list and we're on the second, switch.
				else if(!bUseFirstListOnFinderThread && FirstList.Count == 0 && SecondList.Count > 0)
				{
					bUseFirstListOnFinderThread = true;
				}
			}
		
			if(bUseFirstListOnFinderThread)
			{
				UpdateClientListFromFinderList(ref SecondList);
			}
			else
			{
				UpdateClientListFromFinderList(ref FirstList);
			}
		}
	}

	public static List<ClientData> GetClientList()
	{
		return FullClientList;
	}
	
	//###RULE: Since this list gets updated three ways - additions, deleted, loops we need to merge two lists together with a top down vs a bottom up.
	static void UpdateClientListFromFinderList(ref List<ClientData> NewList)
	{
		//Check for additions first
		for(int Index1 = 0; Index1 < NewList.Count;Index1++)
		{
			bool bFoundInFullList = true;
			
			//So we don't see our self in the list
			if(NewList[Index1].Client.IP != NetworkUtilities.GetIP())
			{
				bFoundInFullList = false;
				for(int Index2 = 0; Index2 < FullClientList.Count;Index2++)
				{
					if(NewList[Index1].Client.IP == FullClientList[Index2].Client.IP)
					{
						bFoundInFullList = true;
					}
				}
			}
			
			//If we didn't see it during the check loop, we need to add it.
			if(!bFoundInFullList)
			{
				FullClientList.Add(NewList[Index1]);
				NetworkUtilities.PeerFoundDelegate(NewList[Index1]);
			}	
		}
		
		//Check for deletions
		for(int Index1 = 0; Index1 < FullClientList.Count;Index1++)
		{
			bool bQueuedForDelete = false;
			int QueueArrayIndex = 0;
			for(; QueueArrayIndex < QueuedForDelete.Count; QueueArrayIndex++)
			{
				if(FullClientList[Index1].Client.IP == QueuedForDelete[QueueArrayIndex].IP)
				{
					bQueuedForDelete = true;
					break;
				}
			}
			
			bool bFoundInNewList = false;
			for(int Index2 = 0; Index2 < NewList.Count;Index2++)
			{
				if(FullClientList[Index1].Client.IP == NewList[Index2].Client.IP)
				{
					bFoundInNewList = true;
					if(bQueuedForDelete)
					{
						QueuedForDelete.RemoveAt(QueueArrayIndex);
					}
					break;
				}
			}
			
			//If we didn't see it in the new list, and we're not already in the queue for delete, add a new entry for deletion
			if(!bFoundInNewList && !bQueuedForDelete)
			{
				DeleteQueueEntry NewEntry = new DeleteQueueEntry();
				NewEntry.IP = FullClientList[Index1].Client.IP;
				NewEntry.TimeToDelete = Time.timeSinceLevelLoad + NetworkUtilities.NetworkDelayBeforeAssumingMessageSent;
				
				QueuedForDelete.Add(NewEntry);
			}
		}
		
		for(int IndexEntry = 0; IndexEntry < QueuedForDelete.Count; IndexEntry++)
		{
			if(Time.timeSinceLevelLoad > QueuedForDelete[IndexEntry].TimeToDelete)
			{
				for(int Index1 = 0; Index1 < FullClientList.Count;Index1++)
				{
					if(QueuedForDelete[IndexEntry].IP == FullClientList[Index1].Client.IP)
					{
						ClientData TempData = FullClientList[Index1];
						FullClientList.RemoveAt(Index1);
						NetworkUtilities.PeerLostDelegate(TempData);
                        Index1--;
					}
				}
			}
		}
		
		
		NewList.Clear();
	}
	//###USAGE: Called by the game thread when you click to connect to a device.  It will send a connect request to game code
	public static void AttemptNewConnection(NetworkUtilities.NetworkHost NewConnection)
	{
		GameRequestedConnection = NewConnection;
	}
	
	
	static void AttemptConnect()
	{
		//If we have a new outgoing connection request and we don't have a response yet, send request
		if(GameRequestedConnection != null && PendingRequest == null)
		{
			IPEndPoint RequestDestination = new IPEndPoint(IPAddress.Parse(GameRequestedConnection.IP), AppPort);
			
			//Append whether or not this person should be server or not.
			List<NetworkUtilities.NetworkHost> TempList = new List<NetworkUtilities.NetworkHost>();
			TempList.Add(NetworkUtilities.GetLocalNetHost());
			TempList.Add(GameRequestedConnection);
			bool bThisDeviceShouldBeServer = GameRequestedConnection.IP == NetworkUtilities.GetServerHostForConnection(TempList).IP;
			
			
			string RequestData = NetworkUtilities.GetIP() + ";" + (bThisDeviceShouldBeServer?"1":"0");
			SendUDPPacket(ref RequestDestination, RequestData, ref ConnectMagic);
			Log("Sent connect request.");
		}
		
		//If we have a pending response, send the response back.
		if(PendingRequest != null)
		{
			//General connect accepted, no frills, no handler.
			if(bQueueValidConnect == true)
			{
				IPEndPoint RequestDestination = new IPEndPoint(IPAddress.Parse(PendingRequest.IP), AppPort);
				string RequestData = NetworkUtilities.GetIP();
				
				//If we're supposed to be the local server
				if(bIsLocalServer == true)
				{
					SendUDPPacket(ref RequestDestination, RequestData, ref ConnectValidMagic);
					
					Log("Sent connect valid.");
				}
				else
				{
					SendUDPPacket(ref RequestDestination, RequestData, ref ConnectStartServerMagic);
					Log("Sent start server.");
				}
			}
			//If we decided to quit, send the invalid response.
			//####LOGIC: We want to continue to send this a while because the game isn't likely to wait around for a network response.
			else if(bQueueInvalidConnect == true)
			{
				if(DelayStopSendingInvalid > LastGameTickTime)
				{
					IPEndPoint RequestDestination = new IPEndPoint(IPAddress.Parse(PendingRequest.IP), AppPort);
					string RequestData = NetworkUtilities.GetIP();
					
					SendUDPPacket(ref RequestDestination, RequestData, ref ConnectInvalidMagic);
					Log("Sent connect invalid.");
				}				
			}
			else if(bQueueServerStarted == true)
			{
				IPEndPoint RequestDestination = new IPEndPoint(IPAddress.Parse(PendingRequest.IP), AppPort);
				string RequestData = NetworkUtilities.GetIP();
				
				SendUDPPacket(ref RequestDestination, RequestData, ref ConnectServerStartedMagic);
				Log("Sent server started.");
			}
		}
	}

	static void SendUDPPacket(ref IPEndPoint Destination, string StringData, ref byte[] MagicBytes)
	{
		try
		{
			byte[] StringBytes = Encoding.UTF8.GetBytes(StringData);
			byte[] TotalBytesToSend = new byte[StringBytes.Length + MagicBytes.Length];
			System.Buffer.BlockCopy(MagicBytes, 0, TotalBytesToSend, 0, MagicBytes.Length);
			System.Buffer.BlockCopy(StringBytes, 0, TotalBytesToSend, MagicBytes.Length, StringBytes.Length);		

			using(UdpClient Client = new UdpClient(AppPort, AddressFamily.InterNetwork))
			{
				Client.Connect(Destination);
				Client.Send(TotalBytesToSend, TotalBytesToSend.Length);
			}
		}
		catch(SocketException SendException)
		{
			SendException.ToString();
		}
	}
	
	//So we can tell if data is announce or not.
	static bool CheckMagicMatchesMagic(ref byte[] RawBytes, ref byte[] MagicBytes)
	{
		bool bMagicMatch = false;
		if(RawBytes.Length >= MagicBytes.Length)
		{
			bMagicMatch = true;
			for(int IndexByte = 0; IndexByte < MagicBytes.Length; IndexByte++)
			{
				if(RawBytes[IndexByte] != MagicBytes[IndexByte])
				{
					bMagicMatch = false;
				}
			}
		}
		return bMagicMatch;
	}
	
	static PacketType HandleSocketRead()
	{
		PacketType ReceivedPacketType = PacketType.Packet_None;
		IPEndPoint RemoteAddress = new IPEndPoint(IPAddress.Any, 0);
		
		UdpClient DataClient = new UdpClient(AppPort);
		DataClient.Client.ReceiveTimeout = 100;
		try
		{
			byte[] RawBytes = DataClient.Receive(ref RemoteAddress);
			
			DataClient.Close();
			//#######CHEAP: Dirty inefficient way to do packet read, but it works for the small number of devices we have
			if(CheckMagicMatchesMagic(ref RawBytes, ref AnnounceMagic))
			{
				ReceivedPacketType = PacketType.Packet_Announce;
			}
			if(CheckMagicMatchesMagic(ref RawBytes, ref ConnectMagic))
			{
				ReceivedPacketType = PacketType.Packet_ConnectRequest;
			}
			if(CheckMagicMatchesMagic(ref RawBytes, ref ConnectValidMagic))
			{
				ReceivedPacketType = PacketType.Packet_ConnectValid;
			}
			if(CheckMagicMatchesMagic(ref RawBytes, ref ConnectInvalidMagic))
			{
				ReceivedPacketType = PacketType.Packet_ConnectInvalid;
			}
			if(CheckMagicMatchesMagic(ref RawBytes, ref ConnectStartServerMagic))
			{
				ReceivedPacketType = PacketType.Packet_StartServer;
			}
			if(CheckMagicMatchesMagic(ref RawBytes, ref ConnectServerStartedMagic))
			{
				ReceivedPacketType = PacketType.Packet_ServerStarted;
			}
			
			if(ReceivedPacketType == PacketType.Packet_Announce)
			{
				string FoundClientData = Encoding.UTF8.GetString(RawBytes, AnnounceMagic.Length, RawBytes.Length - AnnounceMagic.Length);
				
				int SeparatorIndex = FoundClientData.IndexOf(";");
				string ClientIP = FoundClientData.Substring(0, SeparatorIndex);						
				string ClientName = FoundClientData.Substring(SeparatorIndex + 1);
				
				ClientData NewClient = new ClientData();
				NewClient.ClientName = ClientName;
				NewClient.Client = new NetworkUtilities.NetworkHost();
				NewClient.Client.IP = ClientIP;
				NewClient.Client.Port = AppPort;

				MarshallNewClient(NewClient);
			}
			//Received a ConnectRequest
			else if(ReceivedPacketType == PacketType.Packet_ConnectRequest)
			{
				string ReceivedData = Encoding.ASCII.GetString(RawBytes, ConnectMagic.Length, RawBytes.Length - ConnectMagic.Length);
				
				string ClientIP = ReceivedData.Substring(0, ReceivedData.Length - 2);
				bool bReceivedShouldBeServer = ReceivedData.EndsWith("1");

				string OutgoingData = NetworkUtilities.GetIP();
				
				//if we're not currently in the middle of a connect request OR we've finished our connect requests.
				//Ignore this to prevent loops.  If the connect request is finished and we're retrying, we'd otherwise keep the game percolating
				if(!bConnectInProgress && LastGameTickTime > DelayUntilReconnect)
				{
					HandleConnectRequest(ClientIP, bReceivedShouldBeServer);				
					bPendingConnectRequest = true;
				}
				//If this person is already pending, queue the invalid
				else if(PendingRequest != null && ClientIP != PendingRequest.IP)
				{
					IPEndPoint RequestDestination = new IPEndPoint(IPAddress.Parse(ClientIP), AppPort);
					SendUDPPacket(ref RequestDestination, OutgoingData, ref ConnectInvalidMagic);
					Log("Sent connect invalid.");
				}
			}
			//Received a ValidConnect
			else if(ReceivedPacketType == PacketType.Packet_ConnectValid)
			{
				string ClientIP = Encoding.ASCII.GetString(RawBytes, ConnectValidMagic.Length, RawBytes.Length - ConnectValidMagic.Length);
				
				if(IsRequestedConnection(ClientIP))
				{
					HandleConnectRequest(ClientIP, false);
					bPendingValidConnect = true;
				}
			}
			//Received a InvalidConnect
			else if(ReceivedPacketType == PacketType.Packet_ConnectInvalid)
			{
				string ClientIP = Encoding.ASCII.GetString(RawBytes, ConnectInvalidMagic.Length, RawBytes.Length - ConnectInvalidMagic.Length);
				
				if(IsRequestedConnection(ClientIP) || IsPendingRequest(ClientIP))
				{
					bPendingInvalidConnect = true;
					RejectConnectRequest();
				}
			}
			else if(ReceivedPacketType == PacketType.Packet_StartServer)
			{
				string ClientIP = Encoding.ASCII.GetString(RawBytes, ConnectStartServerMagic.Length, RawBytes.Length - ConnectStartServerMagic.Length);
			
				if(IsRequestedConnection(ClientIP))
				{
					HandleConnectRequest(ClientIP, true);	
					if(bKeepLooking)
						bPendingStartServer = true;
				}
			}			
			else if(ReceivedPacketType == PacketType.Packet_ServerStarted)
			{
				string ClientIP = Encoding.ASCII.GetString(RawBytes, ConnectServerStartedMagic.Length, RawBytes.Length - ConnectServerStartedMagic.Length);
				
				if(IsPendingRequest(ClientIP))
				{
					HandleConnectRequest(ClientIP, false);
					bPendingValidConnect = true;
				}
			}
		}
		catch(SocketException ReadException)
		{
			ReadException.ToString();
		}
		finally
		{
			try
			{
				DataClient.Close();
			}
			catch(SocketException CloseException)
			{
				CloseException.ToString();
			}
		}
		return ReceivedPacketType;
	}

	//Responses only count when they come from the device we asked to connect to.
	static bool IsRequestedConnection(string RemoteIP)
	{
		NetworkUtilities.NetworkHost Requested = GameRequestedConnection;
		return Requested != null && Requested.IP == RemoteIP;
	}
	
	static bool IsPendingRequest(string RemoteIP)
	{
		ConnectRequest Pending = PendingRequest;
		return Pending != null && Pending.IP == RemoteIP;
	}

	static void HandleConnectRequest(string RemoteIP, bool bWantsToBeLocalServer)
	{
		if(PendingRequest == null)
		{
			PendingRequest = new ConnectRequest();
		}
		PendingRequest.IP = RemoteIP;
		bIsLocalServer = bWantsToBeLocalServer;
		bConnectInProgress = true;
		bQueueInvalidConnect = false;
	}
	
	static void UpdateConnectRequest()
	{
		if(bPendingConnectRequest == true && PendingRequest != null && NetworkUtilities.PromptForConnectRequest != null)
		{
			Log("Prompting for connection accept.");
			NetworkUtilities.PromptForConnectRequest(GetClientDataForIP(PendingRequest.IP));
			bPendingConnectRequest = false;
		}
		else if(bPendingStartServer == true && NetworkUtilities.HandleHostJoin != null)
		{
			Log("Start server request received.");
			bPendingStartServer = false;
			bQueueServerStarted = true;
			NetworkUtilities.HandleHostJoin(NetworkUtilities.NetworkHost.CreateHost(PendingRequest.IP), true);
			NetworkUtilities.StartTimeSync(NetworkUtilities.NetworkHost.CreateHost(PendingRequest.IP));			
		}
		//We only currently handle valid joins for clients, because the server notifies it's game code when it sends out the valid connect request.
		//Means two invalids being sent if we ever decide to reject based on game code later.
		else if(bPendingValidConnect == true && NetworkUtilities.HandleHostJoin != null)
		{
			Log("Valid connect received.");
			NetworkUtilities.HandleHostJoin(NetworkUtilities.NetworkHost.CreateHost(PendingRequest.IP), false);
			NetworkUtilities.StartTimeSync(NetworkUtilities.NetworkHost.CreateHost(PendingRequest.IP));
			bPendingValidConnect = false;
		}
		else if(bPendingInvalidConnect == true && NetworkUtilities.HandleRejection != null)
		{
			Log("Invalid connect received.");
			NetworkUtilities.HandleRejection();
			bPendingInvalidConnect = false;
		}
	}
	
	static ClientData GetClientDataForIP(string IP)
	{
		for(int IndexClient = 0; IndexClient < FullClientList.Count; IndexClient++)
		{
			if(FullClientList[IndexClient].Client.IP == IP)
			{
				return FullClientList[IndexClient];
			}
		}
		return new ClientData();
	}
	
	public static void AcceptConnectRequest()
	{
		//At this point we assume all connect requests are valid, because the game didn't say otherwise.  
		//But we still need to make sure the game was expecting this response.
		bQueueValidConnect = true;
		bPendingConnectRequest = false;
		if(PendingRequest != null && NetworkUtilities.HandleHostJoin != null)
		{
			NetworkUtilities.HandleHostJoin(NetworkUtilities.NetworkHost.CreateHost( PendingRequest.IP ), bIsLocalServer);
			NetworkUtilities.StartTimeSync(NetworkUtilities.NetworkHost.CreateHost( PendingRequest.IP ));
		}
	}
	
	public static void RejectConnectRequest()
	{
		bQueueInvalidConnect = true;
		bPendingConnectRequest = false;
		bConnectInProgress = false;
		GameRequestedConnection = null;
		DelayUntilReconnect = LastGameTickTime + NetworkUtilities.NetworkDelayBeforeAssumingMessageSent;
		DelayStopSendingInvalid = LastGameTickTime + NetworkUtilities.NetworkDelayBeforeAssumingMessageSent;
	}

	public static void PlayerJoined()
	{
		bQueueServerStarted = false;
		bQueueValidConnect = false;
	}
	
}
