using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;

/// <summary>
/// Play Games real-time multiplayer for one match: matchmaking, the participants, sending, and
/// leaving. The game creates a RealTimePong, which handles the received packets.
/// </summary>
public abstract class RealTimeCommunicator : RealTimeMultiplayerListener
{
	public enum CommunicationState { None, Matchmaking, Playing, Left }

	public static RealTimeCommunicator Instance;

	private CommunicationState state = CommunicationState.None;
	private Action roomReady;

	protected RealTimeCommunicator()
	{
		Instance = this;
		Controller.ClearNetworkActions();
	}

	public static CommunicationState GetCommunicationState()
	{
		return Instance == null ? CommunicationState.None : Instance.state;
	}

	public void StartMatchmaking(Action onRoomReady)
	{
		roomReady = onRoomReady;
		state = CommunicationState.Matchmaking;
		PlayGamesPlatform.Activate().RealTime.CreateQuickGame(1, 1, 0, this);
	}

	public void Send(byte[] data)
	{
		PlayGamesPlatform.Instance.RealTime.SendMessageToAll(false, data);
	}

	/// <summary>
	/// Leaves the room; a graceful end.
	/// </summary>
	public void CleanUp()
	{
		state = CommunicationState.Left;
		PlayGamesPlatform.Activate().RealTime.LeaveRoom();
	}

	/// <summary>
	/// Leaves the room. An end that wasn't graceful counts as a lost match, and the lobby shows
	/// the connection-lost window.
	/// </summary>
	public static void Disconnect()
	{
		if (Instance != null)
		{
			Instance.CleanUp();
		}
		if (!SceneData.gracefulDisconnect)
		{
			SceneData.lastMatchDisconnected = true;
			SceneData.resultStatus = -1;
			Application.LoadLevel(0);
		}
	}

	public void OnRoomConnected(bool success)
	{
		if (!success || state != CommunicationState.Matchmaking)
		{
			return;
		}
		SceneData.myParticipant = PlayGamesPlatform.Instance.RealTime.GetSelf();
		foreach (Participant participant in PlayGamesPlatform.Instance.RealTime.GetConnectedParticipants())
		{
			if (participant.ParticipantId != SceneData.myParticipant.ParticipantId)
			{
				SceneData.oppParticipant = participant;
			}
		}
		SceneData.myId = SceneData.myParticipant.ParticipantId;
		SceneData.myName = SceneData.myParticipant.DisplayName;
		SceneData.myAvatar = SceneData.myParticipant.AvatarURL;
		SceneData.opponentId = SceneData.oppParticipant.ParticipantId;
		SceneData.oppName = SceneData.oppParticipant.DisplayName;
		SceneData.oppAvatar = SceneData.oppParticipant.AvatarURL;
		state = CommunicationState.Playing;
		roomReady();
	}

	/// <summary>
	/// The match goes on with the actions already received; LockStepReactor's panicTime ends it
	/// if more are needed.
	/// </summary>
	public void OnParticipantLeft(Participant participant)
	{
		Debug.Log("Participant left: " + participant.DisplayName);
	}

	public abstract void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data);
}
