/*
 * Estimates the clock offset between this device and one other peer by exchanging timestamps over
 * UDP on a background thread, then shifts NetworkUtilities.NetworkTime by that offset. Start
 * resets the state, stores the port and peer, and runs ThreadedLoop. Each pass of that loop calls
 * SendNecessaryInfo to resend whatever the current stage needs, then HandleSocketCommunication to
 * wait briefly for one packet that may advance the stage. The server moves Waiting,
 * SendingServerTime, WaitingOnSuccessFail; the client moves Waiting (sending Retry),
 * SendingClientTime, then back to Waiting, so every message repeats until the reply that changes
 * the stage arrives. After SyncRounds completed rounds the client averages the per-round offsets
 * and adjusts its time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class TimeSync
{
	
	
	/// <summary>
	/// Kinds a received packet is sorted into; a Retry packet changes the stage directly and is
	/// reported as Packet_None.
	/// </summary>
	private enum PacketType{
		Packet_None = 0,
		Packet_ServerTime = 1,
		Packet_ClientTime = 2,
		Packet_ServerFollowup = 3,
		Packet_Retry = 4,
		Packet_SyncSuccess = 5
	};
	
	/// <summary>
	/// One round's four timestamps. ServerSentTime and ServerRecvTime are server NetworkTime
	/// readings; the other two are client readings. A value of -1 marks one not yet filled.
	/// </summary>
	private class SendRecord
	{
		public float ServerSentTime;
		public float ClientRecvTime;
		public float ClientSentTime;
		public float ServerRecvTime;
	
		public float GetEstimatedOffset()
		{
			// Client minus server clock, averaged over both directions. Example: client 5 ahead, 1
			// second each way: ServerSent 100, ClientRecv 106, ClientSent 106, ServerRecv 102,
			// giving (106-100-102+106)/2 = 5.
			return (ClientRecvTime - ServerSentTime - ServerRecvTime + ClientSentTime)/2.0f;
		}
	}
	
	public static int AppPort;
	
	/// <summary>
	/// Four-byte prefixes that open every packet and name its type. They differ only in their last
	/// byte, and the text after them is read back as ASCII.
	/// </summary>
	private static byte[] ServerTimeMagic = new byte[]{ 0xFA, 0x7D, 0x65, 0x14};
	private static byte[] ClientTimeMagic = new byte[]{ 0xFA, 0x7D, 0x65, 0x15};
	private static byte[] ServerFollowupMagic = new byte[]{ 0xFA, 0x7D, 0x65, 0x16};
	private static byte[] RetryMagic = new byte[]{ 0xFA, 0x7D, 0x65, 0x17};
	
	/// <summary>
	/// Completed rounds the client collects before averaging.
	/// </summary>
	private static int SyncRounds = 10;
	private static List<SendRecord> SyncRecords = new List<SendRecord>();
	private static SendRecord CurrentRecord;
	
    /// <summary>
    /// Cleared by Stop to end ThreadedLoop; bFinished is set by the loop once it has exited.
    /// </summary>
    public static bool bKeepSyncing = false;
    public static bool bFinished = false;

	public static int CurrentRound = 0;
	/// <summary>
	/// Last averaged offset already applied to NetworkTime; ResetRound sets it back to zero.
	/// </summary>
	public static float CalculatedOffset = 0.0f;
	public static NetworkUtilities.NetworkHost OtherPeer;
	
	private enum SyncStage
	{
		Stage_Waiting = 0,
		Stage_SendingServerTime = 1,
		Stage_SendingClientTime = 2,
		Stage_WaitingOnSuccessFail = 3
	};
	
	private static SyncStage CurrentStage = SyncStage.Stage_Waiting;
	
	public static void Log(string StringToLog)
	{
		//###DEBUG: For plugins, we won't be able to log to file
	}

	/// <summary>
	/// Discards collected records and restarts from Waiting with a blank record. Start uses it, and
	/// so does a finished set of rounds that fails MeetsDistributionCriteria.
	/// </summary>
	public static void ResetRound()
	{
		Log("Resetting round");
		CurrentRound = 0;
		CurrentStage = SyncStage.Stage_Waiting;
		Log("Setting stage to Waiting");
		SyncRecords = new List<SendRecord>();
		CurrentRecord = new SendRecord();
		
		CurrentRecord.ServerSentTime = -1.0f;
		CurrentRecord.ClientRecvTime = -1.0f;
		CurrentRecord.ClientSentTime = -1.0f;
		CurrentRecord.ServerRecvTime = -1.0f;
		CalculatedOffset = 0.0f;
	}
	
	public static void ResetTimeSyncData()
	{
		bKeepSyncing = false;
		bFinished = false;
		
		ResetRound();
	}
	
	//###USAGE: Call this to start the thread which will exchange times with the other peer.
	public static void Start(int PortToUse, NetworkUtilities.NetworkHost PeerToSyncWith)
	{
		Log("Starting TimeSync");
		// A running loop is stopped and waited for before state is reset, so the old thread has
		// exited before the new one starts.
		if(bKeepSyncing)
		{
			Stop(true);
		}
		
		ResetTimeSyncData();
		NetworkUtilities.GetIP();
		NetworkUtilities.GetDeviceName();
		
		AppPort = PortToUse;
		OtherPeer = PeerToSyncWith;
		
		bKeepSyncing = true;
		
		Log("Starting TimeSync Thread");
		Thread NewThread = new Thread(() => ThreadedLoop());
		NewThread.Start();
		Log("TimeSync Running");
	}
	
	//###USAGE: Shuts down the background sync thread.
	public static void Stop(bool bBlock = false)
	{
		Log("Stopping TimeSync");
		bKeepSyncing = false;
		// With bBlock, polls every 100 ms until ThreadedLoop sets bFinished. Without it, returns
		// at once while the thread may still be inside its last receive.
		while(!bFinished && bBlock)
		{
			Thread.Sleep(100);
		}	
		Log("TimeSync Stopped");
	}
	//Does the work for the sync thread.
	public static void ThreadedLoop()
	{
		bFinished = false;
		
		Log("TimeSync Thread Started");
		
		// When nothing arrives, each pass takes about the 100 ms receive timeout, so the current
		// stage's packet goes out about ten times a second.
		while(bKeepSyncing)
		{
			SendNecessaryInfo();
			HandleSocketCommunication();
		}
		bFinished = true;
		Log("TimeSync done syncing.");
	}	
	static void SendUDPPacket(ref IPEndPoint Destination, string StringData, ref byte[] MagicBytes)
	{
		try
		{
			byte[] StringBytes = Encoding.UTF8.GetBytes(StringData);
			byte[] TotalBytesToSend = new byte[StringBytes.Length + MagicBytes.Length];
			System.Buffer.BlockCopy(MagicBytes, 0, TotalBytesToSend, 0, MagicBytes.Length);
			System.Buffer.BlockCopy(StringBytes, 0, TotalBytesToSend, MagicBytes.Length, StringBytes.Length);		

			// Binds the same AppPort the receive side listens on; the receiving client is closed
			// before each send, which leaves the port free.
			using(UdpClient Client = new UdpClient(AppPort, AddressFamily.InterNetwork))
			{
				Client.Connect(Destination);
				Client.Send(TotalBytesToSend, TotalBytesToSend.Length);
			}
		}
		catch(SocketException SendException)
		{
			// A failed send is swallowed; the stage's packet is sent again on the next pass.
			SendException.ToString();
		}
	}
	//So we can tell which kind of packet we got
	static bool CheckMagicMatchesMagic(ref byte[] RawBytes, ref byte[] MagicBytes)
	{
		bool bMagicMatch = false;
		// Shorter packets never match. Every magic byte is compared, and any mismatch clears the
		// result.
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
	
	static PacketType HandleSocketCommunication()
	{
		PacketType ReceivedPacketType = PacketType.Packet_None;
		IPEndPoint RemoteAddress = new IPEndPoint(IPAddress.Any, 0);
		
		// A new listening client is made on each pass. The 100 ms ReceiveTimeout makes Receive
		// throw a SocketException when nothing arrives, and the catch below absorbs it.
		UdpClient DataClient = new UdpClient(AppPort);	
		DataClient.Client.ReceiveTimeout = 100;
		try
		{
		
			byte[] RawBytes = DataClient.Receive(ref RemoteAddress);
			
			// Closing right after the receive, and again in finally for the timeout path, frees
			// AppPort for the next send.
			DataClient.Close();
			//#######CHEAP: Dirty inefficient way to do packet read, but it works for the small number of devices we have
			if(CheckMagicMatchesMagic(ref RawBytes, ref ServerTimeMagic))
			{
				ReceivedPacketType = PacketType.Packet_ServerTime;
			}
			if(CheckMagicMatchesMagic(ref RawBytes, ref ClientTimeMagic))
			{
				ReceivedPacketType = PacketType.Packet_ClientTime;
			}
			if(CheckMagicMatchesMagic(ref RawBytes, ref ServerFollowupMagic))
			{
				ReceivedPacketType = PacketType.Packet_ServerFollowup;
			}
			if(CheckMagicMatchesMagic(ref RawBytes, ref RetryMagic))
			{
				// A Retry moves this peer straight to SendingServerTime from any stage. The server
				// gets it from a client in Waiting, which starts the first round or the next one
				// after a follow-up.
				CurrentStage = SyncStage.Stage_SendingServerTime;
			}
			
			//ServerTime - Client receives this message and RecordServerTime(float)
			if(ReceivedPacketType == PacketType.Packet_ServerTime)
			{
				// The payload is a single NetworkTime value; if it does not parse, the packet is
				// dropped.
				string ServerTime = Encoding.ASCII.GetString(RawBytes, ServerTimeMagic.Length, RawBytes.Length - ServerTimeMagic.Length);
				float ServerTimeFloat;
				if(float.TryParse(ServerTime, out ServerTimeFloat))
				{
					RecordServerTime(ServerTimeFloat);
				}
			}
			else if(ReceivedPacketType == PacketType.Packet_ClientTime)
			{
				string ThreeTimes = Encoding.ASCII.GetString(RawBytes, ClientTimeMagic.Length, RawBytes.Length - ClientTimeMagic.Length);
				
				float ServerSentTimeFloat;
				float ClientRecvTimeFloat;
				float ClientSentTimeFloat;
				
				// The payload is ServerSentTime;ClientRecvTime;ClientSentTime, split on its first
				// two semicolons.
				int ExtractSeparatorIndex = ThreeTimes.IndexOf(";");			
				string ServerSentTime = ThreeTimes.Substring(0, ExtractSeparatorIndex);						
				string OtherTimes = ThreeTimes.Substring(ExtractSeparatorIndex + 1);
				
				ExtractSeparatorIndex = OtherTimes.IndexOf(";");			
				string ClientRecvTime = OtherTimes.Substring(0, ExtractSeparatorIndex);						
				string ClientSentTime = OtherTimes.Substring(ExtractSeparatorIndex + 1);
				
				if(float.TryParse(ServerSentTime, out ServerSentTimeFloat)
				&& float.TryParse(ClientRecvTime, out ClientRecvTimeFloat)
				&& float.TryParse(ClientSentTime, out ClientSentTimeFloat))
				{
					RecordClientTime(ServerSentTimeFloat, ClientRecvTimeFloat, ClientSentTimeFloat);
				}
			}
			else if(ReceivedPacketType == PacketType.Packet_ServerFollowup)
			{
				string FourTimes = Encoding.ASCII.GetString(RawBytes, ServerFollowupMagic.Length, RawBytes.Length - ServerFollowupMagic.Length);
				
				float ServerSentTimeFloat;
				float ClientRecvTimeFloat;
				float ClientSentTimeFloat;
				float ServerRecvTimeFloat;
				
				// The payload adds ServerRecvTime as a fourth field, split on three semicolons.
				int ExtractSeparatorIndex = FourTimes.IndexOf(";");			
				string ServerSentTime = FourTimes.Substring(0, ExtractSeparatorIndex);						
				string OtherTimes = FourTimes.Substring(ExtractSeparatorIndex + 1);
				
				ExtractSeparatorIndex = OtherTimes.IndexOf(";");			
				string ClientRecvTime = OtherTimes.Substring(0, ExtractSeparatorIndex);						
				OtherTimes = OtherTimes.Substring(ExtractSeparatorIndex + 1);
				
				ExtractSeparatorIndex = OtherTimes.IndexOf(";");			
				string ClientSentTime = OtherTimes.Substring(0, ExtractSeparatorIndex);						
				string ServerRecvTime = OtherTimes.Substring(ExtractSeparatorIndex + 1);
				
				if(float.TryParse(ServerSentTime, out ServerSentTimeFloat)
				&& float.TryParse(ClientRecvTime, out ClientRecvTimeFloat)
				&& float.TryParse(ClientSentTime, out ClientSentTimeFloat)
				&& float.TryParse(ServerRecvTime, out ServerRecvTimeFloat))
				{
					RecordServerFollowUp(ServerSentTimeFloat, ClientRecvTimeFloat, ClientSentTimeFloat, ServerRecvTimeFloat);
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
	
	public static void SendNecessaryInfo()
	{
		//When we're in the waiting stage, we just send a Retry packet to make the server spring into life
		if(CurrentStage == SyncStage.Stage_Waiting)
		{
			// The server leaves Waiting on its own. A client stays there and sends an empty Retry
			// each pass until a ServerTime packet arrives.
			if(NetworkUtilities.bIsServer)
			{
				Log("Setting stage to SendingServerTime");
				CurrentStage = SyncStage.Stage_SendingServerTime;
			}
			else
			{
				IPEndPoint RetryDestination = new IPEndPoint(IPAddress.Parse(OtherPeer.IP), AppPort);
				SendUDPPacket(ref RetryDestination, string.Empty, ref RetryMagic);
			}
		}
		//When we're sending our time, send it as fast as the packets can make it.
		else if(CurrentStage == SyncStage.Stage_SendingServerTime)
		{
			IPEndPoint ServerTimeDestination = new IPEndPoint(IPAddress.Parse(OtherPeer.IP), AppPort);
			// The time is read fresh for every resend, so the client records whichever copy
			// reached it first.
			string ServerTimeString = NetworkUtilities.NetworkTime.ToString();
			SendUDPPacket(ref ServerTimeDestination, ServerTimeString, ref ServerTimeMagic);
		}
		else if(CurrentStage == SyncStage.Stage_SendingClientTime)
		{
			IPEndPoint ClientTimeDestination = new IPEndPoint(IPAddress.Parse(OtherPeer.IP), AppPort);
			// Echoes the recorded server-send and client-receive times and appends the current
			// time as ClientSentTime.
			string ClientTimeString = CurrentRecord.ServerSentTime.ToString() + ";" + CurrentRecord.ClientRecvTime.ToString() + ";" + NetworkUtilities.NetworkTime.ToString();
			SendUDPPacket(ref ClientTimeDestination, ClientTimeString, ref ClientTimeMagic);
		}
		else if(CurrentStage == SyncStage.Stage_WaitingOnSuccessFail)
		{
			//Server Repeat
			IPEndPoint ServerFollowupDestination = new IPEndPoint(IPAddress.Parse(OtherPeer.IP), AppPort);
			// The server repeats this follow-up with all four times until a Retry from the client
			// moves it on.
			string ServerFollowupString = 	 CurrentRecord.ServerSentTime.ToString() + ";"
											+CurrentRecord.ClientRecvTime.ToString() + ";"
											+CurrentRecord.ClientSentTime.ToString() + ";"
											+CurrentRecord.ServerRecvTime.ToString();
			SendUDPPacket(ref ServerFollowupDestination, ServerFollowupString, ref ServerFollowupMagic);
		}
	}
	
	public static void RecordServerTime(float ServerSentTime)
	{
		// Only a client in Waiting accepts this, so copies that arrive after the stage has changed
		// are ignored.
		if(CurrentStage == SyncStage.Stage_Waiting)
		{
			CurrentRecord.ServerSentTime = ServerSentTime;
			CurrentRecord.ClientRecvTime = NetworkUtilities.NetworkTime;
			CurrentStage = SyncStage.Stage_SendingClientTime;
			Log("Setting stage to SendingClientTime");
		}
	}
	
	public static void RecordClientTime(float ServerSentTime, float ClientRecvTime, float ClientSentTime)
	{
		// Only the server in SendingServerTime accepts this. ServerRecvTime is stamped on arrival.
		if(CurrentStage == SyncStage.Stage_SendingServerTime)
		{
			CurrentRecord.ServerSentTime = ServerSentTime;
			CurrentRecord.ClientRecvTime = ClientRecvTime;
			CurrentRecord.ClientSentTime = ClientSentTime;
			CurrentRecord.ServerRecvTime = NetworkUtilities.NetworkTime;
			CurrentStage = SyncStage.Stage_WaitingOnSuccessFail;
			Log("Setting stage to WaitingOnSuccessFail");
		}
	}
	
	public static void RecordServerFollowUp(float ServerSentTime, float ClientRecvTime, float ClientSentTime, float ServerRecvTime)
	{
		// Only a client waiting in SendingClientTime accepts the follow-up, so repeated copies of
		// it count as one round.
		if(CurrentStage == SyncStage.Stage_SendingClientTime)
		{
			CurrentRecord.ServerSentTime = ServerSentTime;
			CurrentRecord.ClientRecvTime = ClientRecvTime;
			CurrentRecord.ClientSentTime = ClientSentTime;
			CurrentRecord.ServerRecvTime = ServerRecvTime;
			SyncRecords.Add(CurrentRecord);
			CurrentRound++;
			// With SyncRounds at 10, the tenth accepted follow-up triggers averaging.
			if(CurrentRound >= SyncRounds)
			{
				//Round done, compare times and get final calculated offset.
				if(MeetsDistributionCriteria())
				{
				
					float OldOffset = CalculatedOffset;
					CalculateOffset();
					
					Log("Estimated offset at " + CalculatedOffset + ".  Adjusting NetworkTime appropriately.");
					// Subtracts only the change from the last applied estimate. Example: a new
					// offset of 5 after an old one of 0 moves this NetworkTime back by 5.
					NetworkUtilities.NetworkTime -= (CalculatedOffset - OldOffset);
					NetworkManager.TimeSyncDone();
				}
				else
				{
					ResetRound();
				}
			}
			else
			{
				// A new record, not a cleared one, because SyncRecords holds a reference to the
				// record just stored.
				CurrentRecord = new SendRecord();
		
				CurrentRecord.ServerSentTime = -1.0f;
				CurrentRecord.ClientRecvTime = -1.0f;
				CurrentRecord.ClientSentTime = -1.0f;
				CurrentRecord.ServerRecvTime = -1.0f;
				// Back to Waiting so this client sends Retry, which pulls the server out of its
				// follow-up stage and into a new round.
				CurrentStage = SyncStage.Stage_Waiting;
			}
		}
	}
	
	public static bool MeetsDistributionCriteria()
	{
		Log("Meets distribution criteria");
		return true;
	}
	
	public static void CalculateOffset()
	{
		float Total = 0.0f;
		for(int IndexSyncRound = 0; IndexSyncRound < SyncRecords.Count; IndexSyncRound++)
		{
			Total += SyncRecords[IndexSyncRound].GetEstimatedOffset();
		}
		// Mean of the stored rounds' estimates; for example, rounds estimating 4, 5 and 6 give 5.
		CalculatedOffset = Total / SyncRecords.Count;
	}
}
