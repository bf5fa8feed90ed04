/*
 * Serializable pair of two strings, x and y, set together.
 */
using System;

[Serializable]
public struct StringPair
{
	public string x;
	public string y;
	public StringPair(string x, string y)
	{
		this.x = x;
		this.y = y;
	}
}
