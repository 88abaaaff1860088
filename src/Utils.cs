/*
 * Small helpers: the UTF-8 bytes of a string, and the smaller of two ints.
 */
using System.Text;

public class Utils
{
	public static byte[] GetBytes(string text)
	{
		return Encoding.UTF8.GetBytes(text);
	}

	public static int Min(int a, int b)
	{
		return a < b ? a : b;
	}
}
