using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[System.Serializable]

public class UTF : MonoBehaviour { 
//Changes black text to gray while it loads so you can see it.

//First, define our private variables so we can store them and use them again.

private Text textob;
private Text[] textobs;
private bool applyUnityTextFix;

//Second, create an empty dictionary with UIText graphics as the key referencing a value of Color.
[System.NonSerialized]
public static Dictionary<Text, Color> textObjectDict = new Dictionary<Text, Color>();

//Third, on Awake, which is when things load, we're going to apply a function that makes this object not destroyed on next scene load. This is so that we can have the object work on future scenes.
public virtual void Awake () {
 DontDestroyOnLoad (gameObject);
}

public virtual void OnLevelWasLoaded () {
 //When we load a scene
 applyUnityTextFix = true; //Tell our script to flash some dark text
 // This runs before the dictionary is cleared, so the flip touches the previous scene's entries,
 // and any destroyed ones are skipped by the null check.
 TextUpdate(); //Invoke TextUpdate() so that we don't have to wait 3 seconds.
 textObjectDict.Clear(); // Then clear out the text dictionary
 textob = null; //And clear out the 2 single and array Text() values
 textobs = null;
 applyUnityTextFix = false; //For good measure we'll tell our script to stop flashing dark text
 
 textobs = FindObjectsOfType(typeof(Text)) as Text[]; // Find all the 2D versions of Text in the scene
 // Add throws on a duplicate key, which is why the dictionary is cleared first.
 foreach (Text t in textobs) textObjectDict.Add(t, t.color); // Add them to our dictionary with their nice color
 
 CancelInvoke("TextUpdate"); // Get rid of any active invokes so that things go smooth
 // The first call lands 0.05 seconds after load, then every 3 seconds.
 InvokeRepeating("TextUpdate", 0.05f, 3f);
}

public virtual void TextUpdate () {
 //Now that we've loaded, lets show our text correctly
 
 textob = null; //Clear out the single Text() from before
 // Each call flips the flag, so with the 3 second repeat the tinted and true colours alternate
 // every 3 seconds.
 applyUnityTextFix ^= true; // Makes true into false and false into true.
 
 foreach (Text t in textObjectDict.Keys) { //Step through our dictionary
  // Destroyed Text objects compare equal to null in Unity, so entries left over from a removed
  // object are skipped here.
  if (t == null || !textObjectDict.ContainsKey(t) || textObjectDict[t] == null) { } else { // Otherwise....
   if (applyUnityTextFix) { // If we want to show dark text as gray...
    // All three channels must be under 0.1 to count as dark; a dark red with a bright green
    // channel is nudged toward black instead.
    if (textObjectDict[t].r < 0.1f && textObjectDict[t].g < 0.1f && textObjectDict[t].b < 0.1f) { // If the text is dark, show it as gray.
     // A 0.01 lerp keeps the colour close to the stored one, which is always the colour captured
     // at scene load, so repeated calls never drift.
     t.color = Color.Lerp(textObjectDict[t], Color.white, 0.01f); // This moves slightly from the text's color value towards white
    } else { // If the text isnt dark, move it slightly towards black
     t.color = Color.Lerp(textObjectDict[t], Color.black, 0.01f);
    }
   } else { // Else, apply the value of the color
    t.color = textObjectDict[t];
   }
  }
 }
}
}
