/*
 * Runs a lockstep simulation. Each fixed step it records local input, sends the last four ticks of
 * local actions to the peer, and advances all lockstep objects and collision detection only once
 * both local and network actions exist for the tick that lies syncWindow steps behind. If that
 * input stalls for panicTime seconds it disconnects and stops. The static instance is set in Awake
 * and again on loading level 1, where the master role is chosen. Sync window changes are queued
 * and applied only after a step succeeds.
 */
using System;
using UnityEngine;

using FixMath.NET;

public class LockStepReactor : MonoBehaviour {

	public int syncWindow;
	public int defaultSyncWindow;

	public bool running = false;
	public bool isMaster = false;

	Fix64 interSyncWindow;
	int remainingInterSyncTime;
	int targetInterSyncTime;
	int targetInterSyncWindow;
	string currentState;

	public int panicTime;

	int lastSyncedTick;
	public bool requireSync;
	float elapsedTime;

	public GameObject GameManager;

	int mTicks;
	public int Ticks
	{
		get { return mTicks; }
		set {;}
	}

	/// <summary>
	/// Holds a queued window size, with -1 meaning nothing is pending.
	/// </summary>
	int nextSyncWindow = -1;

	bool shouldSendActions = true;

	private static LockStepReactor mInstance;
	public static LockStepReactor Instance
	{
		get { return mInstance; }
		set {;}
	}

	void OnLevelWasLoaded(int level)
	{
		if (level == 1) {
			Debug.Log ("On Level Loaded");
			this.mTicks = 0;
			mInstance = this;
			currentState = "levelLoaded";

			if (!SceneData.AIMatch) {
				// The side whose id compares greater becomes master, and in AI matches this side
				// is always master.
				if (SceneData.myId.CompareTo (SceneData.opponentId) > 0) {
					Instance.SetMaster (true);
				} else {
					Instance.SetMaster (false);
				}
			} else {
				Instance.SetMaster (true);
			}

			Instance.running = true;
			Debug.Log ("On Level Loaded Ended");
		}
	}

	// Use this for initialization
	void Awake () {
		this.mTicks = 0;
		mInstance = this;

		this.requireSync = true;
	}

	void Start()
	{
		syncWindow = defaultSyncWindow;
	}

	bool GetControls (int ticks)
	{
		return false;
	}


	int GetUserControls ()
	{

		return 0;
	}
		
	int GetInputTick()
	{
		// This is the tick whose input is consumed now; for example, mTicks 10 with syncWindow 3
		// gives 7. It is negative during the first ticks.
		return this.mTicks - this.syncWindow;
	}

	public bool Sync()
	{
		// The first syncWindow ticks have no delayed input to wait for, so they always pass.
		if (this.mTicks < this.syncWindow) {
			return true;
		}

		string inputAction = Controller.Instance.GetNetworkAction (GetInputTick ());
		string userAction = Controller.Instance.GetUserAction (GetInputTick ());

		if (inputAction.Length != 0 && userAction.Length != 0) {
			return true;
		}

		return false;
	}
		
	void FixedUpdate () {
		
		if (this.running) {

			// update userinput
			Controller.Instance.UpdateUserInput (this.mTicks);

			/// update controls
			Controller.Instance.UpdateCurrentControls (GetInputTick());

			if (shouldSendActions) {
				SendActions ();
			}

			// With sync not required, a step runs on every fixed update.
			if (!requireSync || Sync ()) {
				if (requireSync) {
					lastSyncedTick = mTicks - syncWindow;
				}

				elapsedTime = 0;

				UpdateObjects ();
				UpdateSyncWindow ();
			} else {
				// The stall timer grows only while waiting and is reset by any successful step.
				elapsedTime = elapsedTime + Time.deltaTime;

				if (elapsedTime >= panicTime) {
					SceneData.lastMatchDisconnected = false;
					SceneData.gracefulDisconnect = false;

					RealTimeCommunicator.Disconnect ();
					running = false;
					return;
				}
			}
		}
	}
		
	void UpdateObjects()
	{
		CollisionDetector collisionDetector = (CollisionDetector)FindObjectOfType (typeof(CollisionDetector));

		LockStepObject[] objs = (LockStepObject[])FindObjectsOfType (typeof(LockStepObject));
		for (int i = 0; i < objs.Length; i++) {
			objs [i].StepUpdate ();
		}

		collisionDetector.StepUpdate ();

		// mTicks advances only here, so stalled frames keep resending the same four ticks.
		mTicks++;
	}

	void SendActions()
	{
		if (RealTimeCommunicator.Instance == null) {
			return;
		}

		int startingSend = 0;

		// Sends the current tick and the three before it, skipping negative ticks; mTicks 1 sends
		// ticks 1 and 0. A tick missed in one message can still arrive in a later one.
		for (int sendTick = startingSend; sendTick < 4; sendTick++) {
			if (mTicks - sendTick > -1) {
				sendTickData (mTicks - sendTick);
			}
		}
	}

	void sendTickData(int sendTick)
	{
		string userAction = Controller.Instance.GetUserAction (sendTick);
		// The message format is "tick;action".
		string message = sendTick.ToString () + ";" + userAction;
		byte[] dataPacket = Utils.GetBytes(message);

		LogEvent ("Sending: "+sendTick);

		RealTimeCommunicator.Instance.Send(dataPacket);
	}

	public void SetMaster(bool isMaster)
	{
		this.isMaster = isMaster;
		Controller.Instance.isMaster = isMaster;
		running = true;

		GameManager.SendMessage ("SetupRound", isMaster);
	}

	public void SetNextSyncWindow(int window, int ticks)
	{
		remainingInterSyncTime = ticks;
		targetInterSyncTime = ticks;
		targetInterSyncWindow = window;

		interSyncWindow = (Fix64)syncWindow;
	}

	public void SetNextSyncWindow(int window)
	{
		remainingInterSyncTime = 0;
		targetInterSyncWindow = 0;

		// The new size takes effect in UpdateSyncWindow after the next successful step, not
		// immediately.
		nextSyncWindow = window;
	}

	public void ResetSyncWindow()
	{
		SetNextSyncWindow (defaultSyncWindow);
	}

	void UpdateSyncWindow()
	{
		if (nextSyncWindow != -1) {
			syncWindow = nextSyncWindow;
			LogEvent ("syncWindow:" + syncWindow);
			nextSyncWindow = -1;
		}
	}

	public void SetOfflineGamePlay(bool value)
	{
		// Offline play neither sends nor waits, so the simulation advances every fixed update.
		this.shouldSendActions = !value;
		this.requireSync = !value;
		LogEvent ("Offline Mode Set");
	}

	public void SetRequireSyncing(bool value)
	{
		requireSync = value;
		shouldSendActions = true;

		if (value) {
			this.lastSyncedTick = mTicks;
		}
	}

	public void LogEvent(string message)
	{
	}
}
