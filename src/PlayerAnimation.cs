/*
 * Maps the Player's current motion state onto Animator clips and applies temporary height and
 * depth offsets to this object's position for some clips. Start caches the Animator and each
 * clip's average speed. Animate, called from outside this class, compares player.currentMotion
 * with animState, the last state this script chose. lastZIncrease and lastYIncrease remember the
 * offset currently applied, so each new offset first subtracts the old one. Idle motions return
 * strokes, looks and loses to idle once their clip has advanced far enough, and switch to a win
 * clip when the opponent's animState is a lose state.
 */
using UnityEngine;
using System.Collections;

public class PlayerAnimation : MonoBehaviour
{
	private Animator animator;
	public Player player;
	/// <summary>
	/// Last state chosen by Animate; the guards below use it to avoid replaying a clip, and the
	/// opponent's Animate reads it to decide whether to play its win clip.
	/// </summary>
	public States animState;
	private Vector3 cachedPos;
	/// <summary>
	/// Z offset this script has currently added to the position; subtracting it before adding a new
	/// one keeps only one offset applied. Example: with z at 10 and sign 1, a forehand sets it to
	/// -1.25, giving 8.75, and returning to idle subtracts it to restore 10.
	/// </summary>
	private float lastZIncrease;
	private float lastYIncrease;

	/// <summary>
	/// Clip name mapped to that clip's averageSpeed, filled in Start.
	/// </summary>
	private Hashtable animationsSpeed = new Hashtable();

	private float basicBallSpeed;

	public enum States
	{
		Idle, Serve, Forehand, Backhand, ForehandRun, BackhandRun, IdleToForehand, IdleToBackhand, ForehandToIdle, BackhandToIdle, Toss, Hit,
	 	LeftLook, RightLook, LeftLose, RightLose, Win
	}

	public void Start()
	{
		animator = GetComponent<Animator>();
		AnimationClip[] animations = animator.GetComponent<Animator>().runtimeAnimatorController.animationClips;

		foreach (AnimationClip anim in animations)
		{
			animationsSpeed[anim.name] = anim.averageSpeed;
		}
		// Ball speed per cycle: the x component of TennisBall.SLOW divided by TennisBall.CYCLES.
		basicBallSpeed = (float)(TennisBall.SLOW.x/TennisBall.CYCLES);

	}

	/// <summary>
	/// Only one branch of the first if/else chain runs per call; the idle block and the
	/// IdleNoDirection block after it are separate checks that run in the same call. Position edits
	/// go through cachedPos, which is read fresh on each call.
	/// </summary>
	public void Animate()
	{

		cachedPos = GetComponent<Transform>().position;

		// The animState guard keeps the toss clip from restarting on every call while the motion
		// stays Toss.
		if (player.currentMotion == Player.MotionState.Toss && animState != States.Toss)
		{
			cachedPos.z -= lastZIncrease;
			// The cast truncates sign to an int, whose sign picks the direction of the 0.3 shift;
			// sign 1 moves z by -0.3.
			lastZIncrease = (int)player.sign * -0.3f;
			cachedPos.z += lastZIncrease;
			cachedPos.y -= lastYIncrease;
			lastYIncrease = 0;
			cachedPos.y += lastYIncrease;
			GetComponent<Transform>().position = cachedPos;
			animator.Play("toss2");
			animState = States.Toss;


		}
		else if (player.currentMotion == Player.MotionState.Serve && animState == States.Toss)
		{
			// Serve is entered only directly from Toss, and it raises the model by 0.5 until a
			// later branch clears lastYIncrease.
			cachedPos.y -= lastYIncrease;
			lastYIncrease = 0.5f;
			cachedPos.y += lastYIncrease;
			GetComponent<Transform>().position = cachedPos;
			animator.Play("serve2");
			animState = States.Serve;
		}
		else if (player.currentMotion == Player.MotionState.Right)
		{
			cachedPos.y -= lastYIncrease;
			lastYIncrease = 0;
			cachedPos.y += lastYIncrease;
			// While a stroke or lose clip plays, the run is deferred. Once normalizedTime reaches
			// 1 (one full pass), only animState changes, so the next call sees an interruptible
			// state and takes the else branch that plays the run clip. The cleared y offset is
			// written only when that happens.
			if (UninterruptableAnimation())
			{
				if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
				{
					cachedPos.z -= lastZIncrease;
					lastZIncrease = 0;

					GetComponent<Transform>().position = cachedPos;

					animState = States.ForehandRun;
				}
			}
			else
			{

				cachedPos.z -= lastZIncrease;
				lastZIncrease = 0;

				GetComponent<Transform>().position = cachedPos;

				animator.Play("forehand_run2");
				animState = States.ForehandRun;
			}
		}
		else if (player.currentMotion == Player.MotionState.RightBack)
		{
			// Same handling as Right, but with the backward run clip; it still records
			// ForehandRun.
			cachedPos.y -= lastYIncrease;
			lastYIncrease = 0;
			cachedPos.y += lastYIncrease;
			if (UninterruptableAnimation())
			{
				if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
				{
					cachedPos.z -= lastZIncrease;
					lastZIncrease = 0;

					GetComponent<Transform>().position = cachedPos;

					animState = States.ForehandRun;
				}
			}
			else
			{

				cachedPos.z -= lastZIncrease;
				lastZIncrease = 0;

				GetComponent<Transform>().position = cachedPos;

				animator.Play("forehand_run_back2");
				animState = States.ForehandRun;
			}
		}
		else if (player.currentMotion == Player.MotionState.Left)
		{
			// Left-hand counterpart of Right, recording BackhandRun.
			cachedPos.y -= lastYIncrease;
			lastYIncrease = 0;
			cachedPos.y += lastYIncrease;
			if (UninterruptableAnimation())
			{
				if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
				{
					cachedPos.z -= lastZIncrease;
					lastZIncrease = 0;
					GetComponent<Transform>().position = cachedPos;
					animState = States.BackhandRun;
				}
			}
			else
			{

				cachedPos.z -= lastZIncrease;
				lastZIncrease = 0;

				GetComponent<Transform>().position = cachedPos;

				animator.Play("backhand_run2");
				animState = States.BackhandRun;
			}
		}
		else if (player.currentMotion == Player.MotionState.LeftBack)
		{
			// Backward version of Left, also recording BackhandRun.
			cachedPos.y -= lastYIncrease;
			lastYIncrease = 0;
			cachedPos.y += lastYIncrease;
			if (UninterruptableAnimation())
			{
				if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
				{
					cachedPos.z -= lastZIncrease; 

					lastZIncrease = 0;
					GetComponent<Transform>().position = cachedPos;
					animState = States.BackhandRun;
				}
			}
			else
			{

				cachedPos.z -= lastZIncrease;
				lastZIncrease = 0;

				GetComponent<Transform>().position = cachedPos;

				animator.Play("backhand_run_back2");
				animState = States.BackhandRun;
			}
		}
		else if (player.currentMotion == Player.MotionState.Forehand && animState != States.Forehand)
		{
			cachedPos.y -= lastYIncrease;
			lastYIncrease = 0;
			cachedPos.y += lastYIncrease;
			cachedPos.z -= lastZIncrease;
			// Forehand shifts z by 1.25 opposite to the sign; the backhand below uses the same
			// distance in the other direction.
			lastZIncrease = (int)player.sign * -1.25f;
			cachedPos.z += lastZIncrease;

			GetComponent<Transform>().position = cachedPos;
			// With speed fixed at 1, ForehandSpeed is set equal to the BasicForehandSpeed Animator
			// parameter.
			float speed = 1f;
			float BasicForehandSpeed = animator.GetFloat("BasicForehandSpeed");

			animator.SetFloat ("ForehandSpeed", BasicForehandSpeed * Mathf.Abs (speed));

			Debug.Log(name + " Animation Forehand :: " + BasicForehandSpeed + " " + Mathf.Abs ( speed )  );
			animator.Play("forehand2");
			animState = States.Forehand;


		}
		else if (player.currentMotion == Player.MotionState.Backhand && animState != States.Backhand)
		{

			cachedPos.y -= lastYIncrease;
			lastYIncrease = 0;
			cachedPos.y += lastYIncrease;
			cachedPos.z -= lastZIncrease;
			lastZIncrease = (int)player.sign * 1.25f;
			cachedPos.z += lastZIncrease;
			GetComponent<Transform>().position = cachedPos;
			float speed = 1f;

			animator.SetFloat ("BackhandSpeed", animator.GetFloat ("BasicBackhandSpeed") * Mathf.Abs (speed));

			Debug.Log (name + " Animation Backhand :: " + animator.GetFloat ("BasicBackhandSpeed") + "  " + Mathf.Abs (speed));
			animator.Play("backhand2");


			animState = States.Backhand;
		}
		else if (player.currentMotion == Player.MotionState.LeftLook && animState != States.LeftLook)
		{
			// Look and lose clips leave the position untouched; their guards stop replays while
			// the motion holds.
			animator.Play("left_look2");
			animState = States.LeftLook;
		}
		else if (player.currentMotion == Player.MotionState.RightLook && animState != States.RightLook)
		{
			animator.Play("right_look2");
			animState = States.RightLook;
		}
		else if (player.currentMotion == Player.MotionState.LeftLose && animState != States.LeftLose)
		{
			animator.Play("left_lose2");
			animState = States.LeftLose;
		}
		else if (player.currentMotion == Player.MotionState.RightLose && animState != States.RightLose)
		{
			animator.Play("right_lose2");
			animState = States.RightLose;

		}
		// This check is not part of the chain above, so it runs after whichever branch of that
		// chain ran.
		if (player.currentMotion == Player.MotionState.IdleLeft ||
		    player.currentMotion == Player.MotionState.IdleRight || player.currentMotion == Player.MotionState.Idle)
		{
			cachedPos.y -= lastYIncrease;
			lastYIncrease = 0;
			cachedPos.y += lastYIncrease;
			GetComponent<Transform>().position = cachedPos;
			if (!player.match.pointEnded)
			{
				// During a point, strokes and serve return to idle only once normalizedTime
				// reaches 1.5 and the Animator's current state is one of those clips.
				if (animState == States.Backhand || animState == States.Forehand || animState == States.Serve)
				{
					if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.5)
					{
						if (animator.GetCurrentAnimatorStateInfo(0).IsName("backhand2") || animator.GetCurrentAnimatorStateInfo(0).IsName("forehand2") || animator.GetCurrentAnimatorStateInfo(0).IsName("serve2"))
						{
							cachedPos.z -= lastZIncrease;
							lastZIncrease = 0;

							GetComponent<Transform>().position = cachedPos;

							animState = States.Idle;
							animator.Play("idle2");
						}
					}
				}
				else
				{
					if (animState == States.LeftLook || animState == States.RightLook)
					{
						// The LookSpeed Animator float is the normalizedTime threshold for ending
						// look and lose clips.
						if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= animator.GetFloat("LookSpeed"))
						{
							cachedPos.z -= lastZIncrease;
							lastZIncrease = 0;

							GetComponent<Transform>().position = cachedPos;
							animState = States.Idle;
							animator.Play("idle2");
						}
					}
					else if (animState == States.LeftLose || animState == States.RightLose)
					{
						if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= animator.GetFloat("LookSpeed"))
						{
							cachedPos.z -= lastZIncrease;
							lastZIncrease = 0;

							GetComponent<Transform>().position = cachedPos;
							animState = States.Idle;
							animator.Play("idle2");
						}
					}
					else
					{
						// When the opponent's animState is a lose state, this player plays win.
						// Because Win is then excluded, later idle calls leave the win clip
						// running instead of replaying idle.
						if (animState != States.Win)
						{
							if (player.opponent.anim.animState == States.LeftLose || player.opponent.anim.animState == States.RightLose)
							{

								animState = States.Win;
								animator.Play("win2");

							}
						}

						// Any other state snaps to idle and clears the z offset; subtracting and
						// then adding zero leaves the restored position.
						if (animState != States.Win)
						{
							cachedPos.z -= lastZIncrease;
							lastZIncrease = 0;
							cachedPos.z += lastZIncrease;

							GetComponent<Transform>().position = cachedPos;
							animState = States.Idle;
							animator.Play("idle2");
						}
					}
				}
			}
			else
			{
				// After the point ends there is no stroke case, so Backhand, Forehand and Serve
				// fall to the last branch and go to idle, or win, at once.
				if (animState == States.LeftLook || animState == States.RightLook )
				{
					if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= animator.GetFloat("LookSpeed"))
					{
						cachedPos.z -= lastZIncrease;
						lastZIncrease = 0;

						GetComponent<Transform>().position = cachedPos;
						animState = States.Idle;
						animator.Play("idle2");
					}
				}
					else if (animState == States.LeftLose || animState == States.RightLose)
					{
						if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= animator.GetFloat("LookSpeed"))
						{
							cachedPos.z -= lastZIncrease;
							lastZIncrease = 0;

							GetComponent<Transform>().position = cachedPos;
							animState = States.Idle;
							animator.Play("idle2");
						}
					}
				else
				{
					if (animState != States.Win)
					{
						if (player.opponent.anim.animState == States.LeftLose || player.opponent.anim.animState == States.RightLose)
						{
							
							animState = States.Win;
							animator.Play("win2");

						}
					}
					if (animState != States.Win)
					{
						
											cachedPos.z -= lastZIncrease; 
						
											lastZIncrease = 0;
						
						cachedPos.z += lastZIncrease;
						GetComponent<Transform>().position = cachedPos;
						animState = States.Idle;
						animator.Play("idle2");
					}
				}
			}
		}

		// Clears both offsets and plays idle2 on every call with this motion, regardless of the
		// current animState.
		if(player.currentMotion == Player.MotionState.IdleNoDirection)
		{
			cachedPos.z -= lastZIncrease;
			lastZIncrease = 0;
			cachedPos.z += lastZIncrease;

			cachedPos.y -= lastYIncrease;
			lastYIncrease = 0;
			cachedPos.y += lastYIncrease;

			GetComponent<Transform>().position = cachedPos;
			animState = States.Idle;
			animator.Play("idle2");
			}
	}

	bool UninterruptableAnimation()
	{
		// Strokes and lose clips count as uninterruptible, so run motions wait for them to finish.
		return (animState == States.Backhand || animState == States.Forehand || animState == States.RightLose || animState == States.LeftLose);
	}

}
