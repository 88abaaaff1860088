/*
 * Holds static values shared across scenes: the multiplayer participants and their ids, match
 * stakes and length, disconnect and load flags, AI-match settings, display names and avatars, and
 * coin refill settings.
 */
using GooglePlayGames.BasicApi.Multiplayer;

public class SceneData
{
	public static Participant myParticipant;
	public static Participant oppParticipant;

	public static string myId = string.Empty;
	public static string opponentId = string.Empty;
	public static int resultStatus = -2;

	public static string targetWindow = string.Empty;
	public static int potSize = 200;
	/// <summary>
	/// Evaluated once when the type initializes, so with potSize at 200 this is 100; later changes
	/// to potSize do not update it.
	/// </summary>
	public static int matchPrice = potSize/2;
	public static bool wonLastMatch = false;
	public static int gamesToPlay = 4;
	public static bool lastMatchDisconnected = false;
	public static bool gracefulDisconnect = false;
	public static bool gameLoaded = false;

	public static bool AIMatch = false;
	public static int SecondsBeforeAIMatch = 10;


	public static string myName = "Sam";
	public static string myAvatar = string.Empty;
	public static string oppName = "Alex";
	public static string oppAvatar = string.Empty;
	public static int matchLevel = 1;
	public static int leastCoinsAmount = 50;
	public static int coinsFillingTime = 30 * 60;
	public static int fillCoinsAmount = 10;


}
