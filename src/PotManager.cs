using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pot window: both players, their avatars and the pot. Each player's stake is taken from
/// the coins, then the match starts.
/// </summary>
public class PotManager : MonoBehaviour
{
	public Text potText;
	public Text myNameText;
	public Text oppNameText;
	public LoadAvatarImage myAvatar;
	public LoadAvatarImage oppAvatar;

	public void UpdateCanvas()
	{
		potText.text = SceneData.potSize.ToString();
		myNameText.text = SceneData.myName;
		oppNameText.text = SceneData.oppName;
		myAvatar.StartCoroutine(myAvatar.LoadAvatar());
		oppAvatar.StartCoroutine(oppAvatar.LoadAvatar());

		int coins = Gartebex.genericItems.GetItem("coins");
		Gartebex.genericItems.SetItem("coins", coins - SceneData.matchPrice);
		// The refill clock starts when the stake takes the coins under the least amount.
		if (coins >= SceneData.leastCoinsAmount && coins - SceneData.matchPrice < SceneData.leastCoinsAmount)
		{
			Gartebex.genericItems.SetOutOfCoinsTime(System.DateTime.Now);
		}
		Gartebex.SaveGame(() => StartCoroutine(LoadMatch()));
	}

	private IEnumerator LoadMatch()
	{
		yield return new WaitForSeconds(3);
		Application.LoadLevel(1);
	}
}
