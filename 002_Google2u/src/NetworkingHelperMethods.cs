/*
 * Formats zero-padded numbers, player network names, minute:second times and underscore-separated
 * score stats, and splits strings with optional removal of line breaks, spaces or invalid path
 * characters. Each formatter clears its own static StringBuilder before writing and returns a new
 * string. Formatters call FillZeros while their own builder is half built, which works because the
 * padding builders are different objects. ParseNetStatName reads the name back out of a stat whose
 * name is itself a net name.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using StringBuilderExtensionMethods;

/// <summary>
/// A bunch of random helper methods.
/// </summary>
public static class NetworkingHelperMethods {

	//Helper stuff for filling a number with zeros:
	private static StringBuilder midZerosHelper = new StringBuilder (6, 6);
	private static StringBuilder highZerosHelper = new StringBuilder (6);
	//Helper stuff for creating new network names:
	private static StringBuilder netNameHelper = new StringBuilder (30);
	//Helper stuff for generate time strings
	private static StringBuilder timeHelper = new StringBuilder (7);
	//Helper stuff for creating net stats:
	private static StringBuilder netStatHelper = new StringBuilder (30);

	/// <summary>
	/// Widths up to 6 use the builder whose maximum capacity is fixed at 6 characters, and wider
	/// ones use the growable builder. AppendNonAlloc does the padding, with the width cast to uint.
	/// </summary>
	public static  string FillZeros(int digits, int inputInt){
		StringBuilder helper;

		if(digits <= 6){
			helper = midZerosHelper;
		}else{
			helper = highZerosHelper;
		}

		helper.Clear ();
		helper.AppendNonAlloc (inputInt, (uint)digits);

		return helper.ToString ();
	}


	/// <summary>
	/// jank upgrade to allow use of floats instead of ints.
	/// </summary>
	/// <returns>The zeros.</returns>
	/// <param name="digits">Digits.</param>
	/// <param name="inputFloat">Input float.</param>
	public static string FillZeros(int digits, float inputFloat){
		// Mathf.RoundToInt sends halfway values to the even integer, so 2.5 becomes 2 and 3.5
		// becomes 4.
		return FillZeros (digits, Mathf.RoundToInt(inputFloat));
	}

	/// <summary>
	/// Returns the text between the third and the last underscore.
	/// </summary>
	/// <returns>The net stat name.</returns>
	/// <param name="inputNetStat">Input net stat.</param>
	public static string ParseNetStatName(string inputNetStat){

		// For "012345678_00010_00003_Bob_000000007", the third underscore is before "Bob" and the
		// last is before the connection number, so "Bob" is returned. A name with no underscore
		// makes the two indices equal, and the result is empty.
		int lastUSIndex = inputNetStat.LastIndexOf ('_');
		int thirdUSIndex = 0;

		// The first search starts at index 1, so an underscore at index 0 is not counted.
		for (int i = 0; i < 3; i++) {
			thirdUSIndex = inputNetStat.IndexOf ('_', thirdUSIndex + 1);
		}
		if(thirdUSIndex != lastUSIndex){
			return inputNetStat.Substring (thirdUSIndex + 1, lastUSIndex - (thirdUSIndex + 1));
		}else{
			return string.Empty;
		}			
	}

	public static string GenerateNetName(string playerName, int connectionID){
		netNameHelper.Length = 0;
		netNameHelper.Append (playerName);
		netNameHelper.Append ('_');
		// Player "Bob" with ID 7 gives "Bob_" followed by the ID padded to a width of 9.
		netNameHelper.Append (FillZeros (9, connectionID));
		return netNameHelper.ToString ();
	}

	public static string FloatToTime(float inputTime){
		//just subtract 60 from the inputTime to get seconds
		int minutes = 0;
		float seconds = inputTime;

		// Whole minutes are removed by repeated subtraction. For 125.4, this leaves minutes at 2
		// and seconds at 5.4, which FillZeros rounds to 5 at width 2.
		while(seconds >= 60f){
			minutes += 1;
			seconds -= 60f;
		}

		timeHelper.Length = 0;
		timeHelper.AppendNonAlloc (minutes);
		timeHelper.Append (':');
		timeHelper.Append (FillZeros (2, seconds));

		return timeHelper.ToString ();
	}

	//Generates a net stat for sending to all the other clients.
	//PSCORE_PNOTES_PHOLDS_PNAME
	public static string GenerateNetStat(float pscore, int pnotes, int pholds, string pname){
		// The score is multiplied by 10000 before rounding, so 0.87654 becomes 8765 in a 9-wide
		// field.
		netStatHelper.Length = 0;

		netStatHelper.Append (FillZeros (9, pscore * 10000f)); //pscore
		netStatHelper.Append ('_');
		netStatHelper.Append (FillZeros (5, pnotes)); //pnotes
		netStatHelper.Append ('_');
		netStatHelper.Append (FillZeros (5, pholds)); //pholds
		netStatHelper.Append ('_');
		netStatHelper.Append (pname); //playerName
		return netStatHelper.ToString ();
	}


	public enum BreakOptions{None, NoLines, NoSpaces, NoLinesOrSpaces, WebLineBreak, PathFile}

	/// <summary>
	/// A null splitter or null input is logged and returns null, not an empty array.
	/// </summary>
	public static string[] SplitString(string splitter, string input, BreakOptions breakops){
		if (splitter == null || input == null) {
			Debug.Log ("NetworkingHelpers | SplitString() | 'splitter' and / or 'input' is null.");
			return null;
		}


		string[] splitElement = new string[]{ splitter };

		string[] returnStuff = null;

		// Escaped text such as a literal backslash followed by n is removed, along with real CR
		// and LF characters and the HTML tag <br>.
		if (breakops == BreakOptions.NoLines || breakops == BreakOptions.NoLinesOrSpaces) {
			input = input.TrimEnd (Environment.NewLine.ToCharArray ());
			input = input.Replace ("\\n", string.Empty);
			input = input.Replace ("\n", string.Empty);
			input = input.Replace ("<br>", string.Empty);
			input = input.Replace ("\\r", string.Empty);
			input = input.Replace ("\r", string.Empty);

			if (input.Length >= 1 && Convert.ToByte (input [input.Length - 1]) == 10) {
				input = input.Substring (0, input.Length - 1);
			}
		}
		// Plain spaces are removed, and so are their HTML entity and URL-encoded forms.
		if (breakops == BreakOptions.NoSpaces || breakops == BreakOptions.NoLinesOrSpaces) {
			input = input.Replace ("&nbsp;", string.Empty);
			input = input.Replace (" ", string.Empty);
			input = input.Replace ("%20", string.Empty);
		}

		// StringSplitOptions.None keeps empty entries, so splitting "a,,b" on "," gives three
		// elements.
		returnStuff = input.Split (splitElement, StringSplitOptions.None);

		if (breakops == BreakOptions.WebLineBreak && returnStuff.Length < 1) {
			returnStuff = new string[0];
			byte[] inputB = UTF8Encoding.UTF8.GetBytes (input);
			byte[] helper = new byte[0];

			for (int i = 0; i < inputB.Length; i++) {
				if (inputB [i] == 10 && i < inputB.Length - 1) {
					Array.Resize (ref returnStuff, returnStuff.Length + 1);
					returnStuff [returnStuff.Length - 1] = UTF8Encoding.UTF8.GetString (helper);
					helper = new byte[0];
				} else {
					Array.Resize (ref helper, helper.Length + 1);
					helper [helper.Length - 1] = inputB [i];
				}
			}
			Array.Resize (ref returnStuff, returnStuff.Length + 1);
			returnStuff [returnStuff.Length - 1] = UTF8Encoding.UTF8.GetString (helper);
		}

		// Trim strips invalid characters only from the ends of an element. The first element is
		// checked as a directory path and the second as a file name.
		if(breakops == BreakOptions.PathFile){
			if(returnStuff.Length >= 1){
				returnStuff[0] = returnStuff[0].Trim (Path.GetInvalidPathChars());	
			}
			if(returnStuff.Length >= 2){
				returnStuff[1] = returnStuff[1].Trim (Path.GetInvalidFileNameChars());
			}
		}

		if (returnStuff == null) {
			returnStuff = new string[0];
		}

		return returnStuff;
	}

	public static string[] SplitString(string splitter, string input){
		return SplitString (splitter, input, BreakOptions.None);
	}
}
