/*
 * Drives a lock-step tennis ball in fixed-point math. Each StepUpdate runs at most one pending
 * action, chosen from the toHit, toBounce, toToss and toServe flags in that order, then adds the
 * stored per-cycle acceleration to the vertical velocity. Collision handlers only set those flags
 * and the state, award points through match, and pick hitter and opponent. Hit, serve and bounce
 * then build a new velocity from VelocityEquation, which fits a start speed and a constant
 * acceleration to two target heights. StartPoint arms the serve toss.
 */
using UnityEngine;
using FixMath.NET;
using DG.Tweening;

public class TennisBall : LockStepObject
{
    public enum States
	{
		ServeToss,
		ServeTossDone,
		ServeHit,
		InPlay,
		NetCollided,
		WallCollided,
		InnerCourtCollided,
		InnerCourtCollidedTwice,
		PlayerCollided,
        None,
        OuterCourtCollided,
        AdCourtCollided,
        DueceCourtCollided
	}
	public enum PointState
	{
		Out,
		Missed
	}
	/// <summary>
	/// Working velocity per step; it is rebuilt on every hit or bounce before it is handed to nDyn.
	/// </summary>
	private VecFixed3 velocity;
	/// <summary>
	/// Vertical acceleration per step squared, added to the y velocity on every StepUpdate.
	/// </summary>
	private Fix64 acceleration;
	/// <summary>
	/// Starting vertical velocity per step from the last VelocityEquation; WallBounce reuses it as
	/// the new y velocity.
	/// </summary>
	private Fix64 yForce;
	public GameObject net;
	public Player player1;
	public Player player2;
    public Match match;

    public States state = States.None;

	private VecFixed3 HIGH = new VecFixed3(Fix64.One, (Fix64)3, Fix64.Zero);
	private VecFixed3 LOW = new VecFixed3(3, 2, 0);
	public static VecFixed3 SLOW = new VecFixed3((Fix64)39, Fix64.Zero, (Fix64)133 / (Fix64)10);

	public Player hitter;
	public Player opponent;
	private int bounceMax = 3;

	public bool toHit;
	public bool toBounce;
	public bool wallBounced;
	public bool toServe;
	public bool toToss;
	public Fix64 currShotCyclesDuration = Fix64.Zero;
	public VecFixed3 bouncePosition = VecFixed3.zero;

	private int bounces;
	/// <summary>
	/// Steps since the last hit, toss or serve; collisionCycle stores the step of the latest
	/// contact so that repeat contacts in one step can be ignored.
	/// </summary>
	public int cycles;
	public int collisionCycle;
	private NTransform nTrans;
	private NDynamics nDyn;
	private TrailRenderer trail;

	public AudioClip shootSound;
	public AudioClip serveSound;
	public AudioClip floorBounceSound;
	private AudioSource source;
	private Renderer ren;

	private float floorBounceVol = 0.1f;

	/// <summary>
	/// Steps per time unit; velocities are divided by it and accelerations by its square to turn
	/// them into per-step values.
	/// </summary>
	public static Fix64 CYCLES = (Fix64)50;

	private static Fix64 ZERO = Fix64.Zero;
	private static Fix64 HALF = Fix64.Half;
	private static Fix64 THREEQUARTERS = Fix64.ThreeQuarters;
	private static Fix64 ONE = Fix64.One;
	private Fix64 bounceHeight = ZERO;

	public static Fix64 FloorBounceSpeedDrop = Fix64.ThreeQuarters;

	public void ClearForce()
	{
	}

	private Fix64 getNetBallHeight()
	{
		// A straight line through (1, 3) and (3, 2), read at the ball's y; for example y = 1 gives
		// 3 and y = 3 gives 2.5.
		Fix64 slope = (HIGH.y - LOW.y) / (HIGH.x - LOW.x);
		return HIGH.y + slope * (nTrans.getPosition().y - HIGH.x);
	}

    public Fix64 HitDistanceRatio()
    {
        // Works out to one half plus |x| divided by courtLength: 0.5 at x = 0 and 1 at the court
        // end.
        Fix64 fixedPosX = match.courtLength * HALF - Fix64.Abs(nTrans.getPosition().x);
        Fix64 hitRatio = ONE - fixedPosX / match.courtLength;                            //how close is the ball to the edge
        return hitRatio;
    }

    public void Hit()
	{
        collisionCycle = 0;
        Fix64 hitRatio = HitDistanceRatio();

		if (!hitter.HasMissed() && !match.pointEnded)
		{
            source.PlayOneShot(shootSound, 1.0f);  //play the ball Hit sound

            Fix64 hitAngle = hitter.GetHittingAngle();
            // With speed 2 this is 25 steps, and cycleOffset below becomes 2; faster hitters give
            // fewer steps and a larger offset.
            currShotCyclesDuration = Fix64.Ceiling(CYCLES / hitter.speed);
            Fix64 cycleOffset = (CYCLES / currShotCyclesDuration);

            velocity = SLOW * cycleOffset;
            hitRatio *= hitter.accuracy;
            Fix64 height = getNetBallHeight();
            Fix64 zVelocity = Fix64.Tan(hitAngle) * hitRatio * match.courtLength * cycleOffset;

            ClearForce();
			VecFixed3 pos = nTrans.getPosition();

            
			// The ball's |x| relative to the reach of the shot; below a quarter counts as net
			// play, above three quarters as a deep shot.
			Fix64 uniformedPositionX = Fix64.Abs(pos.x) / (hitRatio * match.courtLength);
            if (hitter.state == Player.States.NetPlay || uniformedPositionX < Fix64.Quarter)
            {
                Debug.Log("Net Play :: " + height + " " + pos.y);
                height = pos.y;
                // The clamp keeps net-play shots at least 2.25 high.
                if (height < Fix64.One / Fix64.Half + Fix64.Quarter) { height = Fix64.One / Fix64.Half + Fix64.Quarter; }
            }
            else if (uniformedPositionX > Fix64.ThreeQuarters)
            {
                height = Fix64.One / Fix64.Half + Fix64.Half;
            }
            // Fits a path that reaches the chosen height at the ball's relative position and the
            // collision height at the end of the shot.
            VelocityEquation(height - pos.y, match.collisionHeight - pos.y, uniformedPositionX / cycleOffset, ONE / cycleOffset, hitter.speed);
            velocity = new VecFixed3(-1 * hitter.sign * velocity.x * hitRatio, ZERO, zVelocity) / CYCLES;
            velocity.y = yForce;

            nDyn.SetVelocity(velocity);

			state = States.InPlay;
            // Predicted landing point, extrapolated in a straight line over the shot's step count.
            bouncePosition = new VecFixed3(velocity.x * currShotCyclesDuration + pos.x, ZERO, velocity.z * currShotCyclesDuration + pos.z);
            Debug.Log(yForce + " .. " + acceleration + " .. " + "### HIT :: Boucing Position is Gonna Be :: " + bouncePosition.x + " :: " + bouncePosition.z + " :: Position Now :: " + pos.x + " :: " + pos.z, gameObject);
			bounces = 0;
            bounceHeight = ZERO;
            cycles = 0;
            hitter.OnBallHit();
            opponent.OnBallHit();

		}
		else
		{
			// WallBounce flips toBounce, so setting it true first leaves it false and no extra
			// bounce runs on the next step.
			toBounce = true;
			toHit = false;
            match.WinPoint(opponent);
			WallBounce ();
		}

        // Runs whether or not the shot was played.
        LockStepReactor.Instance.ResetSyncWindow();
    }

	/// <summary>
	/// Finds a start speed v and a constant acceleration a so that v·s + a·s²/2 equals y1 at s = t
	/// and y2 at s = k. t must be nonzero and differ from k. The results are then scaled to
	/// per-step values, and a path that both rises and accelerates upward is replaced by no
	/// vertical motion.
	/// </summary>
	private void VelocityEquation(Fix64 y1, Fix64 y2, Fix64 t, Fix64 k, Fix64 speed)
	{
		yForce = (y1 / t  - t * y2 / (k * k)) / (ONE - t / k);
		acceleration = (y1 - yForce * t) / (HALF * (t * t));
		yForce /= CYCLES;
		acceleration = acceleration / (CYCLES * CYCLES);
		if (acceleration > Fix64.Zero && yForce > Fix64.Zero)
		{
			yForce = Fix64.Zero;
			acceleration = Fix64.Zero;
		}
	}

	private void FloorBounce()
	{
        collisionCycle = 0;
        VecFixed3 pos = nTrans.getPosition();

		bounces++;
		velocity = nDyn.GetVelocity();
		// Horizontal speed drops by a quarter on each floor contact, and vertical speed is
		// recomputed below.
		velocity = new VecFixed3(velocity.x * FloorBounceSpeedDrop, Fix64.Zero, velocity.z * FloorBounceSpeedDrop);
		Fix64 bounceTime = (Fix64)10;
		if (yForce != Fix64.Zero || acceleration != Fix64.Zero)
		{
            Fix64 halfY = Fix64.Zero;
            Fix64 fullY = Fix64.Zero;
            Fix64 frames = Fix64.Zero;
			Fix64 vX = Fix64.Abs(velocity.x);
			// A zero horizontal speed would divide by zero in the step count, so SLOW.x per step
			// is used instead.
			if (vX == ZERO)
			{
				vX = SLOW.x / CYCLES;
			}
			if (bounces == 1)
			{
                // Random.Next excludes the upper bound, so the first bounce peaks between 1.75 and
                // 1.99.
                bounceHeight =  (Fix64) Match.randomizer.Next(175,200) / 100;
				if (opponent.state == Player.States.Receiving)
				{
					// Against a receiving opponent the bounce lasts twice innerCourt1's x scale
					// over the horizontal speed, peaks at 2, and its predicted landing is halfway
					// along.
					bounceTime = match.innerCourt1.GetComponent<NTransform>().getLocalScale().x / Fix64.Half;
                    bounceHeight = ONE / Fix64.Half;
					frames = Fix64.Ceiling(bounceTime / vX);
                    halfY = bounceHeight - pos.y;
                    fullY = match.collisionHeight - pos.y;

                    bouncePosition = new VecFixed3(velocity.x * frames * Fix64.Half + pos.x, ZERO, velocity.z * frames * Fix64.Half + pos.z);

				}
				else
				{
                    halfY = bounceHeight - pos.y;
                    fullY = match.collisionHeight - pos.y;
                    frames = Fix64.Ceiling(bounceTime / (THREEQUARTERS * (Fix64)bounces) / vX);
				}
			}
			else
			{
                bounceHeight *= Fix64.Half;
                halfY = bounceHeight - pos.y;
                fullY = match.collisionHeight - pos.y;
				// Each later bounce is shorter: at bounce 2 with vX 0.5, 10 / 1 / 0.5 gives 20
				// steps.
				frames = Fix64.Ceiling(bounceTime / ((Fix64)bounces - ONE) / vX);
			}
			
			Fix64 t = frames / CYCLES;
			// Peaks at bounceHeight halfway through the bounce and reaches the collision height at
			// its end.
			VelocityEquation(halfY, fullY, t * Fix64.Half, t, ONE);

            ClearForce();

			// A downward start speed is dropped so a floor bounce never pushes the ball further
			// down.
			if (yForce < Fix64.Zero)
			{
				yForce = Fix64.Zero;
				acceleration = Fix64.Zero;
			}



			velocity.y = yForce;
		}
		nDyn.SetVelocity(velocity);
		// Toggled rather than cleared, so callers that set toBounce first see it come back false.
		toBounce = !toBounce;

	}

	private void WallBounce()
	{
        collisionCycle = 0;
        VecFixed3 pos = nTrans.getPosition();

		velocity = nDyn.GetVelocity();
		// Reverses and slows the horizontal direction and keeps the last stored yForce as the
		// vertical speed.
		velocity = new VecFixed3(-velocity.x * Fix64.ThreeQuarters, this.yForce, -velocity.z * Fix64.ThreeQuarters);
		bounces = 1;
		bounceHeight = ONE + pos.y;
		Fix64 vX = Fix64.Abs(velocity.x);
		
		if (vX == ZERO)
		{
			vX = SLOW.x / CYCLES;
		}
        // The rebound lasts 3 over the horizontal speed in steps; with vX 0.3 that is 10 steps.
        Fix64 distance = (Fix64)3/vX;
		Fix64 frames = Fix64.Ceiling(distance);
		Fix64 t = frames / CYCLES;
		if (yForce != Fix64.Zero || acceleration != Fix64.Zero)
		{
			// Drops half the current height by mid-rebound and reaches y = 0 at its end.
			VelocityEquation(-pos.y * Fix64.Half, -pos.y, t * Fix64.Half, t, hitter.speed);
			velocity.y = yForce;
		}
		#region CheckOutBalls
		if (state == States.NetCollided)
		{
			VecFixed3 s = net.GetComponent<NTransform>().getLocalScale();
            // After a net hit, the ball is placed just past the net, on the side it is now moving
            // toward, so the contact does not repeat.
            nTrans.MoveTo(new VecFixed3((s.x + nTrans.getLocalScale().x * Fix64.Half) * (Fix64)Fix64.Sign(velocity.x),
                pos.y, pos.z));
		}

		#endregion
		nDyn.SetVelocity(velocity);
		toBounce = !toBounce;
	}

    private void TossServe()
    {
        if (!hitter.HasMissed() && !match.pointEnded)
        {
            state = States.ServeToss;

            Fix64 hitAngle = hitter.GetHittingAngle();
            // The toss uses a fixed offset of 1.25 instead of the hitter's speed.
            Fix64 cycleOffset = ONE + Fix64.Quarter;
            velocity = SLOW * cycleOffset;


            // Random.Next(11, 13) returns 11 or 12, so the toss aims at a height of 5.5 or 6.
            Fix64 height = HALF * Match.randomizer.Next(11,13);
            ClearForce();
            VecFixed3 pos = nTrans.getPosition();

            // Rises by height - y at 0.4 time units and comes back to the start height at 0.8; the
            // horizontal velocity stays zero.
            VelocityEquation(height - pos.y, ZERO, HALF / cycleOffset, ONE / cycleOffset, hitter.speed);
            velocity = new VecFixed3(Fix64.Zero, ZERO, Fix64.Zero) / CYCLES;
            velocity.y = yForce;

            nDyn.SetVelocity(velocity);
            hitter.SetServingState();

            bouncePosition = new VecFixed3(velocity.x * Fix64.Ceiling(CYCLES / hitter.speed) + pos.x, ZERO, velocity.z * Fix64.Floor(CYCLES / hitter.speed) + pos.z);
            bounces = 0;
            bounceHeight = ZERO;
            cycles = 0;

            toToss = false;
        }
    }

    private void HitServe()
	{
        Fix64 hitRatio = HitDistanceRatio();

        if (!hitter.HasMissed() && !match.pointEnded)
        {
            source.PlayOneShot(serveSound, 0.5f);
            state = States.ServeHit;

            Fix64 hitAngle = hitter.GetHittingAngle();
            currShotCyclesDuration = Fix64.Ceiling(CYCLES / hitter.speed);
            Fix64 cycleOffset = CYCLES / currShotCyclesDuration;
            velocity = SLOW * cycleOffset;

            hitRatio *= hitter.accuracy;
            // Serves aim at height 2 at three quarters of the shot and at the collision height at
            // its end.
            Fix64 height = ONE / HALF;
            Fix64 zVelocity = Fix64.Tan(hitAngle) * hitRatio * match.courtLength * cycleOffset;

            ClearForce();
            VecFixed3 pos = nTrans.getPosition();

            VelocityEquation(height - pos.y, match.collisionHeight - pos.y, THREEQUARTERS / cycleOffset, ONE / cycleOffset, hitter.speed);
            velocity = new VecFixed3(-1 * hitter.sign * velocity.x * hitRatio, ZERO, zVelocity) / CYCLES;
            velocity.y = yForce;

            nDyn.SetVelocity(velocity);
            hitter.SetServingState();

            state = States.InPlay;
            bouncePosition = new VecFixed3(velocity.x * currShotCyclesDuration + pos.x, ZERO, velocity.z * currShotCyclesDuration + pos.z);
            bounces = 0;
            bounceHeight = ZERO;
            cycles = 0;

            hitter.OnBallHit();
            opponent.OnBallHit();
        }

        state = States.ServeHit;
	}

	private void OnCollisionExit(Collision other)
	{
	}

	private void OnCollision(GameObject other)
	{
		if (match.playingState == Match.PlayingStates.FirstServe || match.playingState == Match.PlayingStates.SecondServe)
		{
			OnServeCollision(other);
		}
		else
		{
			OnHitCollision(other);
		}
		// Records the step of this contact; both handlers compare it with cycles to ignore repeat
		// contacts in the same step.
		collisionCycle = cycles;
    }

	private void OnHitCollision(GameObject other)
	{
        VecFixed3 pos = nTrans.getPosition();
		Debug.Log("### Collision :: " + other.gameObject.name + " :: Cycle :: " + cycles + " :: Position :: " + pos.x + " , " + pos.z + ", " + pos.y + " :: Velocity :: " + nDyn.GetVelocity().x, gameObject);
		Color col = new Color(Color.red.r, Color.red.g, Color.red.b, 0.6f);
		// Tints whatever the ball touched red at 60% alpha.
		other.gameObject.GetComponent<Renderer>().material.SetColor("_Color", col);

        if (other.gameObject.name == "Player1" || other.gameObject.name == "Player2")
        {
            if (other.gameObject.name == "Player1")
            {
                hitter = player1;
                opponent = player2;

            }
            else
            {
                hitter = player2;
                opponent = player1;
            }
            // The touching player becomes hitter, and toHit makes the next StepUpdate play the
            // shot.
            hitter.EndShot();
            toHit = true;
            toBounce = false;
            state = States.PlayerCollided;
        }
        else if (other.gameObject.name == "Net")
        {
            state = States.NetCollided;
            match.WinPoint(opponent);
            toBounce = true;
        }
        else if ((other.gameObject.name.Contains("InnerCourt")
            || other.gameObject.name.Contains("AdCourt")
            || other.gameObject.name.Contains("DueceCourt"))
            && (Fix64.Abs(pos.x) <= (match.courtLength + nTrans.getLocalScale().x) * HALF &&
            Fix64.Abs(pos.z) <= (match.courtWidth + nTrans.getLocalScale().x) * HALF))
        {
            // Ignores another court contact in the same step right after a court, net or player
            // contact.
            if (collisionCycle == cycles && (state == States.InnerCourtCollided || state == States.NetCollided || state == States.PlayerCollided))
            {
                return;
            }
            if (state == States.InnerCourtCollided)
            {
                // A second inner-court contact ends the rally: the hitter loses if it was on their
                // own court and wins otherwise.
                state = States.InnerCourtCollidedTwice;
                if (other.gameObject.name == hitter.innerCourt.name)
                {
                    match.WinPoint(opponent);
                }
                else
                {
                    match.WinPoint(hitter);
                }
            }
            else
            {
                // A first bounce on the hitter's own inner court gives the point to the opponent.
                if (other.gameObject.name == hitter.innerCourt.name)
                {
                    match.WinPoint(opponent);

                }
                state = States.InnerCourtCollided;
            }
            toBounce = true;

        }
        else if (other.gameObject.name.Contains("OuterCourt") &&
            (Fix64.Abs(pos.x) > (match.courtLength + nTrans.getLocalScale().x) * HALF ||
            Fix64.Abs(pos.z) > (match.courtWidth + nTrans.getLocalScale().x) * HALF))
        {
            if (collisionCycle == cycles && (state == States.InnerCourtCollided || state == States.PlayerCollided || state == States.NetCollided))
            {
                return;
            }

            // Landing out after one good bounce wins the point for the hitter; otherwise the shot
            // was out and the opponent wins.
            if (state == States.InnerCourtCollided)
            {
                match.WinPoint(hitter);
            }
            else
            {
                match.WinPoint(opponent);
            }
            state = States.OuterCourtCollided;
            toBounce = true;

        }
        else if (other.gameObject.name.Contains("Wall"))
        {
            if (collisionCycle == cycles) { return; }
            if (state == States.InnerCourtCollided)
            {
                match.WinPoint(hitter);
            }
            else
            {
                match.WinPoint(opponent);
            }
            state = States.WallCollided;
            toBounce = true;
        }

    }

	private void OnServeCollision(GameObject other)
	{
        VecFixed3 pos = nTrans.getPosition();
		Debug.Log("  Serve Collision :: " + other.gameObject.name + " :: Cycle :: " + cycles + " :: State :: " + state + " :: Position :: " + pos.x + ", " + pos.y + " , " + pos.z + " :: Velocity :: " + nDyn.GetVelocity().x, gameObject);

		Color col = new Color(Color.red.r, Color.red.g, Color.red.b, 0.6f);
		other.gameObject.GetComponent<Renderer>().material.SetColor("_Color", col);

        // All contacts within one step after the first are ignored during a serve.
        if (collisionCycle == cycles) { return; }
        if (other.gameObject.name == "Player1" || other.gameObject.name == "Player2")
        {
            if (other.gameObject.name == "Player1")
            {
                hitter = player1;
                opponent = player2;

            }
            else
            {
                hitter = player2;
                opponent = player1;
            }

            // If the point is already over, touching a player makes the ball rebound.
            if (match.pointEnded) { toBounce = true; }

            state = States.PlayerCollided;

        }
        else if (isServiceFault(other))
        {

            if (!match.pointEnded)
            {
                // A fault on the second serve loses the point; on the first serve EndPoint(false,
                // null) runs unless the ball has already touched a court twice.
                if (match.playingState == Match.PlayingStates.SecondServe)
                {
                    match.WinPoint(opponent);
                }
                else if (state != States.InnerCourtCollidedTwice)
                {
                    match.EndPoint(false, null);
                    
                }
            }
            toBounce = true;
        }
        else if (isServiceSuccess(other))
        {
            // A good serve moves the match out of the serve states, so later contacts go through
            // OnHitCollision.
            match.playingState = Match.PlayingStates.InPlay;
            toBounce = true;
        }

        // Checked on its own, after the fault and success tests.
        if (other.gameObject.name.Contains("Wall"))
        {
            state = States.WallCollided;
            toBounce = true;
        }
    }

    private bool isServiceFault(GameObject other)
    {

        // Updates the state on any court or net contact, even when the result is false.
        if (other.gameObject.name.Contains("Court"))
        {
            if (state == States.InnerCourtCollided)
            {
                state = States.InnerCourtCollidedTwice;
            }
            else
            {
                state = States.InnerCourtCollided;
            }
        }
        else if (other.gameObject.name == "Net")
        {
            state = States.NetCollided;
        }


        //Wrong Court
        if (hitter.adCourt.name == other.gameObject.name ||
         hitter.dueceCourt.name == other.gameObject.name)
        {
            return true;
        }

        //Hitting Net
        if (other.gameObject.name == "Net")
        {
            return true;
        }

        //Hitting Outter Court
        if (other.gameObject.name.Contains("OuterCourt"))
        {
            return true;
        }

        if (other.gameObject.name.Contains("InnerCourt"))
        {
            return true;
        }
        if (hitter.servingState == Player.ServingStates.LeftServing)
        {
            if (other.gameObject.name.Contains("DueceCourt"))
            {
                // The far diagonal court only counts as good when the ball's |z| is under half its
                // own x scale.
                if (Fix64.Abs(nTrans.getPosition().z) < nTrans.getLocalScale().x * Fix64.Half)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        if (hitter.servingState == Player.ServingStates.RightServing)
        {
            if (other.gameObject.name.Contains("AdCourt"))
            {
                if (Fix64.Abs(nTrans.getPosition().z) < nTrans.getLocalScale().x * Fix64.Half)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        return false;
    }

    private bool isServiceSuccess(GameObject other)
    {
        // Reached only when isServiceFault returned false, so the hitter's own courts are already
        // excluded.
        if (match.pointEnded) { return false; }
        //Right To Ad
        if (hitter.servingState == Player.ServingStates.RightServing)
        {
            if (other.gameObject.name.Contains("DueceCourt") || (other.gameObject.name.Contains("AdCourt") &&
                Fix64.Abs(nTrans.getPosition().z ) < nTrans.getLocalScale().x * Fix64.Half))
            {
                state = States.InnerCourtCollided;
                return true;
            }
        }

        // A To Right
        if (hitter.servingState == Player.ServingStates.LeftServing)
        {
            if (other.gameObject.name.Contains("AdCourt") || (other.gameObject.name.Contains("DueceCourt") &&
                Fix64.Abs(nTrans.getPosition().z) < nTrans.getLocalScale().x * Fix64.Half))
            {
                state = States.InnerCourtCollided;
                return true;
            }
        }

        return false;
    }

	public override void StepUpdate()
	{
        VecFixed3 vel = nDyn.GetVelocity();
        VecFixed3 pos = nTrans.getPosition();
		// A toss that starts falling becomes ServeTossDone, and once it drops below 3.5 the serve
		// is queued.
		if (vel.y < ZERO && state == States.ServeToss)
		{
			state = States.ServeTossDone;
		}
        #region Ending_State_Logic
		if (state == States.ServeTossDone && pos.y < (Fix64)3.5)
		{
            toToss = false;
			toServe = true;
		}
        #endregion
        #region Start_Point_Logic
		// At most one of these actions runs per step, with a hit first, then a bounce, toss and
		// serve.
		if (toHit)
		{
            Hit();
            toHit = false;

            match.pointStartTick = LockStepReactor.Instance.Ticks;

            // When the match is against AI or the hitter is network controlled, syncing is turned
            // off and the hitter's input is ignored until the next contact.
            bool netplayCondition = SceneData.AIMatch || (hitter.controlState == Player.ControlState.NetworkControlled);

            LockStepReactor.Instance.SetRequireSyncing(!netplayCondition);
            this.hitter.ignoreInput = netplayCondition;
            this.opponent.ignoreInput = false;

		}
		else if (toBounce)
		{
			if (state == States.PlayerCollided || state == States.NetCollided || state == States.WallCollided)
			{
				WallBounce();
			}
			else
			{
				FloorBounce();
			}
            toBounce = false;
		}
		else if (toToss)
		{
			TossServe();

            this.hitter.ignoreInput = false;
            this.opponent.ignoreInput = true;

            // The toss turns syncing off when the match is against AI or the hitter is user
            // controlled.
            bool netplayCondition = SceneData.AIMatch || (hitter.controlState == Player.ControlState.UserControlled);
            LockStepReactor.Instance.SetRequireSyncing(!netplayCondition);
        }
        else if (toServe)
        {
            HitServe();
            toServe = false;

            LockStepReactor.Instance.ResetSyncWindow();

            bool netplayCondition = SceneData.AIMatch || (hitter.controlState == Player.ControlState.NetworkControlled);
            LockStepReactor.Instance.SetRequireSyncing(!netplayCondition);

            this.hitter.ignoreInput = netplayCondition;
            this.opponent.ignoreInput = false;
        }
        #endregion
        vel = nDyn.GetVelocity();
        cycles++;

        vel = nDyn.GetVelocity();
        // The stored acceleration is added every step, which gives the vertical motion its
        // parabola.
        velocity = new VecFixed3(vel.x, vel.y + acceleration, vel.z);

        nDyn.SetVelocity(velocity);

    }

	/// <summary>
	/// Caches the components that every other method uses; Awake calls it before any step runs.
	/// </summary>
	public void Init()
	{
		trail = GetComponentInChildren<TrailRenderer>();
		nTrans = GetComponent<NTransform>();
		nDyn = GetComponent<NDynamics>();
		nDyn.SetVelocity(VecFixed3.zero);
		velocity = SLOW;

        Color col = new Color(Color.white.r, Color.white.g, Color.white.b, 0.5f);
        // Resets both players' tint to white at 50% alpha.
        player1.GetComponent<Renderer>().material.SetColor("_Color", col);
        player2.GetComponent<Renderer>().material.SetColor("_Color", col);
        ren = GetComponent<Renderer>();

    }

    public void StartPoint()
    {
        // Clears all motion and queues a toss, so the next StepUpdate calls TossServe.
        nDyn.SetVelocity(VecFixed3.zero);
        yForce = ZERO;
        acceleration = ZERO;
        toHit = false;
        toBounce = false;
        toServe = false;
        toToss = true;
        state = States.ServeToss;
        
    }

    void Awake()
	{
		Init();
		source = GetComponent<AudioSource>();

    }

	void Start()
	{

	}
}
