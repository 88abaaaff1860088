/*
 * Clears the disconnect flag, shows the loading window and asks StartGame to load the saved game,
 * which leads back toward the win/loose screen.
 */
using UnityEngine;
using DG.Tweening;

public class ConnectionLostHandler : MonoBehaviour
{

    public StartGame StartGameScript;

    public void GoToWinLooseScreen()
    {
        SceneData.lastMatchDisconnected = false;
        WindowManager.ShowWindow("LoadingCanvas");
        StartGameScript.LoadSaveGame();
    }

    private void OnWinLooseScreenOpen(GameObject winLooseScreen)
    {
        WinLooseManager asset = winLooseScreen.GetComponent<WinLooseManager>();
        asset.UpdateCanvas();
    }
}
