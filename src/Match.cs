/*
 * Runs a lockstep tennis match. Start hides the ball and players, records the court colors and
 * seeds the shared Randomizer, then uses a tick-based Pause to call Init, which measures the court
 * from its colliders and calls StartMatch. EndPoint closes a point and schedules either StartPoint
 * for the next serve or SwitchServe after a game, and SwitchServe calls EndMatch once a player has
 * enough games. StartPoint moves playingState between first and second serve and places the
 * server, receiver and ball through RightServe or LeftServe. The delays here go through Pause so
 * that both peers act on the same lockstep tick.
 */
using System.Collections;
using UnityEngine;
using FixMath.NET;

public class Match : CollisionDetector {

	public enum PlayingStates { FirstServe, SecondServe, InPlay, InNetPlay, None };

	public TennisBall ball;

	public InfoMessage infoMessage;
	public Colorizer courtColorizer;

	/// <summary>
	/// SwitchServe swaps server and receiver, so after a changeover they point at the other Player
	/// objects; RequireSync and SetupRound use masterPlayer and slavePlayer instead.
	/// </summary>
	public Player server;		// right player
	public Player receiver;		// left player

	public GameObject net;

	// Colliders

	public GameObject outerCourt1;		// right
	public GameObject outerCourt2;		// left
	public GameObject outerCourt3;		// up
	public GameObject outerCourt4;		// down

	public GameObject innerCourt1;
	public GameObject innerCourt2;
	public GameObject AdCourt1;

	public GameObject status;

	/// <summary>
	/// These start at zero and Init fills them from the collider scales; RightServe and LeftServe
	/// read courtLength and courtWidth.
	/// </summary>
	public Fix64 courtLength = Fix64.Zero;
	public Fix64 courtWidth = Fix64.Zero;
	public Fix64 adCourtLength = Fix64.Zero;
	public Fix64 innerCourtLength = Fix64.Zero;
	public Fix64 maxCrossCourtAngle;
	public Fix64 collisionHeight = Fix64.Zero;
	private Fix64 innerCollisionHeight = (Fix64)0.1;

	public int pointStartTick;
	/// <summary>
	/// Stays true from EndPoint until the next StartPoint; while it is true, WinPoint and the
	/// scoring branch of EndPoint do nothing.
	/// </summary>
	public bool pointEnded = true;
	public bool newGame;

	/// <summary>
	/// SwitchServe ends the match when a player has more than numberOfGames/2 games and the tallies
	/// differ. With integer division, 4/2 is 2, so 3 games are needed.
	/// </summary>
	public int numberOfGames = 4;

	public PlayingStates playingState;

	private bool windowOpen = true;

	public string matchInfo;

	public Color outerColor;
	public Color innerColor;
	public Color dueceColor;
	public Color adColor;

	public GameObject masterPlayer;
	public GameObject slavePlayer;

	/// <summary>
	/// In online matches Start seeds this the same way on both peers.
	/// </summary>
	public static Randomizer randomizer;

	/// <summary>
	/// Sets both players to the given level. The court coloring reads SceneData.matchLevel
	/// directly, which is the value Init passes in.
	/// </summary>
	private void SetMatchLevel(int level) {
		server.level.SetLevel(level);
		receiver.level.SetLevel(level);
		courtColorizer.ColorCourt(SceneData.matchLevel);
	}

	/// <summary>
	/// Restores every court piece and the net to the opaque colors captured in Start. It uses the
	/// adCourt and dueceCourt of whichever Players are currently server and receiver.
	/// </summary>
	private void resetCourtColors() {
		innerCourt1.GetComponent<Renderer>().material.SetColor("_Color", innerColor);
		innerCourt2.GetComponent<Renderer>().material.SetColor("_Color", innerColor);

		outerCourt1.gameObject.GetComponent<Renderer>().material.SetColor("_Color", outerColor);
		outerCourt2.gameObject.GetComponent<Renderer>().material.SetColor("_Color", outerColor);
		outerCourt3.gameObject.GetComponent<Renderer>().material.SetColor("_Color", outerColor);
		outerCourt4.gameObject.GetComponent<Renderer>().material.SetColor("_Color", outerColor);

		server.adCourt.gameObject.GetComponent<Renderer>().material.SetColor("_Color", adColor);
		receiver.adCourt.gameObject.GetComponent<Renderer>().material.SetColor("_Color", adColor);
		server.dueceCourt.GetComponent<Renderer>().material.SetColor("_Color", dueceColor);
		receiver.dueceCourt.GetComponent<Renderer>().material.SetColor("_Color", dueceColor);

		net.GetComponent<Renderer>().material.SetColor("_Color", innerColor);
	}
	
	void Start () {

		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		base.Start();
		
		ball.gameObject.SetActive(false);
		server.gameObject.SetActive(false);
		receiver.gameObject.SetActive(false);

		// Alpha is forced to 1 so that resetCourtColors always restores fully opaque materials.
		outerColor = outerCourt1.GetComponent<Renderer>().material.color;
		outerColor = new Color(outerColor.r, outerColor.g, outerColor.b, 1);
		innerColor = innerCourt1.GetComponent<Renderer>().material.color;
		innerColor = new Color(innerColor.r, innerColor.g, innerColor.b, 1);
		adColor = server.adCourt.GetComponent<Renderer>().material.color;
		adColor = new Color(adColor.r, adColor.g, adColor.b, 1);
		dueceColor = server.dueceCourt.GetComponent<Renderer>().material.color;
		dueceColor = new Color(dueceColor.r, dueceColor.g, dueceColor.b, 1);

		status.GetComponent<Renderer>().enabled = false;

		Debug.Log(SceneData.AIMatch);
		if (!SceneData.AIMatch) {
			// Both peers pick the same id, the one that sorts later under CompareTo, so they
			// derive the same seed. For "ab" the loop gives 97, then 97*31+98 = 3105.
			var seedString = SceneData.myId.CompareTo(SceneData.opponentId) > 0 ? SceneData.myId : SceneData.opponentId;
			// string.GetHashCode differs between runtimes, so the seed is hashed from the characters.
			int seed = 0;
			foreach (char ch in seedString) seed = unchecked(seed * 31 + ch);
			randomizer = new Randomizer(seed);
			Debug.Log("Randomizer Seed : " + seed);
		} else {
			// Offline there is no peer to agree with, so a local seed below 100000 is used.
			int seed = Mathf.FloorToInt(Random.value * 100000);
			randomizer = new Randomizer(seed);
			Debug.Log("Randomizer Seed : " + seed);
		}


		// Init runs after at least one lockstep tick rather than immediately.
		Pause(0.01f, Init);
	}

	void StartMatch () {
		
		ball.gameObject.SetActive(true);
		server.gameObject.SetActive(true);
		receiver.gameObject.SetActive(true);

		// Outside tie-break mode SwitchServe swaps server and receiver first, so the scene's
		// receiver serves the first point.
		SwitchServe();
		resetCourtColors();
	}

	/// <summary>
	/// Records the outcome for the lobby: 1 if the winner is the local user-controlled player,
	/// otherwise -1. It then releases the network session in online matches and loads scene 0.
	/// </summary>
	void EndMatch (Player winner) {
		if (winner.controlState == Player.ControlState.UserControlled) {
			SceneData.resultStatus = 1;
		} else {
			SceneData.resultStatus = -1;
		}

		SceneData.gracefulDisconnect = true;

		if(!SceneData.AIMatch) {
			RealTimeCommunicator.Instance.CleanUp ();
		}

		Application.LoadLevel(0); // 0 is forced to go to Lobby
	}

	public void Pause (float duration, System.Action method) {
		StartCoroutine(Wait (duration, method));
	}
	
	/// <summary>
	/// The duration is counted in lockstep ticks, at least one, so both peers run the method on the
	/// same tick however long either of them stalls.
	/// </summary>
	private IEnumerator Wait(float duration, System.Action method) {
		// Duration 2.0 waits ceil(2 × CYCLES) ticks past the current one. Pause(0.01f) becomes a
		// single tick whenever CYCLES is between 1 and 100.
		int endTick = LockStepReactor.Instance.Ticks + (int)System.Math.Ceiling(duration * (float)TennisBall.CYCLES);
		while (LockStepReactor.Instance.Ticks < endTick) {
			yield return null;
		}
		
		if (method!=null) {
			method ();
		}
	}

	public void WinPoint (Player winner) {
		// Wins reported after the point has ended are dropped. The message depends on the case:
		// the ball still awaiting its bounce without a hit, or the hitter's opponent flagged Out
		// or Uncatchable. Any other case shows no message.
		if (!pointEnded) {
			if (!ball.toHit && ball.toBounce) {
				infoMessage.ShowMessage(1, "MISSED");
			} else if (ball.hitter.opponent.currentShotState == Player.ShotStates.Out) {
				infoMessage.ShowMessage(1, "OUT");
			} else if (ball.hitter.opponent.currentShotState == Player.ShotStates.Uncatchable) {
				infoMessage.ShowMessage(1, "GREAT SHOT");
			}
			
			winner.WinPoint();
		}
	}

	/// <summary>
	/// The scoring branch runs only while pointEnded is false, so a repeated call only shows the
	/// status and ends shots. After a game, the score goes to index 0 for the master player and 1
	/// otherwise, and SwitchServe follows 5 seconds later. Otherwise the point counts as a fault
	/// and the next serve follows 2 seconds later.
	/// </summary>
	public void EndPoint (bool endOfGame, Player winner) {
		status.GetComponent<Renderer>().enabled = true;

		TrailRenderer tr = ball.gameObject.GetComponentInChildren<TrailRenderer>();
		if (tr != null) {
			tr.enabled = false;
		}

		if (endOfGame) {
			matchInfo = "Game : " + winner.name;
			Debug.Log("MATCH STATE :" + matchInfo);
			infoMessage.ShowMessage(3, matchInfo);
		}

		if (!pointEnded) {
			if (endOfGame) {
				((ScoreCounter)FindObjectOfType(typeof(ScoreCounter))).IncScore(winner.isMaster ? 0 : 1);
				server.StartNewGame();
				receiver.StartNewGame();
				Pause(5, SwitchServe);
			} else {

				if(playingState == PlayingStates.FirstServe) {
					infoMessage.ShowMessage(1, "Fault");
				} else if (playingState == PlayingStates.SecondServe) {
					infoMessage.ShowMessage(1, "DOUBLE Fault");
				}

				// In tie-break mode, a fault on any serve other than the first leads to
				// SwitchServe, which may hand over the serve. Otherwise StartPoint gives the
				// second serve, or after a double fault goes back to a first serve.
				if (server.tieBreakMode && playingState != PlayingStates.FirstServe) {
					Pause(2.0f, SwitchServe);
				} else {
					Pause(2.0f, StartPoint);
				}
			}
		}
			
		server.EndShot();
		receiver.EndShot();
		
		pointEnded = true;
	}
	
	/// <summary>
	/// playingState toggles: FirstServe becomes SecondServe, and any other state (None,
	/// SecondServe, in play) becomes FirstServe. So SwitchServe's None yields a first serve, and a
	/// double fault returns to a first serve.
	/// </summary>
	public void StartPoint () {

		if (playingState == PlayingStates.FirstServe) {
			playingState = PlayingStates.SecondServe;
		} else {
			playingState = PlayingStates.FirstServe;
		}
		
		status.GetComponent<Renderer>().enabled = false;
		Debug.Log("==================================================================", gameObject);
		NTransform serverNTransform = server.GetComponent<NTransform>();
		NTransform receiverNTransform = receiver.GetComponent<NTransform>();
		// A new first serve in the same game alternates the serving side. A new game always starts
		// from the right, and a second serve keeps the side of the faulted first serve.
		if (pointEnded && playingState != PlayingStates.SecondServe && !newGame) {
			if (server.servingState == Player.ServingStates.LeftServing){
				server.servingState = Player.ServingStates.RightServing;
				RightServe(serverNTransform, receiverNTransform);
			} else {
				server.servingState = Player.ServingStates.LeftServing;
				LeftServe(serverNTransform, receiverNTransform);
			}
		} else if (newGame) {
			server.servingState = Player.ServingStates.RightServing;
			RightServe(serverNTransform, receiverNTransform);
		} else { // in fault point, serving state is not switched.
			if(server.servingState == Player.ServingStates.LeftServing) {
				LeftServe(serverNTransform, receiverNTransform);
			} else {
				RightServe(serverNTransform, receiverNTransform);
			}
		}
		
		pointEnded = false;
		newGame = false;
		server.state = Player.States.Serving;
		receiver.state = Player.States.Receiving;
		ball.state = TennisBall.States.None;
		// The ball's hitter and opponent are set before the ball and the players start the point.
		ball.hitter = server;
		ball.opponent = receiver;
		ball.StartPoint();
		server.StartPoint();
		receiver.StartPoint();
		// Recorded so later code can measure time from the serve.
		pointStartTick = LockStepReactor.Instance.Ticks; 	// use this as initial value for serving state

		resetCourtColors();

		// allow trail-renderer again
		TrailRenderer tr = ball.gameObject.GetComponentInChildren<TrailRenderer>();
		if (tr != null) {
			tr.enabled = true;
		}
	}
	
	/// <summary>
	/// Puts the server half a court length out on its own side, with sign choosing the side. The
	/// receiver goes one unit farther out on the other side, offset diagonally by a quarter of the
	/// width. The ball goes one unit inside the server at height 4. Example: courtLength 20, width
	/// 8, server.sign 1 puts the server at x 10, z 0.5 and the receiver at z -2.
	/// </summary>
	private void RightServe (NTransform serverNTransform, NTransform receiverNTransform) {
		serverNTransform.MoveTo (new VecFixed3 (server.sign * courtLength * Fix64.Half,
		                                  serverNTransform.getPosition().y,
		                                  server.sign * Fix64.Half));
			
		receiverNTransform.MoveTo (new VecFixed3 (receiver.sign * (courtLength * Fix64.Half + Fix64.One),
		                                    receiverNTransform.getPosition().y,
		                                    server.sign * courtWidth * -Fix64.Quarter) );
			
		NTransform ballNTransform = ball.GetComponent<NTransform>();
		ballNTransform.MoveTo(new VecFixed3 (serverNTransform.getPosition().x - server.sign,
		                               	 (Fix64)4,
		                                 serverNTransform.getPosition().z) );
	}
		
	/// <summary>
	/// Mirrors RightServe along the court's length: the server's z and the receiver's quarter-width
	/// offset change sign.
	/// </summary>
	private void LeftServe (NTransform serverNTransform, NTransform receiverNTransform) {
		serverNTransform.MoveTo (new VecFixed3 (server.sign * courtLength * Fix64.Half,
		                                  serverNTransform.getPosition().y,
		                                  server.sign * -Fix64.Half));
		
		receiverNTransform.MoveTo (new VecFixed3 (receiver.sign * (courtLength * Fix64.Half + Fix64.One),
		                                    receiverNTransform.getPosition().y,
		                                    server.sign * courtWidth * Fix64.Quarter) );
		
		NTransform ballNTransform = ball.GetComponent<NTransform>();
		ballNTransform.MoveTo(new VecFixed3 (serverNTransform.getPosition().x - server.sign,
		                               	 (Fix64)4,
		                                 serverNTransform.getPosition().z) );	
	}

	public void SwitchServe () {
		// With the default 4 games, scores of 3–0, 3–1 or 3–2 end the match, while 3–3 plays on.
		if(server.games > numberOfGames/2 || receiver.games > numberOfGames/2) {
			if(server.games != receiver.games) {
				Player mp = server;
				if(server.games < receiver.games) {
					mp = receiver;
				}
				EndMatch(mp);
				windowOpen = true;
				return;
			}
		}

		// Outside tie-break mode every call starts a new game with the servers swapped. In
		// tie-break mode they swap only when the combined points are odd (1, 3, 5…). Otherwise
		// newGame stays false, so StartPoint alternates the serving side.
		if (!server.tieBreakMode || (server.tieBreakMode && (server.points + receiver.points) % 2 != 0)) {
			newGame = true;
			// switch servers
			Player temporaryServer = server;
			server = receiver;
			receiver = temporaryServer;
		}
		playingState = PlayingStates.None;
		StartPoint();
	}

	// Update is called once per frame
	void Update () {
	}
	
	void FixedUpdate () {
	}

	/// <summary>
	/// courtLength is (innerCourtLength + adCourtLength) / 0.5, twice their sum; inner 10.2 and ad
	/// 2 give 24.4. Half the ball's x scale is added to the inner length and to collisionHeight
	/// over 0.1. All of this happens before the Init calls and StartMatch, whose serve placement
	/// reads it.
	/// </summary>
	void Init() {
		status.GetComponent<Renderer>().enabled = false;
		BoxBody courtBody = innerCourt1.GetComponent<BoxBody>();
		BoxBody adCourtBody = AdCourt1.GetComponent<BoxBody>();
		VecFixed3 courtScale = courtBody.GetComponent<NTransform>().getLocalScale();
		VecFixed3 adCourtScale = adCourtBody.GetComponent<NTransform>().getLocalScale();

		innerCourtLength = courtScale.x + ball.GetComponent<NTransform>().getLocalScale().x * Fix64.Half;
		adCourtLength = adCourtScale.x;
		courtLength = (innerCourtLength + adCourtLength) / Fix64.Half;
		courtWidth = courtScale.z;
		maxCrossCourtAngle = Fix64.Atan2 (courtWidth, courtLength);
		collisionHeight = innerCollisionHeight + ball.GetComponent<NTransform>().getLocalScale().x * Fix64.Half;

		ball.Init();
		server.Init();
		receiver.Init();

		SetMatchLevel(SceneData.matchLevel);

		StartMatch();
	}

	/// <summary>
	/// masterPlayer is always marked master and slavePlayer never is. isMaster only decides which
	/// one the local user controls; the other is AI offline or network-driven online.
	/// </summary>
	void SetupRound(bool isMaster) {
		Player pLeft = masterPlayer.GetComponent<Player>();
		Player pRight = slavePlayer.GetComponent<Player>();

		pLeft.isMaster = true;
		pRight.isMaster = false;
			
		AdjustCamera(isMaster);


		Player.ControlState otherPlayer = SceneData.AIMatch ? Player.ControlState.AI : Player.ControlState.NetworkControlled;

		// Override AI & Network to edit LockStep(Override only works for AI)
		LockStepReactor.Instance.SetOfflineGamePlay(SceneData.AIMatch);

		if(isMaster){
			pLeft.controlState = Player.ControlState.UserControlled;
			pRight.controlState = otherPlayer;

		} else {
			pLeft.controlState = otherPlayer;
			pRight.controlState = Player.ControlState.UserControlled;
		}
	}

	/// <summary>
	/// On the non-master peer, every MainCamera-tagged camera and its AudioListener are flipped, so
	/// the camera that was off becomes active. The master peer keeps the scene's settings. Mesh
	/// renderers under each camera follow its enabled state.
	/// </summary>
	void AdjustCamera(bool isMaster) {
		// Turn off only controlled players camera. 
		// (Cameras which is named 'MainCamera' turn Off only if they are not target)
		GameObject[] maincameras = GameObject.FindGameObjectsWithTag("MainCamera");
		for (int i = 0; i < maincameras.Length; i++) {
			Camera cam = maincameras[i].GetComponent<Camera>();
			AudioListener ad = maincameras[i].GetComponent<AudioListener>();

			if (!isMaster){
				cam.enabled = !cam.enabled;
				ad.enabled = !ad.enabled;
			}

			MeshRenderer[] mrs = cam.GetComponentsInChildren<MeshRenderer>();
			foreach (Renderer r in mrs) {
				r.enabled = cam.enabled;
			}
		}
	}

	public bool RequireSync() {
		VecFixed3 ballPos = ball.GetComponent<NTransform> ().getPosition ();
		VecFixed3 mplayerPos = masterPlayer.GetComponent<NTransform> ().getPosition ();
		VecFixed3 splayerPos = slavePlayer.GetComponent<NTransform> ().getPosition ();

		// Squared distances avoid a square root; a threshold of 20 means within about 4.47 units
		// of either player.
		Fix64 ball2MPlayer = VecFixed3.DistanceSquare(ballPos, mplayerPos);
		Fix64 ball2SPlayer = VecFixed3.DistanceSquare(ballPos, splayerPos);
		Fix64 threshold = (Fix64)20;
		if (ball2MPlayer < threshold || ball2SPlayer < threshold) {
			return true;
		} else {
			return false;
		}

	}

	void Awake(){
		// Vsync is off so that the target of 30 frames per second takes effect.
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 30;
	}

}
