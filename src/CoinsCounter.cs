/*
 * Shows the player's coin count in a UI Text and refills coins over time once a saved game is
 * loaded. Update polls the stored coin total every frame and redraws only when it changes. While
 * coins sit below SceneData.leastCoinsAmount, a once-per-second CountDown tops them up from the
 * stored out-of-coins time.
 */
using UnityEngine;
using DG.Tweening;

public class CoinsCounter : MonoBehaviour
{
    /// <summary>
    /// Static, so every CoinsCounter instance shares it.
    /// </summary>
    public static bool refilling = false;
    private int currentValue;

    public static bool savedGameLoaded;

    // Use this for initialization
    void Start()
    {
        UpdateText(Gartebex.genericItems.GetItem("coins"));
    }

    // Update is called once per frame
    void Update()
    {
        int coins = Gartebex.genericItems.GetItem("coins");
        if (coins != currentValue)
        {
            UpdateText(coins);
        }

        if (savedGameLoaded)
        {
            CheckForCoins();
        }

    }

    void UpdateText(int newValue)
    {
        currentValue = newValue;
        gameObject.GetComponent<UnityEngine.UI.Text>().text = currentValue.ToString();
    }

    private bool countingDown = false;
    /// <summary>
    /// Starts the repeating CountDown at most once per component, since countingDown is never
    /// cleared.
    /// </summary>
    void CheckForCoins()
    {
        if (Gartebex.genericItems.GetItem("coins") < SceneData.leastCoinsAmount)
        {
            refilling = true;
            if (!countingDown)
            {
                countingDown = true;
                InvokeRepeating("CountDown", 0, 1);
            }
        }
    }
    public void CountDown()
    {
        if (refilling)
        {
            // Whole seconds elapsed since the stored out-of-coins time.
            int outOfCoinsTime = (int)(System.DateTime.Now - Gartebex.genericItems.GetOutOfCoinsTime()).TotalSeconds;
            if (outOfCoinsTime >= SceneData.coinsFillingTime)
            {
                refilling = false;
                // Adds one fill for each full filling period, capped below; with a filling time of
                // 600 and 1300 seconds elapsed, two fills are added.
                int newCoins = Gartebex.genericItems.GetItem("coins") + SceneData.fillCoinsAmount * (outOfCoinsTime / SceneData.coinsFillingTime);
                if (newCoins > SceneData.leastCoinsAmount)
                {
                    newCoins = SceneData.leastCoinsAmount;
                }
                Gartebex.genericItems.SetItem("coins", newCoins);
                // Restarts the clock, so the next refill needs another full period; CheckForCoins
                // sets refilling again if coins are still short.
                Gartebex.genericItems.SetOutOfCoinsTime(System.DateTime.Now);
            }
        }
    }
}
