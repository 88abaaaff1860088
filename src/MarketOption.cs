using UnityEngine;

public class MarketOption : MonoBehaviour {
    public string itemId;
	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}

    public void buyItem()
    {
        try
        {
            Debug.Log("markett buy id: " + itemId);
            // Only UnityException is caught and logged; other exceptions still propagate to the
            // caller.
            Soomla.Store.StoreInventory.BuyItem(this.itemId);
        }
        catch (UnityException e)
        {
            Debug.Log("soomlaaaaaaa: " + e.Message);
        }

    }
}
