using UnityEngine;

/// <summary>
/// Shows one lobby window and hides the others, then sends "On[name]Open" with the window to the
/// object that holds the windows.
/// </summary>
public class WindowManager : MonoBehaviour
{
	public GameObject[] windows;

	private static WindowManager instance;

	void Awake()
	{
		instance = this;
	}

	public static void ShowWindow(string name)
	{
		GameObject shown = null;
		foreach (GameObject window in instance.windows)
		{
			window.SetActive(window.name == name);
			if (window.name == name)
			{
				shown = window;
			}
		}
		instance.gameObject.SendMessage("On" + name + "Open", shown);
	}
}
