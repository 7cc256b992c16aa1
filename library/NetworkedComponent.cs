/*
 * Keeps a GameObject's position and rotation in sync over Unity's legacy networking, and schedules
 * remote procedure calls to run at a shared network time. On creation the component makes sure it
 * has a NetworkView that observes it, and registers with NetworkManager. Each frame it either runs
 * the owning side's LocalUpdate or, on receivers, moves the object by extrapolating a short
 * history of received positions. OnSerializeNetworkView fills that history. RPC requests made
 * before the component has been enabled for half a second of network time are held in a local
 * queue and sent later. Each request goes through a typed RPC handler that reflection picks from
 * the argument types.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;



public class NetworkedComponent : MonoBehaviour
{
    /// <summary>
    /// Holds one deferred RPC request. NetworkTimeToMakeTheCall is already an absolute network
    /// time. NumParams (1 to 3) tells ProcessOnEnableQueue which of the three parameter fields to
    /// pass on.
    /// </summary>
    public class RPCQueueForEnabledEntry
    {
        public NetworkedComponent CallingObject;
        public string RPCFunction;
        public RPCMode ModeToUse;
        public float NetworkTimeToMakeTheCall;
        public object FirstParam;
        public object SecondParam;
        public object ThirdParam;
        public int NumParams;
    };

    
    /// <summary>
    /// Fixed five-slot history of positions and their network times, with index 0 newest and 4
    /// oldest, used to extrapolate where a remotely driven object should be now.
    /// </summary>
    public class Vector3History
    {
		public Vector3[] Vectors = new Vector3[5];
		public float[] Times = new float[5];
		
		
		public Vector3History(Vector3 SeedValue)
		{
			// Every slot starts at the seed, so the first projections add no movement. Times
			// starts as 1,0,0,0,0, which makes the mean time step in ProjectNewValue 0.25 rather
			// than zero.
			Vectors[0] = Vectors[1] = Vectors[2] = Vectors[3] = Vectors[4] = SeedValue;
			Times[0] = 1;
			Times[1] = 0;
		}
		
		
		/// <summary>
		/// Repeats the newest vector at a new time when no fresh data arrived. Each repeated copy
		/// adds a zero-length step, so the projected velocity decays toward zero the longer updates
		/// stay away.
		/// </summary>
		public void Pad(float NewTime)
		{
			if (NewTime != Times[0])
			{
				AddNewValue(Vectors[0], NewTime);
			}
		}
		
		
		/// <summary>
		/// Shifts every slot one place older only when the time differs from the newest one. A
		/// second value for the same time just overwrites slot 0, so consecutive stored times stay
		/// distinct.
		/// </summary>
		public void AddNewValue(Vector3 NewVector, float NewTime)
		{
			if (NewTime != Times[0])
			{
				Vectors[4] = Vectors[3];
				Vectors[3] = Vectors[2];
				Vectors[2] = Vectors[1];
				Vectors[1] = Vectors[0];
				
				Times[4] = Times[3];
				Times[3] = Times[2];
				Times[2] = Times[1];
				Times[1] = Times[0];
				
				Vectors[0] = NewVector;
				Times[0] = NewTime;
			}
			else
			{
				Vectors[0] = NewVector;
			}
		}

        
        public Vector3 GetVectorAverage()
        {
            return (Vectors[0] + Vectors[1] + Vectors[2] + Vectors[3] + Vectors[4]) / 5.0f;
        }
        
        
        /// <summary>
        /// Mean offset of the stored vectors from FromPosition, equal to GetVectorAverage() minus
        /// FromPosition.
        /// </summary>
        public Vector3 GetVectorAverageFromPosition(Vector3 FromPosition)
        {
            return (Vectors[0] - FromPosition + Vectors[1] - FromPosition + Vectors[2] - FromPosition + Vectors[3] - FromPosition + Vectors[4] - FromPosition) / 5.0f;
        }
	    
	    
	    /// <summary>
	    /// Linear extrapolation: averages the four step vectors and the four time steps between
	    /// neighbouring samples, then moves the newest vector by the mean step, scaled by how many
	    /// mean time steps have passed since it. Example: times 10, 9.9, 9.8, 9.7, 9.6 with x
	    /// growing 1 per sample give a mean step of 1 per 0.1; at time 10.05 alpha is 0.5, so the
	    /// result is the newest x plus 0.5.
	    /// </summary>
	    public Vector3 ProjectNewValue(float CurrentTime)
	    {
			Vector3 MeanVector = new Vector3(0, 0, 0);
			float MeanTime = 0;
			
			for (int VectorIndex = 0; VectorIndex < 4; ++VectorIndex)
			{
				MeanVector += Vectors[VectorIndex] - Vectors[VectorIndex + 1];
				MeanTime += Times[VectorIndex] - Times[VectorIndex + 1];
			}
			
			MeanVector /= 4.0f;
			MeanTime /= 4.0f;
			
			float NewAlpha = (CurrentTime - Times[0]) / MeanTime;
	    
	        return Vectors[0] + (MeanVector * NewAlpha);
	    }
    }
    

    
    /// <summary>
    /// Shared by all instances; when true, SetLocalUpdate treats every component as locally driven.
    /// </summary>
    protected static bool bOffline = false;
    /// <summary>
    /// True when this side computes the object's state itself through LocalUpdate; false when it
    /// follows serialized values through RemoteUpdate.
    /// </summary>
    protected bool bLocalUpdate = true;
    public bool bNetManagerTracked = true;
    protected NetworkView NetworkViewInst;
    /// <summary>
    /// Serialized along with the transform. On the driving side Update clears it before
    /// LocalUpdate, so the value sent is whatever LocalUpdate left there. On receivers the history
    /// is padded each frame while it is false.
    /// </summary>
    protected bool bNetChange;
    /// <summary>
    /// Non-null once CreateNetHelpers has run, which is what stops that method from setting things
    /// up twice.
    /// </summary>
    public NetworkManager.GameObjectNetworkState GameObjectNetState;
    public List <RPCQueueForEnabledEntry> QueueForEnabled = new List <RPCQueueForEnabledEntry>();
    /// <summary>
    /// True only while ProcessOnEnableQueue runs. It tells QueueRPCRequest that the time it
    /// receives is already absolute.
    /// </summary>
    private bool bFromOnEnableQueue = false;
    protected Vector3History PositionHistory = new Vector3History(new Vector3(0, 0, 0));

    /// <summary>
    /// Network time at which queued requests are released; zero until OnEnable sets it.
    /// </summary>
    private float TimeToProcessOnEnableQueue;
    private bool bHasProcessedOnEnableQueue;



	public virtual void Awake () 
	{
		CreateNetHelpers();
	}



    /// <summary>
    /// Does nothing once GameObjectNetState is set. Otherwise it decides the update role, reuses or
    /// adds a NetworkView, and makes that view observe this component so Unity calls
    /// OnSerializeNetworkView. Last, it registers with NetworkManager.
    /// </summary>
    public virtual void CreateNetHelpers()
    {
        if (GameObjectNetState == null)
        {
            SetLocalUpdate();
        
            NetworkViewInst = gameObject.GetComponent <NetworkView>();
            if (NetworkViewInst == null)
            {
                NetworkViewInst = gameObject.AddComponent <NetworkView>();
            }
            NetworkViewInst.observed = this;
            
            GameObjectNetState = NetworkManager.TrackGameObject(this);
        }
    }
    
    
    
    public virtual void SetLocalUpdate()
    {
        // Local updating applies on a server, when offline is forced, or when not connected as a
        // client. Only a connected non-server client follows remote state.
        bLocalUpdate = Network.isServer || bOffline || !Network.isClient;
    }
    
    
    
	public virtual void Start ()
	{
	}
	
	
	
	public virtual void OnEnable()
	{
		// Each enable restarts the half-second wait before queued RPC requests are released.
		bHasProcessedOnEnableQueue = false;
		TimeToProcessOnEnableQueue = NetworkUtilities.NetworkTime + 0.5f;
	}
    
	
	
	public virtual void Update ()
	{
        CheckProcessOnEnableQueue();
        
        if (bLocalUpdate)
        {
            bNetChange = false;
            LocalUpdate();
        }
        else
        {
            // While no change flag has arrived, pad the history at the current time so the
            // extrapolation slows down instead of continuing at the last velocity.
            if (!bNetChange)
            {
                PositionHistory.Pad(NetworkUtilities.NetworkTime);
            }
            
            RemoteUpdate();
        }
	}
	
	
	
	public virtual void CheckProcessOnEnableQueue()
	{
        // Releases the queue once per enable. The 0.1 floor keeps it from firing before OnEnable
        // has set a time, and the flag blocks repeats until the next OnEnable.
        if ((!bHasProcessedOnEnableQueue) & (TimeToProcessOnEnableQueue > 0.1f) & (NetworkUtilities.NetworkTime > TimeToProcessOnEnableQueue))
        {
        	// Set before processing, so QueueRPCRequest, when called from the queue, sends at once
        	// instead of re-queuing the entry.
        	bHasProcessedOnEnableQueue = true;
        	ProcessOnEnableQueue();
        }
	}




    /// <summary>
    /// Returns the fields to their pre-setup values; clearing GameObjectNetState lets the next
    /// CreateNetHelpers run in full. Neither the NetworkView component nor the RPC queue is
    /// touched.
    /// </summary>
    public virtual void ResetState()
    {
        NetworkViewInst = null;
        bLocalUpdate = true;
	    bNetChange = false;
        GameObjectNetState = null;
        bNetManagerTracked = true;
    }




    /// <summary>
    /// Unity calls this on the observed component both when sending and when receiving; one body
    /// handles both directions.
    /// </summary>
    public void OnSerializeNetworkView(BitStream Stream, NetworkMessageInfo Info)
    {
        SerializeNetworkValues(Stream);
    }
	
	
	
	public virtual void SerializeNetworkValues(BitStream Stream)
	{
        // BitStream.Serialize writes the value when sending and overwrites it when receiving, so
        // each field is read, serialized and written back. Position passes through
        // NetworkTransformPosition on the way out and back in; with the default identity
        // conversion a sender's position is left unchanged. Every serialized position is also
        // recorded in the history at the current network time.
        Vector3 NetworkPosition = NetworkTransformPosition(transform.position, true);
        Stream.Serialize(ref NetworkPosition);
        transform.position = NetworkTransformPosition(NetworkPosition, false);
        PositionHistory.AddNewValue(transform.position, NetworkUtilities.NetworkTime);

        Quaternion NetworkRotation = transform.rotation;
        Stream.Serialize(ref NetworkRotation);
        transform.rotation = NetworkRotation;
    
        Stream.Serialize(ref bNetChange);
	}
	
	
	
	/// <summary>
	/// Identity conversion that subclasses can override to map positions to and from a network
	/// space. bLocalToNetwork is true when converting for the stream.
	/// </summary>
	public virtual Vector3 NetworkTransformPosition(Vector3 InPosition, bool bLocalToNetwork)
	{
        return InPosition;
	}
	
	
	
	public virtual void LocalUpdate ()
	{
	}
	
	
	
	public virtual void RemoteUpdate ()
	{
		// Receivers place the object at the extrapolated position every frame, not at the last
		// received one.
		transform.position = InterpolateValue(PositionHistory);
	}
	
	
	
	public Vector3 InterpolateValue (Vector3History History)
	{
		return History.ProjectNewValue(NetworkUtilities.NetworkTime);
	}
	
	
	
	public void CallRPC (string RPCName, RPCMode Mode, params object[] args)
	{
        // With no connection, the named method is invoked directly on this component through
        // reflection, and it may be non-public. The RPCMode is ignored in that case.
        if (!Network.isClient && !Network.isServer)
        {
            GetType().GetMethod(RPCName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, args);
        }
        else
        {
    		networkView.RPC (RPCName, Mode, args);
    	}
	}
	
	
	
	public void SetNetworkViewID(NetworkViewID NewID)
	{
        // Makes sure a NetworkView and tracked state exist, then adds a new NetworkView with the
        // same observed target and synchronization mode but the given ID. It destroys the old view
        // and points both this component and the tracked state at the new one.
        CreateNetHelpers();
        Debug.Log("Got network ID for " + gameObject.name + " and NetManagerID " + GameObjectNetState.NetManagerID + " with ID " + NewID.ToString());
		NetworkView OldView = NetworkViewInst;
        NetworkView NewView = (NetworkView)gameObject.AddComponent(typeof(NetworkView));
        NewView.observed = OldView.observed;
        NewView.stateSynchronization = OldView.stateSynchronization;
        NewView.viewID = NewID;
        Destroy(OldView);
        NetworkViewInst = NewView;
        GameObjectNetState.NetView = NewView;
	}
	
	
	
	/// <summary>
	/// Same swap as SetNetworkViewID but keeps the current view ID, giving a fresh NetworkView
	/// component with identical settings.
	/// </summary>
	public void RebuildNetworkView()
	{
        CreateNetHelpers();
		NetworkView OldView = NetworkViewInst;
        NetworkView NewView = (NetworkView)gameObject.AddComponent(typeof(NetworkView));
        NewView.observed = OldView.observed;
        NewView.stateSynchronization = OldView.stateSynchronization;
        NewView.viewID = OldView.viewID;
        Destroy(OldView);
        NetworkViewInst = NewView;
        GameObjectNetState.NetView = NewView;
    }
    

    
    /// <summary>
    /// The one- and two-parameter overloads forward with NumParams set, so processing later picks
    /// the matching QueueRPCRequest overload.
    /// </summary>
    public void QueueLocallyForEnabled(NetworkedComponent CallingObject, string RPCFunction, RPCMode RPCModeToUse, float DelayBeforeCalling, object FirstParam)
    {
        QueueLocallyForEnabled(CallingObject, RPCFunction, RPCModeToUse, DelayBeforeCalling, FirstParam, null, null, 1);
    }



    public void QueueLocallyForEnabled(NetworkedComponent CallingObject, string RPCFunction, RPCMode RPCModeToUse, float DelayBeforeCalling, object FirstParam, object SecondParam)
    {
        QueueLocallyForEnabled(CallingObject, RPCFunction, RPCModeToUse, DelayBeforeCalling, FirstParam, SecondParam, null, 2);
    }
    
    
    
    public void QueueLocallyForEnabled(NetworkedComponent CallingObject, string RPCFunction, RPCMode RPCModeToUse, float DelayBeforeCalling, object FirstParam, object SecondParam, object ThirdParam, int NumParams=3)
    {
        RPCQueueForEnabledEntry NewEntry = new RPCQueueForEnabledEntry();
        NewEntry.CallingObject = CallingObject;
        NewEntry.RPCFunction = RPCFunction;
        NewEntry.ModeToUse = RPCModeToUse;
        // The delay becomes an absolute network time here, at queue time, so time spent waiting in
        // the queue does not push the call later.
        NewEntry.NetworkTimeToMakeTheCall = NetworkUtilities.CalculateDelayForRPCRequest(DelayBeforeCalling);
        NewEntry.FirstParam = FirstParam;
        NewEntry.SecondParam = SecondParam;
        NewEntry.ThirdParam = ThirdParam;
        NewEntry.NumParams = NumParams;
        QueueForEnabled.Add(NewEntry);
    }
    
    
    
    public void ProcessOnEnableQueue()
    {
        bFromOnEnableQueue = true;
        
        // EntryIndex never changes, so each pass handles and removes the entry at index 0; the
        // loop ends when the list is empty.
        for (int EntryIndex = 0; EntryIndex < QueueForEnabled.Count; )
        {
            RPCQueueForEnabledEntry CurrentEntry = QueueForEnabled[EntryIndex];
            switch (CurrentEntry.NumParams)
            {
            case 1:
                {
                    QueueRPCRequest(CurrentEntry.CallingObject, CurrentEntry.RPCFunction, CurrentEntry.ModeToUse, CurrentEntry.NetworkTimeToMakeTheCall, CurrentEntry.FirstParam);
                    break;
                }
                
            case 2:
                {
                    QueueRPCRequest(CurrentEntry.CallingObject, CurrentEntry.RPCFunction, CurrentEntry.ModeToUse, CurrentEntry.NetworkTimeToMakeTheCall, CurrentEntry.FirstParam, CurrentEntry.SecondParam);
                    break;
                }
                
            case 3:
                {
                    QueueRPCRequest(CurrentEntry.CallingObject, CurrentEntry.RPCFunction, CurrentEntry.ModeToUse, CurrentEntry.NetworkTimeToMakeTheCall, CurrentEntry.FirstParam, CurrentEntry.SecondParam, CurrentEntry.ThirdParam);
                    break;
                }
                
            default:
                {
                    // Entries with a parameter count other than 1 to 3 are logged and then dropped
                    // by the removal below.
                    Debug.LogError("Someone tried to queue an RPC call with " + CurrentEntry.NumParams + " parameters which is not supported.");
                    break;
                }
            }
            QueueForEnabled.RemoveAt(EntryIndex);
        }
        
        bFromOnEnableQueue = false;
    }


    
#region rpc generator
#region 1 param
    
    /// <summary>
    /// Sends a typed RPC that asks receivers to schedule RPCFunction at a network time; until the
    /// enable queue has been processed, the request is stored locally instead. The handler name
    /// comes from the last dot-separated part of the argument's runtime type name, so a float
    /// (System.Single) selects QueueRPCRequestInternalSingle. FirstParam must therefore be
    /// non-null. Reflection confirms that handler exists on this component's type before anything
    /// is sent.
    /// </summary>
    public void QueueRPCRequest(NetworkedComponent CallingObject, string RPCFunction, RPCMode RPCModeToUse, float DelayBeforeCalling, object FirstParam)
    {
        // Only queue the RPCs if the network view is ready to be used
		if (!bHasProcessedOnEnableQueue)
		{
			QueueLocallyForEnabled(CallingObject, RPCFunction, RPCModeToUse, DelayBeforeCalling, FirstParam);
			return;
		}
		
        if (CallingObject.networkView == null)
        {
            Debug.LogError("This should have a network view.  Not calling " + RPCFunction + "() since we don't have a network view to use.");
            return;            
        }
        
        System.Type P1Type = FirstParam.GetType();
        string[] SplitParams = P1Type.ToString().Split(new char[]{'.'});
        string RPCString = "QueueRPCRequestInternal" + SplitParams[SplitParams.Length - 1];
        
        System.Reflection.MethodInfo RPCFunc = GetType().GetMethod(RPCString);
        if (RPCFunc == null)
        {
            Debug.LogError("You're using a type that hasn't been set up (or isn't supported) for RPC.  Please tell Garnono to add a new function call for " + SplitParams[SplitParams.Length - 1]);
            return;
        }
	    
        // Entries from the queue already hold an absolute time; fresh requests convert their delay
        // here.
        float NetworkTimeToMakeTheCall = bFromOnEnableQueue ? DelayBeforeCalling : NetworkUtilities.CalculateDelayForRPCRequest(DelayBeforeCalling);
        // The RPC goes out on the calling object's NetworkView and carries the function name, the
        // time and the argument.
        CallingObject.networkView.RPC(RPCString, RPCModeToUse, RPCFunction, NetworkTimeToMakeTheCall, FirstParam);
    }



#region string
	
	
	
    /// <summary>
    /// Receiving end for a single string argument: boxes it and hands it, with the function name
    /// and time, to NetworkUtilities.QueueRPCRequestInternal along with this component. Each
    /// handler below does the same for its own types.
    /// </summary>
    [RPC]
    public void QueueRPCRequestInternalString(string RPCFunction, float NetworkTimeToMakeTheCall, string FirstParam)
    {
        NetworkUtilities.QueueRPCRequestInternal(this, RPCFunction, NetworkTimeToMakeTheCall, new object[]{FirstParam});
    }
#endregion



#region int32
	
	
	
    [RPC]
    public void QueueRPCRequestInternalInt32(string RPCFunction, float NetworkTimeToMakeTheCall, int FirstParam)
    {
        NetworkUtilities.QueueRPCRequestInternal(this, RPCFunction, NetworkTimeToMakeTheCall, new object[]{FirstParam});
    }
#endregion



#region single
	
	
	
    [RPC]
    public void QueueRPCRequestInternalSingle(string RPCFunction, float NetworkTimeToMakeTheCall, float FirstParam)
    {
        NetworkUtilities.QueueRPCRequestInternal(this, RPCFunction, NetworkTimeToMakeTheCall, new object[]{FirstParam});
    }
#endregion



#region vector3
	
	
	
    [RPC]
    public void QueueRPCRequestInternalVector3(string RPCFunction, float NetworkTimeToMakeTheCall, Vector3 FirstParam)
    {
        NetworkUtilities.QueueRPCRequestInternal(this, RPCFunction, NetworkTimeToMakeTheCall, new object[]{FirstParam});
    }
#endregion

#region boolean
	
	
	
    [RPC]
    public void QueueRPCRequestInternalBoolean(string RPCFunction, float NetworkTimeToMakeTheCall, bool FirstParam)
    {
        NetworkUtilities.QueueRPCRequestInternal(this, RPCFunction, NetworkTimeToMakeTheCall, new object[]{FirstParam});
    }
#endregion



#endregion



#region 2 Params
    
    
    
    /// <summary>
    /// Two-parameter version. The handler name joins both type names in order, so an int and a bool
    /// select QueueRPCRequestInternalInt32Boolean; both arguments must be non-null.
    /// </summary>
    public void QueueRPCRequest(NetworkedComponent CallingObject, string RPCFunction, RPCMode RPCModeToUse, float DelayBeforeCalling, object FirstParam, object SecondParam)
    {
        // Only queue the RPCs if the network view is ready to be used
		if (!bHasProcessedOnEnableQueue)
		{
			QueueLocallyForEnabled(CallingObject, RPCFunction, RPCModeToUse, DelayBeforeCalling, FirstParam, SecondParam);
			return;
		}
	
	    if (CallingObject.networkView == null)
	    {
	        Debug.LogError("This should have a network view.  Not calling " + RPCFunction + "() since we don't have a network view to use.");
	        return;            
	    }
	    
		System.Type P1Type = FirstParam.GetType();
		string[] SplitParams = P1Type.ToString().Split(new char[]{'.'});
		System.Type P2Type = SecondParam.GetType();
		string[] SplitParams2 = P2Type.ToString().Split(new char[]{'.'});
		string RPCString = "QueueRPCRequestInternal" + SplitParams[SplitParams.Length - 1] + SplitParams2[SplitParams2.Length - 1];
		
		System.Reflection.MethodInfo RPCFunc = GetType().GetMethod(RPCString);
	    if (RPCFunc == null)
	    {
	        Debug.LogError("You're using a type that hasn't been set up (or isn't supported) for RPC.  Please tell Garnono to add a new function call for " + SplitParams[SplitParams.Length - 1] + ", " + SplitParams2[SplitParams2.Length - 1]);
	        return;
	    }

        float NetworkTimeToMakeTheCall = bFromOnEnableQueue ? DelayBeforeCalling : NetworkUtilities.CalculateDelayForRPCRequest(DelayBeforeCalling);
        CallingObject.networkView.RPC(RPCString, RPCModeToUse, RPCFunction, NetworkTimeToMakeTheCall, FirstParam, SecondParam);
    }



#region single/single
	
	
	
    [RPC]
    public void QueueRPCRequestInternalSingleSingle(string RPCFunction, float NetworkTimeToMakeTheCall, float FirstParam, float SecondParam)
    {
        NetworkUtilities.QueueRPCRequestInternal(this, RPCFunction, NetworkTimeToMakeTheCall, new object[]{FirstParam, SecondParam});
    }
#endregion



#region single/vector3
	
	
	
    [RPC]
    public void QueueRPCRequestInternalSingleVector3(string RPCFunction, float NetworkTimeToMakeTheCall, float FirstParam, Vector3 SecondParam)
    {
        NetworkUtilities.QueueRPCRequestInternal(this, RPCFunction, NetworkTimeToMakeTheCall, new object[]{FirstParam, SecondParam});
    }
#endregion



#region int32/boolean
	
	
	
    [RPC]
    public void QueueRPCRequestInternalInt32Boolean(string RPCFunction, float NetworkTimeToMakeTheCall, int FirstParam, bool SecondParam)
    {
        NetworkUtilities.QueueRPCRequestInternal(this, RPCFunction, NetworkTimeToMakeTheCall, new object[]{FirstParam, SecondParam});
    }
#endregion



#region int32/int32
	
	
	
    [RPC]
    public void QueueRPCRequestInternalInt32Int32(string RPCFunction, float NetworkTimeToMakeTheCall, int FirstParam, int SecondParam)
    {
        NetworkUtilities.QueueRPCRequestInternal(this, RPCFunction, NetworkTimeToMakeTheCall, new object[]{FirstParam, SecondParam});
    }
#endregion



#endregion



#region 3 Params
    
    /// <summary>
    /// Three-parameter version. In this class only the int, int, Vector3 combination has a handler,
    /// QueueRPCRequestInternalInt32Int32Vector3.
    /// </summary>
    public void QueueRPCRequest(NetworkedComponent CallingObject, string RPCFunction, RPCMode RPCModeToUse, float DelayBeforeCalling, object FirstParam, object SecondParam, object ThirdParam)
    {
        // Only queue the RPCs if the network view is ready to be used
		if (!bHasProcessedOnEnableQueue)
		{
			QueueLocallyForEnabled(CallingObject, RPCFunction, RPCModeToUse, DelayBeforeCalling, FirstParam, SecondParam, ThirdParam);
			return;
		}
	
	    if (CallingObject.networkView == null)
	    {
	        Debug.LogError("This should have a network view.  Not calling " + RPCFunction + "() since we don't have a network view to use.");
	        return;            
	    }
	    
		System.Type P1Type = FirstParam.GetType();
		string[] SplitParams = P1Type.ToString().Split(new char[]{'.'});
		System.Type P2Type = SecondParam.GetType();
		string[] SplitParams2 = P2Type.ToString().Split(new char[]{'.'});
		System.Type P3Type = ThirdParam.GetType();
		string[] SplitParams3 = P3Type.ToString().Split(new char[]{'.'});
		string RPCString = "QueueRPCRequestInternal" + SplitParams[SplitParams.Length - 1] + SplitParams2[SplitParams2.Length - 1] + SplitParams3[SplitParams3.Length - 1];
		
		System.Reflection.MethodInfo RPCFunc = GetType().GetMethod(RPCString);
	    if (RPCFunc == null)
	    {
	        Debug.LogError("You're using a type that hasn't been set up (or isn't supported) for RPC.  Please tell Garnono to add a new function call for " + SplitParams[SplitParams.Length - 1] + ", " + SplitParams2[SplitParams2.Length - 1] + ", " + SplitParams3[SplitParams3.Length - 1]);
	        return;
	    }

        float NetworkTimeToMakeTheCall = bFromOnEnableQueue ? DelayBeforeCalling : NetworkUtilities.CalculateDelayForRPCRequest(DelayBeforeCalling);
        CallingObject.networkView.RPC(RPCString, RPCModeToUse, RPCFunction, NetworkTimeToMakeTheCall, FirstParam, SecondParam, ThirdParam);
    }



#region int32/int32/vector3
	
	
	
    [RPC]
    public void QueueRPCRequestInternalInt32Int32Vector3(string RPCFunction, float NetworkTimeToMakeTheCall, int FirstParam, int SecondParam, Vector3 ThirdParam)
    {
        NetworkUtilities.QueueRPCRequestInternal(this, RPCFunction, NetworkTimeToMakeTheCall, new object[]{FirstParam, SecondParam, ThirdParam});
    }
#endregion



#endregion
#endregion
}
