// Stand-in for the Soomla store. No store is reached here: a purchase answers unpaid, by the
// exception the game catches. Only a test's own call may set Paid.
using UnityEngine;

namespace Soomla.Store
{
    public static class StoreInventory
    {
        internal static bool Paid;

        public static void BuyItem(string itemId)
        {
            if (!Paid) throw new UnityException("purchase of " + itemId + " was not paid");
            Debug.Log("store: " + itemId + " bought");
        }
    }
}
