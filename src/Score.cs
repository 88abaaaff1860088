using UnityEngine;

public class Score : MonoBehaviour
{
	public TennisBall ball;
	public Player player;
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Rewritten every frame, e.g. "Sam : 2 : 15".
		GetComponent<TextMesh>().text = player.name+ " : "+ player.games+ " : "+player.score;
	}
}
