using UnityEngine;

/// <summary>
/// Keeps the actions per tick: the local user's, recorded from the user's player, and the
/// opponent's, received from the network. An action once recorded for a tick never changes.
/// </summary>
public class Controller : MonoBehaviour
{
	private const string User = "user";
	private const string Network = "network";

	public static Controller Instance;

	// Static, so actions that arrive before the match scene is built are kept.
	private static readonly MultiKeyDictionary<string, int, string> actions = new MultiKeyDictionary<string, int, string>();

	public bool isMaster;
	public string CurrentUserActions = string.Empty;
	public string CurrentNetworkActions = string.Empty;

	void Awake()
	{
		Instance = this;
		actions.Remove(User);
	}

	public static void SetNetworkAction(int tick, string action)
	{
		if (!actions.ContainsKey(Network, tick))
		{
			actions[Network][tick] = action;
		}
	}

	public static void ClearNetworkActions()
	{
		actions.Remove(Network);
	}

	public void UpdateUserInput(int tick)
	{
		if (!actions.ContainsKey(User, tick))
		{
			actions[User][tick] = UserPlayer().getInputString();
		}
	}

	public void UpdateCurrentControls(int tick)
	{
		CurrentUserActions = GetUserAction(tick);
		CurrentNetworkActions = GetNetworkAction(tick);
		foreach (Player player in Players())
		{
			player.ParseInput();
		}
	}

	public string GetUserAction(int tick)
	{
		return Get(User, tick);
	}

	public string GetNetworkAction(int tick)
	{
		return Get(Network, tick);
	}

	private static string Get(string source, int tick)
	{
		return actions.ContainsKey(source, tick) ? actions[source][tick] : string.Empty;
	}

	private Player[] Players()
	{
		Match match = (Match)FindObjectOfType(typeof(Match));
		return new Player[] { match.masterPlayer.GetComponent<Player>(), match.slavePlayer.GetComponent<Player>() };
	}

	/// <summary>
	/// The master plays the master player.
	/// </summary>
	private Player UserPlayer()
	{
		return Players()[isMaster ? 0 : 1];
	}
}
