using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The saved game: named counts such as "coins" and the time the coins ran out, kept in a file
/// under Application.persistentDataPath, one "name=value" a line.
/// </summary>
public class Gartebex
{
	public static GenericItems genericItems = new GenericItems();

	private static string SavePath
	{
		get { return Path.Combine(Application.persistentDataPath, "savegame.txt"); }
	}

	public static void SaveGame(Action callback)
	{
		File.WriteAllLines(SavePath, genericItems.ToLines());
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// A player with no saved game starts with none of anything.
	/// </summary>
	public static void LoadGame(Action callback)
	{
		genericItems = new GenericItems();
		if (File.Exists(SavePath))
		{
			genericItems.FromLines(File.ReadAllLines(SavePath));
		}
		callback();
	}
}

public class GenericItems
{
	private const string OutOfCoinsTime = "outOfCoinsTime";
	private readonly Dictionary<string, string> items = new Dictionary<string, string>();

	/// <summary>
	/// A new saved game starts its refill clock now; a loaded one keeps its own.
	/// </summary>
	public GenericItems()
	{
		SetOutOfCoinsTime(DateTime.Now);
	}

	public int GetItem(string name)
	{
		string value;
		return items.TryGetValue(name, out value) ? int.Parse(value, CultureInfo.InvariantCulture) : 0;
	}

	public void SetItem(string name, int value)
	{
		items[name] = value.ToString(CultureInfo.InvariantCulture);
	}

	public DateTime GetOutOfCoinsTime()
	{
		return DateTime.Parse(items[OutOfCoinsTime], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
	}

	public void SetOutOfCoinsTime(DateTime time)
	{
		items[OutOfCoinsTime] = time.ToString("o", CultureInfo.InvariantCulture);
	}

	internal IEnumerable<string> ToLines()
	{
		foreach (KeyValuePair<string, string> item in items)
		{
			yield return item.Key + "=" + item.Value;
		}
	}

	internal void FromLines(string[] lines)
	{
		foreach (string line in lines)
		{
			int split = line.IndexOf('=');
			if (split > 0)
			{
				items[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
			}
		}
	}
}
