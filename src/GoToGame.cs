/*
 * Starts online matchmaking and, at the same time, a timer that switches to an AI match if no
 * online game is playing after SceneData.SecondsBeforeAIMatch seconds. Both paths end in
 * RoomReadyCallback: an online match saves the game first and then opens the coins pot window,
 * while an AI match opens it straight away.
 */
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections;

public class GoToGame : MonoBehaviour
{
    public GameObject CoinsPotCanvas;

    public void ToTheGame()
    {
        SceneData.AIMatch = false;
        SceneData.gracefulDisconnect = false;
        new RealTimePong().StartMatchmaking(RoomReadyCallback);
        StartCoroutine(AIMatchTimeout());
    }

    private IEnumerator AIMatchTimeout()
    {
        yield return new WaitForSeconds(SceneData.SecondsBeforeAIMatch);

        if (RealTimeCommunicator.GetCommunicationState() != RealTimeCommunicator.CommunicationState.Playing)
        {
            // Both flags are set before RoomReadyCallback runs, so it takes the AI branch and no
            // save is made.
            SceneData.AIMatch = true;
            SceneData.gracefulDisconnect = true;
            RealTimeCommunicator.Instance.CleanUp();
            RoomReadyCallback();
        }
    }

    private void RoomReadyCallback()
    {
        if (!SceneData.AIMatch)
        {
            Gartebex.SaveGame(OnSaveGameCallback);
        }
        else
        {
            WindowManager.ShowWindow("CoinsInThePot");
            CoinsPotCanvas.GetComponent<PotManager>().UpdateCanvas();
        }
    }

    private void OnSaveGameCallback()
    {
        // Checked again because the AI timeout may have fired while the save was in progress and
        // already opened the pot window.
        if (!SceneData.AIMatch)
        {
            WindowManager.ShowWindow("CoinsInThePot");
            CoinsPotCanvas.GetComponent<PotManager>().UpdateCanvas();
        }
    }
}
