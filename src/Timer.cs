/*
 * Shows the time left until the next coin refill as HH:MM:SS, recomputed every frame from the
 * stored out-of-coins time and SceneData.coinsFillingTime.
 */
using UnityEngine;
using DG.Tweening;

public class Timer : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        int outOfCoinsTime = (int) (System.DateTime.Now - Gartebex.genericItems.GetOutOfCoinsTime()).TotalSeconds;
        // Stays at zero once the filling time has passed.
        int timeToFillCoins = (SceneData.coinsFillingTime - outOfCoinsTime > 0) ? SceneData.coinsFillingTime - outOfCoinsTime : 0;

        // For example, 3725 seconds gives 1 hour, (3725 - 3600) / 60 = 2 minutes and 5 seconds,
        // shown as "01:02:05".
        int hours = timeToFillCoins / 3600;
        int minutes = (timeToFillCoins - hours * 60 * 60) / 60;
        int seconds = (timeToFillCoins - hours * 60 * 60) % 60;

        string hourString = (hours <= 9) ? "0" + hours.ToString() : hours.ToString();
        string minutesString = (minutes <= 9) ? "0" + minutes.ToString() : minutes.ToString();
        string secondsString = (seconds <= 9) ? "0" + seconds.ToString() : seconds.ToString();

        string result = hourString + ":" + minutesString + ":" + secondsString;
        UpdateText(result);
    }

    void UpdateText(string newValue)
    {
        gameObject.GetComponent<UnityEngine.UI.Text>().text = newValue;
    }
}
