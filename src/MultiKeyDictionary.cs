/*
 * A two-level dictionary: reading by the first key adds and returns an empty inner dictionary when
 * it is missing, so reads don't throw, while ContainsKey(key1, key2) checks both levels without
 * adding anything.
 */
using System.Collections.Generic;

public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
{
	public new Dictionary<T2, T3> this[T1 key]
	{
		get
		{
			if (!ContainsKey(key))
			{
				Add(key, new Dictionary<T2, T3>());
			}

			Dictionary<T2, T3> values;
			TryGetValue(key, out values);
			return values;
		}
	}

	public bool ContainsKey(T1 key1, T2 key2)
	{
		Dictionary<T2, T3> values;
		TryGetValue(key1, out values);
		if (values == null)
		{
			return false;
		}

		return values.ContainsKey(key2);
	}
}
