using UnityEngine;

/// <summary>
/// Loads the saved game when the lobby starts and shows the window that fits.
/// </summary>
public class StartGame : MonoBehaviour
{
	void Start()
	{
		LoadSaveGame();
	}

	public void LoadSaveGame()
	{
		Gartebex.LoadGame(OnSaveGameLoaded);
	}

	private void OnSaveGameLoaded()
	{
		CoinsCounter.savedGameLoaded = true;
		SceneData.gameLoaded = true;

		if (SceneData.lastMatchDisconnected)
		{
			WindowManager.ShowWindow("ConnectionLost");
		}
		else if (SceneData.resultStatus != -2)
		{
			WindowManager.ShowWindow("WinLooseScreen");
		}
		else
		{
			WindowManager.ShowWindow("MainMenu");
		}
	}
}
