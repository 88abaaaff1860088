using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The result window: shows the stored result, and a win pays the pot once.
/// </summary>
public class WinLooseManager : MonoBehaviour
{
	public Text resultText;

	public void UpdateCanvas()
	{
		SceneData.wonLastMatch = SceneData.resultStatus == 1;
		resultText.text = SceneData.wonLastMatch ? "You won " + SceneData.potSize + " coins" : "You lost";
		if (SceneData.wonLastMatch)
		{
			Gartebex.genericItems.SetItem("coins", Gartebex.genericItems.GetItem("coins") + SceneData.potSize);
		}
		// The result is paid; it is not shown again.
		SceneData.resultStatus = -2;
		Gartebex.SaveGame(null);
	}
}
