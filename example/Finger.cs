// Part of the host: the local user's finger. It swipes toward the net whenever the local player
// must act: a toss, a serve, or a ball coming at them. The swipe is the setting TENNIS_SWIPE.
using System;
using System.Linq;
using FixMath.NET;
using UnityEngine;

public class Finger : MonoBehaviour
{
    private const int SwipeFrames = 5;
    private const int Pause = 10;
    private static readonly Fix64 Reach = 8;

    public TennisBall ball;
    public Player[] players;
    public Vector2 swipe;
    private int frame = -1;
    private int cooldown;
    private float direction;

    void Update()
    {
        Input.touches = new Touch[0];
        Player me = players.FirstOrDefault(p => p.controlState == Player.ControlState.UserControlled && p.gameObject.activeSelf);
        if (me == null) return;
        if (frame < 0)
        {
            if (cooldown > 0) { cooldown--; return; }
            if (!MustAct(me)) return;
            frame = 0;
            direction = CrossCourt(me);
        }
        float done = (float)frame / SwipeFrames;
        TouchPhase phase = frame == 0 ? TouchPhase.Began : frame == SwipeFrames ? TouchPhase.Ended : TouchPhase.Moved;
        Input.touches = new[] { new Touch { phase = phase, position = new Vector2(400 + direction * swipe.x * done, 100 + swipe.y * done) } };
        if (frame == SwipeFrames) { frame = -1; cooldown = Pause; }
        else frame++;
    }

    /// <summary>Across the court, away from the side the player stands on; the slave's view is mirrored.</summary>
    private float CrossCourt(Player me)
    {
        float side = me.GetComponent<NTransform>().getPosition().z < Fix64.Zero ? 1 : -1;
        return me.isMaster ? side : -side;
    }

    private bool MustAct(Player me)
    {
        if (ball.match.pointEnded || !ball.gameObject.activeSelf) return false;
        if (ball.hitter == me && (ball.toToss || ball.state == TennisBall.States.ServeToss || ball.state == TennisBall.States.ServeTossDone)) return true;
        VecFixed3 position = ball.GetComponent<NTransform>().getPosition();
        VecFixed3 player = me.GetComponent<NTransform>().getPosition();
        Fix64 velocity = ball.GetComponent<NDynamics>().GetVelocity().x;
        return Fix64.Sign(velocity) == Fix64.Sign(player.x) && Fix64.Abs(position.x - player.x) < Reach;
    }
}
