using System.Collections;
using UnityEngine;

/// <summary>
/// Shows a match message on its TextMesh for some seconds.
/// </summary>
public class InfoMessage : MonoBehaviour
{
	private int shown;

	public void ShowMessage(float seconds, string text)
	{
		shown++;
		GetComponent<TextMesh>().text = text;
		StartCoroutine(Hide(seconds, shown));
	}

	private IEnumerator Hide(float seconds, int message)
	{
		yield return new WaitForSeconds(seconds);
		// A newer message stays up for its own time.
		if (message == shown)
		{
			GetComponent<TextMesh>().text = string.Empty;
		}
	}
}
