using UnityEngine;

/// <summary>
/// Gives the court's surroundings the colour of the match level.
/// </summary>
public class Colorizer : MonoBehaviour
{
	public Renderer[] surfaces;
	public Color[] levelColors;

	public void ColorCourt(int level)
	{
		Color color = levelColors[(level - 1) % levelColors.Length];
		foreach (Renderer surface in surfaces)
		{
			surface.material.SetColor("_Color", color);
		}
	}
}
