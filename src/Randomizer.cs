using FixMath.NET;

/// <summary>
/// A 64-bit linear congruential generator: the same seed gives the same numbers on every machine.
/// </summary>
public class Randomizer
{
	private ulong state;

	public Randomizer(int seed)
	{
		state = (ulong)(uint)seed;
		NextBits();
	}

	private uint NextBits()
	{
		state = state * 6364136223846793005UL + 1442695040888963407UL;
		return (uint)(state >> 32);
	}

	/// <summary>
	/// From min up to, but not including, max; min when the range is empty.
	/// </summary>
	public int Next(int min, int max)
	{
		if (max <= min)
		{
			return min;
		}
		return min + (int)(NextBits() % (uint)(max - min));
	}

	/// <summary>
	/// In [0, 1).
	/// </summary>
	public Fix64 NextFix64()
	{
		return Fix64.FromRaw(NextBits());
	}
}
