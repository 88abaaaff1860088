/*
 * Derives a player's fixed-point movement speed, shot speed and error margin from an integer
 * level. SetLevel stores the new level and reruns Start so the derived fields follow it.
 */
using UnityEngine;
using UnityEngine.UI;
using FixMath.NET;

public class PlayerLevel : MonoBehaviour
{
    public static VecFixed3 NetPlayPositioning = new VecFixed3(65, 75, 0);
    public static VecFixed3 RallyingPositioning = new VecFixed3(75, 100, 0);
    public static Fix64 NetPlayPercentage = Fix64.Quarter;

    public static Fix64 LevelSpeedUpStep = Fix64.Quarter * Fix64.Half;
    public static Fix64 BasicMovementSpeed = Fix64.ThreeQuarters;
    public static Fix64 BasicShotSpeed = Fix64.One;
    public static Fix64 BasicErrorMargin = Fix64.Quarter * Fix64.Half;

    public Fix64 movementSpeed;
    public Fix64 shotSpeed;
    public Fix64 accuracy;
    public Fix64 errorMargin;

    public int level = 1;

    void Start()
    {
        // Each level adds one eighth to the baseline, so level 2 gives 0.75 + 0.25 = 1.0.
        movementSpeed = BasicMovementSpeed + (Fix64)level * LevelSpeedUpStep;
        shotSpeed = BasicShotSpeed + (Fix64)level * LevelSpeedUpStep;
        // Margin shrinks inversely with level: level 2 halves 0.125 to 0.0625.
        errorMargin = BasicErrorMargin / (Fix64)level;
    }

    public void SetLevel(int newLevel)
    {
        this.level = newLevel;
        this.Start();
    }
}
