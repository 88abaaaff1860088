using UnityEngine;
using FixMath.NET;
using System;

public class Player : LockStepObject {

	//Fairway
	public GameObject innerCourt;
	public GameObject deuceCourt2;
	public GameObject adCourt2;

	// Arms Reach
	public GameObject dueceCourt;
	public GameObject adCourt;

	// The Tennis Ball
	public TennisBall ball;

	// The Match 
	public Match match;

	// For Easy Access to Opponent
	public Player opponent;

	public enum ControlState {
		UserControlled,
		AI,
		NetworkControlled
	}

	public PlayerLevel level;
	public Player.ControlState controlState = Player.ControlState.UserControlled;

	// Key Statistical Variables

	// Total Number of Shots in the Match
	public int totalPlay = 0;

	// Total Number of Net Plays in the Match
	public int netPlays = 0;

	public enum ServingStates {
		LeftServing,
		RightServing
	};

	public enum States {
		Serving,
		Receiving,
		Rallying,
		NetPlay
	};

	public enum ShotStates {
		In,
		Out,
		Uncatchable
	};

	private int[] scoring = new int[4] {0,15,30,40};

	public Fix64 sign;

	public Player.States state = States.Serving;

	public bool ignoreInput = false;
	public int games = 0;
	public string score;
	public Fix64 speed;
	public Fix64 accuracy = Fix64.Zero;
	public int points = 0;
	public bool tieBreakMode = false;

	private int TouchStartTick = 0;
	private int TouchEndTick = 0;
	private int gestureStartTick = 0;
	private int gestureEndTick = 0;
	private Fix64 minSwipeDist = Fix64.Zero;

	public Player.ServingStates servingState = Player.ServingStates.RightServing;

	private VecFixed3 ballPosAtSwipeStart = VecFixed3.zero;
	private VecFixed3 playerPosAtSwipeStart = VecFixed3.zero;
	private VecFixed3 ballPosAtSwipeEnd = VecFixed3.zero;
	private VecFixed3 playerPosAtSwipeEnd = VecFixed3.zero;

	private Vector2 fingerStartPos = Vector2.zero;
	private Vector2 fingerEndPos = Vector2.zero;
	private VecFixed3 gesture = VecFixed3.zero;

	private VecFixed3 ballPos;
	private Fix64 avoidanceDist;
	private int serveDistanceRatio;

	// Logical
	private NTransform nTrans;

	// Input / Network
	public bool isMaster;
	private bool isSwipe = false;

	private VecFixed3 velocity = VecFixed3.zero;

	public PlayerAnimation anim;

	// Current Player Motion state
	public Player.MotionState currentMotion = Player.MotionState.IdleNoDirection;

	public enum MotionState {
		IdleLeft,
		IdleRight,
		Idle,
		Left,
		Right,
		Toss,
		Serve,
		Forehand,
		Backhand,
		RightBack,
		LeftBack,
		IdleNoDirection,
		LeftLook,
		RightLook,
		LeftLose,
		RightLose
	}

	public Player.ShotStates currentShotState = Player.ShotStates.In;
	private Fix64 zPassByPos = Fix64.Zero;

	// New Player Mechanics

	// Absolutely required variables

	// Amount of Player Motion state - GiANT Strides
	private Fix64 playerMoveCycles = Fix64.Zero;
	// Has the player started a net jump?
	private bool jumping = false;

	// Refresh rate
	private int m_frameCounter = 0;
	private float m_timeCounter = 0.0f;
	private float m_lastFramerate = 0.0f;
	public float m_refreshTime = 1f;

	public void WinPoint() {
		int scoringLength = scoring.Length;
		if (tieBreakMode) {
			points++;
			score = points.ToString();

			// A tie-break game needs at least 7 points and a lead of two, e.g. 7-5 wins but 7-6
			// plays on.
			if (points >= 7 && (points-opponent.points)>1) {
				// Win the GAME!
				games++;
				match.EndPoint (true, this);
			} else {
				match.EndPoint (false, this);
			}
		} else {
			// Deuce rule: at 40 the game is won unless the opponent holds Ad, or also sits at 40
			// while this player does not hold Ad. Points never passes the last index of scoring,
			// so scoring[points] stays in range.
			if (points == scoringLength - 1 && opponent.score != "Ad" && (opponent.score != scoring [points].ToString () || score == "Ad")) {
				games++;
				match.EndPoint (true, this);
			} else if (points == scoringLength - 1 && opponent.score == "Ad") {
				opponent.score = scoring [points].ToString ();
				score = scoring [points].ToString ();
				match.EndPoint (false, this);
			} else if (points == scoringLength - 1 && opponent.points == points) {
				score = "Ad";
				match.EndPoint (false, this);
			} else {
				points++;
				score = scoring [points].ToString ();
				match.EndPoint (false, this);
			}
		}
	}

	public void StartNewGame() {
		// Integer division: with 12 games, a 6-6 score switches both players into tie-break mode
		// for the next game.
		if (games == opponent.games && games == match.numberOfGames / 2) {
			tieBreakMode = true;
		}

		points = 0;
		score = scoring [points].ToString ();
	}

	public void EndShot() {
		velocity = VecFixed3.zero;   
	}

	public void StartPoint() {
		currentMotion = Player.MotionState.IdleNoDirection;
	}

	public void OnBallHit() {
		// Actual Positioning AFTER THE BALL HAS BEEN HIT
		if (ball.hitter != this) {
			PreparePlayerPosition ();
		} else {
			velocity = VecFixed3.zero;
		}
		// Update State
		if (state == Player.States.Serving && (ball.hitter != this)) {
			state = Player.States.Rallying;
		} else if (state == Player.States.Receiving && (ball.hitter == this)) {
			state = Player.States.Rallying;
		}

	}

	public void SetServingState() {
		state = Player.States.Serving;

		// Assumption - Player 1 is at the negative X-axis
		if (name == "Player1") {
			if (nTrans.getPosition ().z >= Fix64.Zero) {
				servingState = Player.ServingStates.RightServing;
			} else {
				servingState = Player.ServingStates.LeftServing;
			}
		} else {
			if (nTrans.getPosition ().z >= Fix64.Zero) {
				servingState = Player.ServingStates.LeftServing;
			} else {
				servingState = Player.ServingStates.RightServing;
			}
		}
	}

	private void PreparePlayerPosition() {
		Fix64 avformule;
		Fix64 courtlengte;

		if (state == Player.States.Receiving) {
			courtlengte = match.adCourtLength;
			avformule = (Fix64)10;
		} else if (state == Player.States.NetPlay) {
			courtlengte = match.courtLength * Fix64.Half;
			avformule = Fix64.Zero;
		} else {
			courtlengte = match.courtLength * Fix64.Half;
			avformule = (Fix64)8;
		}

		// Our Current Position
		VecFixed3 currPosOrg = nTrans.getPosition ();

		VecFixed3 courtBouncevel = ball.GetComponent<NDynamics> ().GetVelocity ();

		// Where do we want to be? 
		VecFixed3 currBallPos = ball.GetComponent<NTransform> ().getPosition ();

		// Initialize our intended position
		ballPos = new VecFixed3 (ball.bouncePosition.x, Fix64.Zero, ball.bouncePosition.z);

		Fix64 sidepad = Fix64.Abs (ball.bouncePosition.x) - courtlengte;
		Fix64 linepad = Fix64.Abs (ball.bouncePosition.z) - match.courtWidth * Fix64.Half;
		Fix64 avsign = Fix64.One;
		if (currPosOrg.z < ballPos.z) {
			avsign = Fix64.One * (Fix64)(-1);
		}

		currentShotState = Player.ShotStates.In;

		// Bounce lies beyond the baseline by more than half the ball's width, so the shot is out
		// and the player only steps aside instead of chasing it.
		if (sidepad > ball.GetComponent<NTransform> ().getLocalScale ().x * Fix64.Half) {

			if (state != Player.States.Receiving) {
				ballPos.x = match.courtLength * Fix64.Half * sign;
			}

			// Moves off the ball's line by twice avoidanceDist (dividing by Half doubles it), then
			// backs off along z by how far the ball drifts over the extra sidepad in x. Divides by
			// the bounce velocity's x, which is nonzero for a ball moving across the court.
			ballPos.z = ballPos.z + avsign / Fix64.Half * avoidanceDist - (Fix64)Fix64.Sign (ballPos.z) * sidepad * Fix64.Abs (courtBouncevel.z) / Fix64.Abs (courtBouncevel.x);
			currentShotState = Player.ShotStates.Out;
		} else if (linepad > ball.GetComponent<NTransform> ().getLocalScale ().x * Fix64.Half) {
			// Wide ball: park just inside the sideline on the bounce side, one avoidanceDist in
			// from the line.
			ballPos.z = match.courtWidth * Fix64.Half * (Fix64)Fix64.Sign (ball.bouncePosition.z) - (Fix64)Fix64.Sign (ball.bouncePosition.z) * avoidanceDist;
			currentShotState = Player.ShotStates.Out;
		} else {
			if (state == Player.States.Receiving && Fix64.Abs(ballPos.z) > ball.GetComponent<NTransform> ().getLocalScale ().x * Fix64.Half && Fix64.Sign(ballPos.z) * Fix64.Sign(currPosOrg.z) < 1) {
				// Ball hit even before it bounces.
				ballPos.z = currPosOrg.z;
				currentShotState = Player.ShotStates.Out;
			} else if (Fix64.Sign(ball.bouncePosition.x) != Fix64.Sign(currPosOrg.x)) {
				// This can happen when you are trying to get a shot that bounces too near the y-axis but has a bit of a drift towards your side
				// Eg. BounceX = 0.that is PlayerX = 0.1 and Hit direction is towards Player Positive X
				// The player simply doesn't have the time to take a step back and hit the ball
				// We just keep him where he is. that is ballPos = currPos

				ballPos = currPosOrg;
				currentShotState = Player.ShotStates.Out;
			}
		}

		// Setup Net approaches
		if ((Fix64.Abs(ball.bouncePosition.x) < match.courtLength * Fix64.Quarter && state == States.Rallying) && (Fix64.Abs(currPosOrg.x) < ((Fix64)4) * match.courtLength / ((Fix64)10)) || state == States.NetPlay) {
			// Determine our final ballPos
			state = Player.States.NetPlay;

			// Determine Z at the next step
			Fix64 Xval = (sign * match.courtLength) / (PlayerLevel.NetPlayPositioning.x - (Fix64)50);

			// StepsTaken for total shot
			Fix64 timeToXval = (Xval - currBallPos.x) / courtBouncevel.x;

			ballPos = new VecFixed3 (Xval, Fix64.Zero, currBallPos.z + timeToXval * courtBouncevel.z); 

			// Add additional offsets to keep simulator out of trouble
			if (currentShotState == Player.ShotStates.Out) {
				ballPos.z -= (Fix64)Fix64.Sign(ball.bouncePosition.z) * avoidanceDist;
			}


		} else {
			// Taken care of both Out and Normal Ball Scenario
			ballPos = new VecFixed3 (ballPos.x + avformule * sign, Fix64.Zero, ballPos.z + avformule * courtBouncevel.z / Fix64.Abs (courtBouncevel.x));
		}

		// Determine number of steps taken for least distance
		Fix64 distanceFactor = match.courtLength * Fix64.Half * level.movementSpeed / TennisBall.CYCLES;
		VecFixed3 finalVec = ballPos - new VecFixed3(currPosOrg.x, Fix64.Zero, currPosOrg.z);

		// You want to always chase the ball laterally; It looks pretty unnatural otherwise. The only time, you shouldn't have to do this is when you need to approach the net
		Fix64 t = match.courtWidth * level.movementSpeed / TennisBall.CYCLES;

		if (state == Player.States.NetPlay) {
			if (Fix64.Abs(nTrans.getPosition ().x) < match.courtLength * Fix64.Quarter) {
				// Close to the net the lateral step is cut to three quarters.
				t *= Fix64.ThreeQuarters;
			}
		}

		// Baseline Players

		// Time taken to move the required amount
		Fix64 timeToDist = Fix64.Abs (finalVec.x) / distanceFactor;


		Fix64 timeToZ = Fix64.Abs (finalVec.z) / t;

		// The slower of the x and z legs sets the cycle count, so both legs finish on the same
		// cycle.
		playerMoveCycles = timeToZ;
		if (timeToDist > timeToZ) {
			playerMoveCycles = timeToDist;
		}

		// Flooring can make the step slightly larger than needed; MoveToBall clamps the final step
		// onto ballPos.
		playerMoveCycles = Fix64.Floor (playerMoveCycles);

		if (playerMoveCycles == Fix64.Zero) {
			// Last Case Bug scenario at baseline; Means the ball will keep going past Z axis
			// If we don't address this, the player might get stuck at the baseline
			Debug.Log ("!!!!!!!!!!!!!!!!!!!!1***************************!!!!!!!!!!!!!!!!!!!!!!!");
			Debug.Log(1 + " " + name + " " + playerMoveCycles); 

			// A floor of zero would make finalVec / playerMoveCycles divide by zero, so at least
			// one cycle is forced.
			playerMoveCycles = Fix64.One;
			Debug.Log(2 + " " + name + " " + playerMoveCycles); 
			Debug.Log ("!!!!!!!!!!!!!!!!!!!!!!------------***************!!!!!!!!!!!!!!!!!!!!!!!");
		}

		// Cycles the player needs before he starts to reach the ball laterally
		Fix64 startCyclesZ = Fix64.Ceiling (nTrans.getLocalScale ().z * Fix64.Half / (Fix64.Abs (finalVec.z) / playerMoveCycles));

		// Can the player get to the ball in time?
		if (currentShotState != Player.ShotStates.Out) {
			if (state != Player.States.NetPlay) {
				Fix64 bounceCycles = Fix64.Ceiling (avformule / (Fix64.Abs (courtBouncevel.x) * TennisBall.FloorBounceSpeedDrop));
				// If the ball arrives before the player can cover the distance, the shot is marked
				// Uncatchable. Ten extra cycles slow the run so the player visibly fails to reach
				// it.
				if (currentShotState != Player.ShotStates.Out && ball.currShotCyclesDuration + bounceCycles < playerMoveCycles - startCyclesZ) {
					playerMoveCycles += (Fix64)10;
					currentShotState = Player.ShotStates.Uncatchable;
				}
			} else {
				Fix64 netX = nTrans.getPosition ().x + finalVec.x;
				// Cycles until the ball reaches the player's target x at its current velocity.
				Fix64 cyclesToNetX = Fix64.Ceiling ((netX - currBallPos.x) / courtBouncevel.x);
				if (cyclesToNetX < playerMoveCycles - startCyclesZ) {
					currentShotState = Player.ShotStates.Uncatchable;
				}
			}
		}

		// Determine the distance that the player will move per cycle in order to reach the given position
		VecFixed3 distancePerCycle = finalVec/playerMoveCycles; 

		velocity = distancePerCycle;

		// Update our players IdleState
		currentMotion = Player.MotionState.IdleNoDirection;
	}

	private void MoveToBall() {
		// Get Position and Velocity both predicted and actual of player and ball
		VecFixed3 currPos = nTrans.getPosition ();

		VecFixed3 currBallPos = ball.GetComponent<NTransform> ().getPosition ();

		VecFixed3 currBallVel = ball.GetComponent<NDynamics> ().GetVelocity ();

		Fix64 netQuerySphere = (Fix64)5;

		// If velocity is not exhausted
		if (velocity.Magnitude () > Fix64.Epsilon) {
			// Check whether currPos falls short of ballPos in the next cycle escaping the boundary;
		
			VecFixed3 distToAvPos = ballPos - currPos;

			// Takes a full step only while more than one step's distance is left on an axis that
			// is actually moving. Otherwise it snaps the remainder, so the player never overshoots
			// ballPos.
			if ((Fix64.Abs (distToAvPos.x) > Fix64.Abs (velocity.x) && Fix64.Abs (velocity.x) > Fix64.Epsilon) || 
				(Fix64.Abs(distToAvPos.z) > Fix64.Abs (velocity.z) && Fix64.Abs (velocity.z) > Fix64.Epsilon)) {
				nTrans.MoveBy (velocity);
			} else {
				// y is dropped so that snapping never alters height while jumping.
				nTrans.MoveBy (new VecFixed3 (distToAvPos.x, Fix64.Zero, distToAvPos.z));
				velocity = VecFixed3.zero;
			}
		} 
		// Otherwise, just let the player roll with it

		// Essentially, don't mess up the position after you reach there.

		// Jump over if you need to
		if (state == Player.States.NetPlay && (currentShotState == Player.ShotStates.In) && !jumping && Fix64.Abs (nTrans.getPosition ().x) + Fix64.Abs (currBallPos.x) < netQuerySphere) {
			VecFixed3 nTarget = nTrans.getPosition ();
			nTarget.y += Fix64.ThreeQuarters;
			nTrans.MoveBy (new VecFixed3 (Fix64.Zero, Fix64.ThreeQuarters, Fix64.Zero));
			jumping = true;
		}

		// Land back safely
		if (ball.hitter == this && state == Player.States.NetPlay && jumping && (Fix64.Sign (currBallPos.x) != Fix64.Sign (nTrans.getPosition ().x)) && (Fix64.Sign (currBallVel.x) != Fix64.Sign (nTrans.getPosition ().x))) {

			// Get Back to Ground
			nTrans.MoveTo (new VecFixed3 (nTrans.getPosition ().x, (Fix64)1.5, nTrans.getPosition ().z));
			jumping = false;
		}

	}

	public override void StepUpdate() {
		if (!match.pointEnded) {
			// Close third Variable - Players can go close to the net
			if ((ball.hitter != this && state != Player.States.Receiving && match.playingState == Match.PlayingStates.InPlay) || (state == States.NetPlay)) {
				MoveToBall ();
			} else if (state == Player.States.Receiving && !ball.toBounce) {
				MoveToBall ();
			}
		} else {
			// This shouldn't really be necessary, but useful to fix the locomotion; just in case;
			if (jumping) {
				// Undo a jump left open at point end so the player is not left floating into the
				// next point.
				nTrans.MoveBy (new VecFixed3 (Fix64.Zero, -Fix64.ThreeQuarters, Fix64.Zero));
				jumping = false;
			}
		}

		updateMotionState ();
		anim.Animate ();
	}

	private Fix64 AIHitAngle() {

		if (ball.state == TennisBall.States.ServeToss) {
			currentMotion = Player.MotionState.Toss;
			return ServeTossAngle ();
		} else {
			// Let's begin calculating the hitting angle as if we are a 
			// normal player; no servephase;

			// Vertical Pos - Change minor variables later on;
			Fix64 zPos = Fix64.Zero;
			Fix64 gPos = Fix64.Zero;

			totalPlay++;
			int extra = 0;   
			// Random lateral target whose upper bound grows with court width; it is halved below
			// and mirrored to the opponent's side.
			zPos = Match.randomizer.Next (level.level, (int)(match.courtWidth + (((Fix64)1)/((Fix64)level.level))));

			// Happens to be exactly half
			zPos *= Fix64.Half;

			// Remember to add the condition to add opposite values when the player is playing otherwise on the other end
			if (ball.state == TennisBall.States.ServeHit) {

				currentMotion = Player.MotionState.Serve;
				// extra is 0 here, so the serve gets serveDistanceRatio as its distance
				// percentage.
				gPos = Match.randomizer.Next (serveDistanceRatio-extra, serveDistanceRatio+extra);

				// Deal with serve box matters only
				if (opponent.GetComponent<NTransform>().getPosition().z < Fix64.Zero) {
					zPos *= (Fix64) (-1);
				}
			} else {
				VecFixed3 sel;

				Fix64 netplypad = Match.randomizer.NextFix64 ();

				// Net approach happens only with NetPlayPercentage probability and only when
				// neither player is already at the net.
				if (netplypad < PlayerLevel.NetPlayPercentage && state !=  Player.States.NetPlay && opponent.state != Player.States.NetPlay) {
					sel = PlayerLevel.NetPlayPositioning;
					netPlays++;
				} else {
					sel = PlayerLevel.RallyingPositioning;
				}

				// errorMargin widens the upper end of the depth range, allowing shots beyond the
				// positioning band.
				extra = (int)(((sel.y - sel.x) * level.errorMargin));
				gPos = Match.randomizer.Next ((int)(sel.x), (int)(sel.y) + extra);


				// Remember to add the condition to add opposite values when the player is playing otherwise on the other end
				if (opponent.GetComponent<NTransform>().getPosition().z >= Fix64.Zero) {
					zPos *= (Fix64)(-1);
				}     
			}


			// This is where the level matters;

			// Scaling Accuracy in the other direction
			accuracy = gPos / ((Fix64)100);

			Fix64 levelFactor = Fix64.One;
			if (level.level > 1) {
				// Higher levels draw a speed factor between half their level (rounded up) and
				// their level.
				levelFactor = Match.randomizer.Next ((int)Fix64.Ceiling(((Fix64)level.level)*Fix64.Half), level.level);
			}

			int minValue = (int)((PlayerLevel.BasicShotSpeed + levelFactor * PlayerLevel.LevelSpeedUpStep) * ((Fix64)100));
            int maxValue = minValue + (int)((( PlayerLevel.LevelSpeedUpStep) * ((Fix64)100)));

			speed = Match.randomizer.Next (minValue, maxValue) / ((Fix64)100);
			if (state == Player.States.NetPlay) {
				// Dividing by three quarters raises speed by a third for volleys.
				speed /= Fix64.ThreeQuarters;
			}

			Debug.Log ("AI-HIT s:" + speed + " a:" + accuracy + " e: " + gPos);

			// Opponent Player 
			Fix64 freqFactor = zPos - ball.GetComponent<NTransform>().getPosition().z;
			// Cross-court angle grows with the lateral distance from the ball to the target z.
			return match.maxCrossCourtAngle*freqFactor / (ball.HitDistanceRatio() * match.courtWidth); 
		}
	}

	private Fix64 ServeTossAngle() {
		InvalidateGesture ();
		return Fix64.Zero;
	}

	private Fix64 InputServeAngle() {
		// Seconds-equivalent since the gesture began, corrected by the lockstep syncWindow so
		// every peer computes the same value from the same tick.
		Fix64 timeOfServe = ((Fix64)(LockStepReactor.Instance.Ticks - gestureStartTick - LockStepReactor.Instance.syncWindow)) / TennisBall.CYCLES;
		// A slower serve gesture widens the random range, mostly toward shorter serves (3x on the
		// low side).
		int timeOffset =  (int) Fix64.Round (timeOfServe / Fix64.Half);
		Fix64 extra = Match.randomizer.Next(serveDistanceRatio-3*timeOffset, serveDistanceRatio+timeOffset);

		Fix64 dist = extra;
		Fix64 distFactor = dist / ((Fix64) 100);
		// Quick gestures add power: the added term is Quarter / timeOfServe, which grows as the
		// time shrinks.
		int speedOffset = ((int)(level.shotSpeed*((Fix64)100))) + (int) (Fix64.Quarter/timeOfServe); // Give the player power behind the serve

		int speedMin = speedOffset;
		int speedMax = speedMin + (int) (PlayerLevel.LevelSpeedUpStep * ((Fix64)100));
		speed = Match.randomizer.Next (speedMin,speedMax) / ((Fix64) 100);
		Debug.Log (timeOffset + " " + speedOffset);
		accuracy = distFactor;

		// I want to make sure that further angled ball will result in faster balls
		// Further angled balls only work cross-court not down-the-line. I think. 
		// It makes it really easy for a player to hit a ball from one point to another
		Fix64 angsev = Fix64.Zero;
		if (gesture.Magnitude() > Fix64.Zero) {
			// Swipe angle from vertical is scaled against 85% of a right angle into the
			// cross-court angle. Lower accuracy gives a wider angle.
			angsev = match.maxCrossCourtAngle / accuracy / (Fix64.Pi * Fix64.Half * ( ((Fix64)85) / ((Fix64)100))) * Fix64.Atan2 (Fix64.Abs (gesture.x), Fix64.Abs (gesture.y));
			// The two peers face the court from opposite ends, so the master mirrors the swipe's
			// left/right sign.
			if (!isMaster) {
				if (gesture.x > Fix64.Zero) {
					angsev *= (Fix64)(-1);
				}
			} else {
				if (gesture.x < Fix64.Zero) {
					angsev *= (Fix64)(-1);
				}
			}
		} else {
			angsev = Fix64.Zero;
		}

		InvalidateGesture ();

		return angsev;
	}

	private Fix64 InputHitAngle() {
		Debug.Log ("............................ " + m_lastFramerate);

		if (ball.state == TennisBall.States.ServeToss) {
			currentMotion = Player.MotionState.Toss;
			return ServeTossAngle ();
		} else if (ball.state == TennisBall.States.ServeHit) {
			currentMotion = Player.MotionState.Serve;
			return InputServeAngle ();
		} else {

			Fix64 angsev = Fix64.Zero;

			// Calculate where the ball is now - Ties into ball speed
			Fix64 jump = Fix64.Zero;
			Fix64 freqFactor = Fix64.Zero;

			// Same tick-to-time conversion as the serve: lateness of the gesture relative to the
			// synced tick.
			jump = (Fix64)(LockStepReactor.Instance.Ticks- gestureStartTick-LockStepReactor.Instance.syncWindow) / TennisBall.CYCLES;

			// SLOW DOWN - EARLY HIT
			// You will give your opponent
			if (jump > Fix64.One / ((Fix64)5) && opponent.state != Player.States.NetPlay) {
				speed = Fix64.One;
				accuracy = Match.randomizer.Next(65, 80) / ((Fix64)100);

				Debug.Log ("Early Touch Slow Ball " + jump + " " + freqFactor);
			}
			// NORMAL SPEED
			else if (jump > Fix64.One / ((Fix64) 10) || opponent.state == Player.States.NetPlay)
			{
				freqFactor = ((Fix64)5)*jump;
				// speed falls from 1.25 at jump 0.2 toward higher values as jump shrinks, e.g.
				// jump 0.1 gives 1.25. A jump of 0 would make this divide by zero, but that value
				// only reaches here when the opponent is at the net.
				speed = Fix64.One + Fix64.Half / (jump * ((Fix64)20));
				accuracy = Match.randomizer.Next(80 , 100 + (int) Fix64.Ceiling (freqFactor)) / ((Fix64)100);

				Debug.Log ("Meduim Touch Meduim Ball " + jump + " " + freqFactor);
			} 
			// FAST BALL
			else {

				Debug.Log ("Perfect Touch Perfect Ball " + jump + " " + freqFactor);
				accuracy = Match.randomizer.Next(85, 100) / ((Fix64)100);
				speed = (Fix64) 3 * Fix64.Half;
			}

			if (gesture.Magnitude() > Fix64.Zero) {

				angsev = match.maxCrossCourtAngle / (ball.HitDistanceRatio() * accuracy) / (Fix64.Pi * Fix64.Half * ( ((Fix64)85) / ((Fix64)100))) * Fix64.Atan2 (Fix64.Abs (gesture.x), Fix64.Abs (gesture.y));

				if (!isMaster) {
					if (gesture.x > Fix64.Zero) {
						angsev *= (Fix64)(-1);
					}
				} else {
					if (gesture.x < Fix64.Zero) {
						angsev *= (Fix64)(-1);
					}
				}
			} else {
				angsev = Fix64.Zero;
			}

			InvalidateGesture ();
			return angsev;
		}
	}

	private void CaptureTouch() {
		if(Input.touchCount > 0) {
			foreach(Touch touch in Input.touches) {
				switch (touch.phase) {
				case TouchPhase.Began:

					// If 'you' are responsible for the shot, then better take action before the frame flips
					if (Fix64.Abs (ball.GetComponent<NTransform> ().getPosition ().x) < Fix64.Abs (nTrans.getPosition ().x)) {

						isSwipe = true;
						TouchStartTick = LockStepReactor.Instance.Ticks;              
						fingerStartPos = touch.position;

						ballPosAtSwipeStart = ball.GetComponent<NTransform> ().getPosition ();
						playerPosAtSwipeStart = nTrans.getPosition ();

						// Initialize with default values;
						TouchEndTick = TouchStartTick;
						fingerEndPos = fingerStartPos;

						ballPosAtSwipeEnd = ballPosAtSwipeStart;
						playerPosAtSwipeEnd = playerPosAtSwipeStart;
					}
					break;

				case TouchPhase.Moved:
					if(isSwipe) {

						// Only update fingerEndPos if the touch is moving upwards, disregarding deffered condiiton
						if(touch.position.y > fingerEndPos.y) {
							fingerEndPos = touch.position;

							// When finger was at fingerEndPos, what values did the ballPos and playerPos hold?
							ballPosAtSwipeEnd = ball.GetComponent<NTransform> ().getPosition ();
							playerPosAtSwipeEnd = nTrans.getPosition ();

							TouchEndTick = LockStepReactor.Instance.Ticks;              
						}

					}
					break;

				case TouchPhase.Canceled:
				case TouchPhase.Ended:
					if(isSwipe) {
						if(touch.position.y > fingerEndPos.y) {
							// Again here;
							fingerEndPos = touch.position;

							ballPosAtSwipeEnd = ball.GetComponent<NTransform> ().getPosition ();
							playerPosAtSwipeEnd = nTrans.getPosition ();

							TouchEndTick = LockStepReactor.Instance.Ticks;  
						}
					}
					// If you hit the ball with accuracy and can fight back and touch the screen again before the ball is gone,
					// then we should have a longer memory and should account for all previous taps.
					isSwipe = false;

					break;
				} 
			}
		}
	}

	private void CaptureMouse() {
		// Debug Purpose 
		Vector2 touch = new Vector2 (Input.mousePosition.x, Input.mousePosition.y);
		if (Input.GetMouseButtonDown (0)) {
			fingerStartPos = touch;
			fingerEndPos = touch;
			TouchStartTick = LockStepReactor.Instance.Ticks;
			isSwipe = true;
		} else if (Input.GetMouseButton (0) || isSwipe) {
			TouchEndTick = LockStepReactor.Instance.Ticks;
			fingerEndPos = touch;
			if (!Input.GetMouseButton (0)) {
				// Reset State
				isSwipe = false;
			}
		}
	}

	void Update() {
		if (m_timeCounter < m_refreshTime) {
			m_timeCounter += Time.deltaTime;
			m_frameCounter++;
		} else {
			// Frames over the refresh window give an approximate framerate used only for logging.
			m_lastFramerate = m_frameCounter / m_timeCounter;
			m_frameCounter = 0;
			m_timeCounter = 0.0F;
		}
		// Touch is sampled every render frame, outside the lockstep step; only the encoded input
		// string feeds the simulation.
		CaptureTouch ();
	}

	public Fix64 GetHittingAngle() {
		if (controlState == ControlState.UserControlled || controlState == ControlState.NetworkControlled) {
			return InputHitAngle ();
		} else {
			return AIHitAngle ();
		}
	}

	public bool HasMissed() {

		if (controlState == ControlState.UserControlled || controlState == ControlState.NetworkControlled) {
			bool missedTheShot = true;
			// A gesture counts only if it exceeds minSwipeDist and started after the current point
			// began.
			if (gesture.Magnitude () > minSwipeDist) {
				// If the player hasn't started a gesture since the point, then obviously he can't win the point!
				if (gestureStartTick > match.pointStartTick) { 
					// The shot missed ONLY if the point ended
					missedTheShot = match.pointEnded;
				}
			}
			return missedTheShot;
		} 
		return false;
	}

	public void Init() {
		nTrans = GetComponent<NTransform> ();

		games = 0;
		tieBreakMode = false;

		sign = (Fix64)Fix64.Sign (nTrans.getPosition().x); // Whether player is on the negative x-axis or positive
		score = scoring[points].ToString();
		avoidanceDist = (nTrans.getLocalScale().z + ball.GetComponent<NTransform>().getLocalScale().z * Fix64.Half);

		// Serve depth as a percentage of court length: half court plus the deuce box's x scale.
		serveDistanceRatio = (int) ((((Fix64)100)*(match.courtLength * Fix64.Half + dueceCourt.GetComponent<NTransform>().getLocalScale().x)) / match.courtLength);

		speed = Fix64.One;

		level = GetComponent<PlayerLevel> ();

	}
	// Use this for initialization
	void Start() {
	}

	/* Player Input String Format 

		GestureExtremeXPos:
		GestureExtremeYPos:
		GestureStartTick:
		GestureEndTick:

	*/
	public void ParseInput() {
		String input, inpLoc;

		// AI players also read the local action string.
		if (controlState == ControlState.UserControlled || controlState == ControlState.AI) {
			input = Controller.Instance.CurrentUserActions;
			inpLoc = "local::" + input;
		} else {
			input = Controller.Instance.CurrentNetworkActions; 
			inpLoc = "network::" + input;
		}


		// Empty input, "na", or malformed input all reset the gesture to zero, so HasMissed treats
		// the shot as missed.
		if (input.Equals ("na") || input.Length == 0) {
			gesture = new VecFixed3();
			gestureStartTick = 0;
			gestureEndTick = 0;
		} else {
			string[] components = input.Split(":".ToCharArray());

			Fix64 gestureX, gestureY;
			int startTick, endTick;
			// Format: dx:dy:startTick:endTick. Extra fields are ignored.
			if (components.Length >= 4
				&& TryParseFix64 (components[0], out gestureX)
				&& TryParseFix64 (components[1], out gestureY)
				&& int.TryParse (components[2], out startTick)
				&& int.TryParse (components[3], out endTick)) {
				gesture = new VecFixed3 (gestureX, gestureY, Fix64.Zero);
				gestureStartTick = startTick;
				gestureEndTick = endTick;
			} else {
				gesture = new VecFixed3();
				gestureStartTick = 0;
				gestureEndTick = 0;
			}
		}
	}

	private static bool TryParseFix64(string text, out Fix64 value) {
		try {
			value = Fix64.ParseFix64 (text);
			return true;
		} catch (Exception) {
			value = Fix64.Zero;
			return false;
		}
	}

	public string getInputString() {
		if (ignoreInput) {
			// For the player who accidentally serves without realizing that he has already served
			return "0:0:0:0";
		} else {
			int cutOff = 10;

			Fix64 difX = (Fix64)(fingerEndPos.x - fingerStartPos.x);
			Fix64 difY = (Fix64)(fingerEndPos.y - fingerStartPos.y);


			string epv = difX.ToString ();
			// Each delta is cut to 10 characters to bound the message size. Both peers parse the
			// same truncated text, so they stay deterministic.
			epv = epv.Substring (0, Utils.Min (cutOff, epv.Length));

			string fpv = difY.ToString ();
			fpv = fpv.Substring (0, Utils.Min (cutOff, fpv.Length));

			string tst = TouchStartTick.ToString ();
			string ted = TouchEndTick.ToString ();

			return epv + ":" + fpv + ":" + tst + ":" + ted;
		}
	}

	private void InvalidateGesture() {
		fingerStartPos = Vector2.zero;
		fingerEndPos = Vector2.zero;
		// Don't re-use the previous Tick if the current gesture is still invalid
		TouchStartTick = 0;
		TouchEndTick = 0;
	}

	public void updateMotionState() {
		Fix64 backVal = (Fix64)8;
		Fix64 feetVal = Fix64.Zero;

		VecFixed3 courtBounceVel = ball.GetComponent<NDynamics> ().GetVelocity ();
		VecFixed3 courtBouncePos = ball.GetComponent<NTransform> ().getPosition ();

		if (courtBounceVel.x != Fix64.Zero) {
			Fix64 posDistIPFactor = Fix64.Zero;
			Fix64 negDistIPFactor = Fix64.Zero;
			Fix64 velProducedDist = Fix64.Abs (courtBounceVel.x);
			Fix64 courtBounceDist = velProducedDist * TennisBall.FloorBounceSpeedDrop;

			if (ball.state == TennisBall.States.InnerCourtCollided) {
				courtBounceDist = velProducedDist;
			}

			// 14 ~ Maximum Distance
			if (state == Player.States.Receiving) {
				posDistIPFactor = (Fix64)(10) / courtBounceDist;
			} else if(state == Player.States.NetPlay) {
				posDistIPFactor = Fix64.Zero;
			} else {
				posDistIPFactor = ((Fix64) 8) / courtBounceDist;
			}

			// The factor is capped at 14. Since it is clamped first, the next test is always false
			// and negDistIPFactor is 14 minus the clamped factor.
			posDistIPFactor = (posDistIPFactor > ((Fix64) 14)) ? ((Fix64) 14) : posDistIPFactor; 
			negDistIPFactor = (posDistIPFactor > ((Fix64) 14)) ? Fix64.Zero : ((Fix64) 14) - posDistIPFactor;

			// Swing reach blends bounce-reduced distance with raw velocity distance over 14 cycles
			// in total.
			backVal = (courtBounceDist * posDistIPFactor) + velProducedDist * negDistIPFactor;
		} 

		if (state == Player.States.Rallying || state == Player.States.NetPlay || state == Player.States.Receiving) {

			// Within reach of the ball on both axes, or at the net with the ball close to the net,
			// the player swings.
			if ((Fix64.Abs (nTrans.getPosition ().x - courtBouncePos.x) < (backVal)) && (Fix64.Abs (nTrans.getPosition ().z - courtBouncePos.z) < (backVal))
					|| (state == Player.States.NetPlay && Fix64.Abs(nTrans.getPosition ().x) + Fix64.Abs(courtBouncePos.x) < (backVal))
			) {
				// Forehand & Backhand
				if (currentMotion == Player.MotionState.IdleRight || currentMotion == Player.MotionState.Right || currentMotion == Player.MotionState.RightBack) {
					currentMotion = Player.MotionState.Forehand;
				} else if (currentMotion == Player.MotionState.IdleLeft || currentMotion == Player.MotionState.Left || currentMotion == Player.MotionState.LeftBack) {
					currentMotion = Player.MotionState.Backhand;
				} else if (currentMotion == Player.MotionState.IdleNoDirection) {
					// Triggers if the player is neither moving forward or back
					if ((ball.bouncePosition.z < (nTrans.getPosition ().z) && name == "Player1") || 
						(ball.bouncePosition.z > (nTrans.getPosition ().z) && name == "Player2")) {
						// Player's Backhands
						currentMotion = Player.MotionState.Backhand;
					} else {
						currentMotion = Player.MotionState.Forehand;
					}
				}
			} else { // Player is moving towards the ball and hasn't reached it yet
				if (Fix64.Abs (velocity.z) > Fix64.Epsilon || Fix64.Abs (velocity.x) > Fix64.Epsilon) { // Not extremely strict, sometimes the velocity doesn't really reduce to zero but reach really close to it
					// Player's IdleStepping states
					if (playerMoveCycles > Fix64.One) {
						if ((velocity.z > Fix64.Zero && name == "Player1") || (velocity.z < Fix64.Zero && name == "Player2")) {
							if (velocity.x < Fix64.Zero) {
								currentMotion = MotionState.Right;
							} else {
								currentMotion = MotionState.RightBack;
							}

						} else {
							if (velocity.x < Fix64.Zero) {
								currentMotion = MotionState.Left;
							} else {
								currentMotion = MotionState.LeftBack;
							}
						}
					} else {
						if (currentMotion == MotionState.IdleLeft || currentMotion == Player.MotionState.Left || currentMotion == Player.MotionState.LeftBack) {
							// Player's IdleStepping states
							currentMotion = Player.MotionState.IdleLeft;
						} else if (currentMotion == MotionState.IdleRight || currentMotion == Player.MotionState.Right || currentMotion == Player.MotionState.RightBack) {
							// Player's IdleStepping states
							currentMotion = Player.MotionState.IdleRight;
						} else if (currentMotion == MotionState.IdleNoDirection) {
							currentMotion = MotionState.IdleNoDirection;
						} else {
							currentMotion = Player.MotionState.Idle;
						}
					} 
				} else {
					if (currentMotion == MotionState.IdleLeft || currentMotion == Player.MotionState.Left || currentMotion == Player.MotionState.LeftBack) {
						// Player's IdleStepping states
						currentMotion = Player.MotionState.IdleLeft;
					} else if (currentMotion == MotionState.IdleRight || currentMotion == Player.MotionState.Right || currentMotion == Player.MotionState.RightBack) {
						// Player's IdleStepping states
						currentMotion = Player.MotionState.IdleRight;
					} else if (currentMotion == MotionState.IdleNoDirection) {
						currentMotion = MotionState.IdleNoDirection;
					} else {
						currentMotion = Player.MotionState.Idle;
					}
				} 
			}

			// Suppose the player is running diagonnaly, he can still reach a Forehand Backhand shot before the ball bounces?

			if (currentMotion == Player.MotionState.Forehand || currentMotion == Player.MotionState.Backhand) {

				// Projects the ball's z drift over the x gap between the bounce and the player, to
				// judge the side it passes.
				feetVal = Fix64.Abs (ball.bouncePosition.x - nTrans.getPosition ().x) * courtBounceVel.z / Fix64.Abs (courtBounceVel.x);

				if ((ball.bouncePosition.z + feetVal) < (nTrans.getPosition ().z) && name == "Player1" || 
					(ball.bouncePosition.z + feetVal) > (nTrans.getPosition ().z) && name == "Player2") {

					// Out or Uncatchable shots replace the swing with a look or lose animation on
					// the side the ball passes.
					if (currentShotState == Player.ShotStates.Uncatchable) {
						currentMotion = MotionState.LeftLose;
					} else if (currentShotState == Player.ShotStates.Out) {
						currentMotion = MotionState.LeftLook;
					}

				} else {
					if (currentShotState == Player.ShotStates.Uncatchable) {
						currentMotion = MotionState.RightLose;
					} else if (currentShotState == Player.ShotStates.Out) {
						currentMotion = MotionState.RightLook;
					}
				}
			}
		}
	}
}
