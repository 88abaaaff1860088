using UnityEngine;
using GooglePlayGames; // Simplifies the startup process
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;
using System;
public class ScoreCounter : LockStepObject {

	/// <summary>
	/// Two slots, indexes 0 and 1; IncScore accepts only these.
	/// </summary>
	int[] scores;
	TextMesh masterScore;
	TextMesh slaveScore;
    private static Action<bool> ia;

	// Use this for initialization
	void Start () {
		scores = new int[2];
		masterScore = GameObject.Find("ScoreMaster").GetComponent<TextMesh>();
		slaveScore = GameObject.Find("ScoreSlave").GetComponent<TextMesh>();
		UpdateScoreDisplay();
		StartServices();

	}
	/// <summary>
	/// The instance is initialized before Activate, so the Authenticate call below goes through
	/// Play Games.
	/// </summary>
	private void StartServices()
	{
		//handle the Authentication procedure to Google Play.
		var config = new PlayGamesClientConfiguration.Builder()

			.Build();
		PlayGamesPlatform.InitializeInstance(config);
		// Setup logging early during development. Call any time to enable (default is off).
		PlayGamesPlatform.DebugLogEnabled = true;
		PlayGamesPlatform.Activate();


		Social.localUser.Authenticate((bool success) => {
        });


	}


	public override void StepUpdate() {
	}



	public void IncScore(int player) {
		scores[player]++;
		UpdateScoreDisplay();
	}

	public int[] GetScores() {
		// Returns the live array, so changes by the caller alter the score.
		return scores;
	}

	public void Setup(bool isMaster) {
	}

	private void UpdateScoreDisplay() {
		// Each display lists the opposite order: the master shows scores[1] first, the slave
		// scores[0].
		masterScore.text = scores[1] + " : " + scores[0];
		slaveScore.text = scores[0] + " : " + scores[1];
	}
}
