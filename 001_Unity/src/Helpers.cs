/*
 * Static helpers on a MonoBehaviour: scale factors that fit renderers and UI text to a target
 * size, coroutines that flash colours, slide transforms and run a sliding system-message panel,
 * plus parsing, colour-hex and web-request helpers. Static methods have no component to start
 * coroutines on, so every tween or message call takes a MonoBehaviour instance and nests its child
 * steps through instance.StartCoroutine; ShowSystemMessage drives TweenObjectX, and the tween core
 * uses CompareVectors to end its smooth mode. Overlapping system messages coordinate through three
 * static fields: an in-progress flag, a clear request raised by ClearSystemMessage, and an id
 * counter that lets a newer message take the panel from an older one.
 */
using System.Linq;

using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[Serializable]
public class Helpers : MonoBehaviour {
	/// <summary>
	/// Clear request read every frame by a running ShowSystemMessage; it is reset to false at the
	/// start of each ShowSystemMessage call and again when a message finishes.
	/// </summary>
	[NonSerialized] public static bool systemMessageClear;
	/// <summary>
	/// True while a ShowSystemMessage coroutine owns the panel; while it stays true, further calls
	/// append their text to the panel instead of starting a new slide-in.
	/// </summary>
	[NonSerialized] public static bool systemMessageInProgress;
	/// <summary>
	/// Standard .NET format string used by RGBToHex: six uppercase hex digits, zero-padded on the
	/// left.
	/// </summary>
	[NonSerialized] public static string rgbToHexFormat = "X6";
	/// <summary>
	/// Incremented by each message that takes the panel; each coroutine keeps its own copy and
	/// stops touching the panel once the counter has moved past it.
	/// </summary>
	[NonSerialized] private static int systemMessageId;

	/// <summary>
	/// Only raises a request. A running message sees it on its next frame, stops waiting, skips the
	/// slide-out and hides the panel; a call that arrives before that replaces the message instead
	/// of appending to it.
	/// </summary>
	public static void ClearSystemMessage() {
		systemMessageClear = true;
	}

	#region Object Scaling

	/// <summary>
	/// Returns the factor to multiply scale by. Constrain only shrinks, Stretch only grows, Fit
	/// does both. Example: current 4, target 2 gives 0.5 under Constrain or Fit and 1 under
	/// Stretch. The division is float division, so a currentBounds of 0 with a positive target
	/// gives Infinity rather than an exception.
	/// </summary>
	public static float ScaleMultiple(float currentBounds, float targetBounds, BoundsType boundsType) {

		if ((boundsType == BoundsType.Constrain &&
			currentBounds > targetBounds) ||
			(boundsType == BoundsType.Stretch &&
			currentBounds < targetBounds) ||
			(boundsType == BoundsType.Fit &&
			currentBounds != targetBounds))
			return targetBounds / currentBounds;
		else
			return 1;
	}

	/// <summary>
	/// Any input at or below target returns target itself, so 0.1 with target 0.25 gives 0.25. A
	/// target of zero or less is reached only when input is larger, and input then comes back
	/// unchanged.
	/// </summary>
	public static float CeilToMultiple(float input, float target) {
		if (input <= target) {

			return target;

		} else if (target <= 0) {

			return input;

		} else {

			// Only the fractional part is rounded up in steps of target; the whole part is added
			// back untouched. Example: 3.3 with target 0.25 has remainder 0.3, two subtractions
			// drive it below zero, and the result is 3 + 0.5 = 3.5.
			float baseint = Mathf.Floor(input);
			// Input is positive on this branch because it exceeds a positive target, so % 1 yields
			// its fractional part. A whole number leaves 0, the loop never runs, and the input
			// comes back as is.
			float remainder = input % 1;

			float platforms = 0;

			while (remainder > 0) {

				remainder -= target;

				++platforms;

			}

			float output = baseint + (platforms * target);
			return output;

		}

	}

	/// <summary>
	/// Like CeilToMultiple, any input at or below target returns target and not 0. An input already
	/// within float tolerance of a multiple is returned unchanged.
	/// </summary>
	public static float FloorToMultiple(float input, float target) {
		if (input <= target) {

			return target;

		} else if (target <= 0) {

			return input;

		} else if (Mathf.Approximately(input % target, 0)) {

			return input;

		} else {

			// Counts up through the multiples until one passes input, then steps back one.
			// Example: 1.1 with target 0.25 goes 0.25, 0.5, 0.75, 1.0, 1.25, stops, and returns
			// 1.0.
			float platforms = 0;
			float output = 0;

			do {

				platforms++;
				output = platforms * target;

			} while (output <= input);

			output -= target;

			return output;

		}
	}

	/// <summary>
	/// Measures the renderer's world-space bounds along X, so the object's parent scale and
	/// rotation are part of the measured size.
	/// </summary>
	public static float ScaleMultiple(Renderer currentObject, float targetBounds, BoundsType boundsType) {
		return ScaleMultiple(currentObject.bounds.size.x, targetBounds, boundsType);
	}

	public static float ScaleMultipleY(Renderer currentObject, float targetBounds, BoundsType boundsType) {
		return ScaleMultiple(currentObject.bounds.size.y, targetBounds, boundsType);
	}

	/// <summary>
	/// Sets the local X scale to initialScale before measuring, so the returned factor is relative
	/// to that scale rather than to whatever scale an earlier fit left behind. The reset stays on
	/// the object after the call.
	/// </summary>
	public static float ScaleMultiple(Renderer currentObject, float targetBounds, float initialScale, BoundsType boundsType) {
		Vector3 scale = currentObject.transform.localScale;
		scale.x = initialScale;
		currentObject.transform.localScale = scale;

		return ScaleMultiple(currentObject.bounds.size.x, targetBounds, boundsType);
	}

	public static float ScaleMultipleY(Renderer currentObject, float targetBounds, float initialScale, BoundsType boundsType) {
		Vector3 scale = currentObject.transform.localScale;
		scale.y = initialScale;
		currentObject.transform.localScale = scale;

		return ScaleMultiple(currentObject.bounds.size.y, targetBounds, boundsType);
	}

	public static float ScaleMultiple(TextMesh currentObject, float targetBounds, BoundsType boundsType) {
		// Looks up the Renderer on the text's own GameObject and measures its bounds, as the
		// Renderer overloads do.
		return ScaleMultiple(((Renderer)currentObject.GetComponent(typeof(Renderer))).bounds.size.x, targetBounds, boundsType);
	}

	public static float ScaleMultipleY(TextMesh currentObject, float targetBounds, BoundsType boundsType) {
		return ScaleMultiple(((Renderer)currentObject.GetComponent(typeof(Renderer))).bounds.size.y, targetBounds, boundsType);
	}

	public static float ScaleMultiple(TextMeshPro currentObject, float targetBounds, BoundsType boundsType) {
		return ScaleMultiple(((Renderer)currentObject.GetComponent(typeof(Renderer))).bounds.size.x, targetBounds, boundsType);
	}

	public static float ScaleMultipleY(TextMeshPro currentObject, float targetBounds, BoundsType boundsType) {
		return ScaleMultiple(((Renderer)currentObject.GetComponent(typeof(Renderer))).bounds.size.y, targetBounds, boundsType);
	}

	/// <summary>
	/// Same reset-then-measure order as the Renderer overload, applied to the TextMesh's transform.
	/// </summary>
	public static float ScaleMultiple(TextMesh currentObject, float targetBounds, float initialScale, BoundsType boundsType) {
		Vector3 scale = currentObject.transform.localScale;
		scale.x = initialScale;
		currentObject.transform.localScale = scale;

		return ScaleMultiple(((Renderer)currentObject.GetComponent(typeof(Renderer))).bounds.size.x, targetBounds, boundsType);
	}

	public static float ScaleMultipleY(TextMesh currentObject, float targetBounds, float initialScale, BoundsType boundsType) {
		Vector3 scale = currentObject.transform.localScale;
		scale.y = initialScale;
		currentObject.transform.localScale = scale;

		return ScaleMultiple(((Renderer)currentObject.GetComponent(typeof(Renderer))).bounds.size.y, targetBounds, boundsType);
	}

	public static float ScaleMultiple(TextMeshPro currentObject, float targetBounds, float initialScale, BoundsType boundsType) {
		Vector3 scale = currentObject.transform.localScale;
		scale.x = initialScale;
		currentObject.transform.localScale = scale;

		return ScaleMultiple(((Renderer)currentObject.GetComponent(typeof(Renderer))).bounds.size.x, targetBounds, boundsType);
	}

	public static float ScaleMultipleY(TextMeshPro currentObject, float targetBounds, float initialScale, BoundsType boundsType) {
		Vector3 scale = currentObject.transform.localScale;
		scale.y = initialScale;
		currentObject.transform.localScale = scale;

		return ScaleMultiple(((Renderer)currentObject.GetComponent(typeof(Renderer))).bounds.size.y, targetBounds, boundsType);
	}

	// The UI versions of objects are in terms of width and height, so the
	// methods using bounds are less useful, however we could certainly
	// scale using width/height, or scale a RectTransform for the same purpose,
	// either of which would be easily achieved with existing methods. For
	// backward compatibility we'll just use width/height.

	public static float ScaleMultiple(Text currentObject, float targetBounds, BoundsType boundsType) {
		// Uses preferredWidth, the width the text's content asks for in layout, rather than the
		// rect or renderer bounds.
		return ScaleMultiple(currentObject.preferredWidth, targetBounds, boundsType);
	}

	public static float ScaleMultipleY(Text currentObject, float targetBounds, BoundsType boundsType) {
		return ScaleMultiple(currentObject.preferredHeight, targetBounds, boundsType);
	}

	public static float ScaleMultiple(TextMeshProUGUI currentObject, float targetBounds, BoundsType boundsType) {
		return ScaleMultiple(currentObject.preferredWidth, targetBounds, boundsType);
	}

	public static float ScaleMultipleY(TextMeshProUGUI currentObject, float targetBounds, BoundsType boundsType) {
		return ScaleMultiple(currentObject.preferredHeight, targetBounds, boundsType);
	}

	// ########################################

	public static IEnumerator ShowSystemMessage(string displaystring, float showFor, float initialPos, TextMeshProUGUI sysMess, Transform sysTrans, MonoBehaviour instance) {
		// A message still running after ClearSystemMessage loses the panel here: this call starts
		// a fresh slide-in instead of appending.
		if (systemMessageInProgress && systemMessageClear)
			systemMessageInProgress = false;

		systemMessageClear = false;

		// The flag was reset just above, so this appends whenever another message is running. The
		// added line shares that message's remaining display time and its slide-out.
		if (systemMessageInProgress && !systemMessageClear) {
			sysMess.text += "\n" + displaystring;
			yield break;
		}

		systemMessageInProgress = true;
		// Takes ownership of the panel; any older coroutine sees the changed id and leaves the
		// panel alone from then on.
		int messageId = ++systemMessageId;

		sysMess.text = displaystring;

		sysTrans.gameObject.SetActive(true);

		Vector3 position = sysTrans.localPosition;
		// The panel starts 1000 units to the right of initialPos. TweenObjectX moves it by a
		// relative -1000 over 0.2 s, so it slides in and ends at initialPos.
		position.x = initialPos + 1000;
		sysTrans.localPosition = position;

		if (!systemMessageClear)
			yield return instance.StartCoroutine(TweenObjectX(sysTrans, -1000, 0.2f, instance));

		// Runs for showFor seconds of PreciseTime deltas, ending early on a clear request or when
		// a newer message takes the panel.
		while (showFor > 0 && !systemMessageClear && messageId == systemMessageId) {

			// t cycles through 0 to just under 0.5 every half second, so the text blinks between
			// white and a colour halfway to red; at t = 0.25 it is a quarter of the way to red.
			var t = PreciseTime.time % 0.5f;
			sysMess.color = UnityEngine.Color.Lerp(UnityEngine.Color.white, UnityEngine.Color.red, (float)t);

			showFor -= (float)PreciseTime.deltaTime;
			yield return null;
		}

		// A newer message has taken over the panel, so this one leaves it alone.
		if (messageId != systemMessageId)
			yield break;

		// Snaps the panel to initialPos, then the -1000 tween slides it out to the left. A clear
		// request skips the slide, and the panel simply hides.
		position = sysTrans.localPosition;
		position.x = initialPos;
		sysTrans.localPosition = position;

		if (!systemMessageClear)
			yield return instance.StartCoroutine(TweenObjectX(sysTrans, -1000, 0.2f, instance));

		// Checked again because a new message can take the panel during the 0.2 s slide-out;
		// hiding it then would blank the newer text.
		if (messageId != systemMessageId)
			yield break;

		sysTrans.gameObject.SetActive(false);
		systemMessageInProgress = false;
		systemMessageClear = false;
	}

	public static IEnumerator ShowSystemMessage(string displaystring, TextMeshProUGUI sysMess, Transform sysTrans, MonoBehaviour instance) {
		// Shorthand overload: shows the message for 2 seconds with the panel resting at local X 0.
		yield return instance.StartCoroutine(ShowSystemMessage(displaystring, 2, 0, sysMess, sysTrans, instance));
	}

	public static IEnumerator ShowSystemMessage(string displaystring, float showFor, float initialPos, Text sysMess, Transform sysTrans, MonoBehaviour instance) {
		yield break;
	}

	public static IEnumerator ShowSystemMessage(string displaystring, Text sysMess, Transform sysTrans, MonoBehaviour instance) {
		yield break;
	}

	// ########################################

	// Internal helper function
	public static Texture2D Sprite2Texture(Sprite sprite) {

		// A sprite smaller than its texture sits on an atlas, so its rect is copied into a new
		// ARGB32 texture that the caller owns. A sprite that fills its texture returns that shared
		// texture, not a copy. GetPixels needs the source texture to be readable.
		if (sprite.rect.width != sprite.texture.width || sprite.rect.height != sprite.texture.height) {

			TextureFormat format = TextureFormat.ARGB32;

			Texture2D rgbAtlasTexture = new Texture2D(Mathf.FloorToInt(sprite.rect.width), Mathf.FloorToInt(sprite.rect.height), format,  false);

			// Find our region on our atlas
			int x = Mathf.FloorToInt(sprite.rect.x);
			// Rect coordinates are floats; flooring them gives the integer pixel region. Example:
			// a 64x64 sprite at (128, 0) copies atlas pixels x 128 to 191, y 0 to 63.
			int y = Mathf.FloorToInt(sprite.rect.y);
			int w = Mathf.FloorToInt(sprite.rect.width);
			int h = Mathf.FloorToInt(sprite.rect.height);

			// Copy our region into a single sprite
			Color[] p = sprite.texture.GetPixels(x, y, w, h);
			rgbAtlasTexture.SetPixels(p);
			// Apply uploads the copied pixels to the GPU; without it the new texture renders with
			// its initial contents.
			rgbAtlasTexture.Apply();

			return rgbAtlasTexture;

		} else
			return sprite.texture;

	}

	#endregion

	#region Animated Properties


	/// <summary>
	/// Two vectors match when their lengths agree within Mathf.Approximately and the angle between
	/// them is at most 0.01 degrees. Two zero vectors compare false, because their normalized forms
	/// are zero and give a dot product of 0.
	/// </summary>
	public static bool CompareVectors(Vector3 a, Vector3 b) {
		// Angle in degrees
		float precision = 0.01f;
		bool result;

		if (!Mathf.Approximately(a.magnitude, b.magnitude)) {
			result = false;
		} else {
			// Remember the dot product of two normalized vectors will be 1 if they're equal,
			// 0 if they're at right angles, or -1 if they're pointing in opposite directions
			// So we're left with cos(angle) of the angle between the two vectors
			float minDot = Mathf.Cos(precision * Mathf.Deg2Rad);

			// The dot product of the unit vectors is the cosine of the angle between them, so
			// comparing it against minDot tests the angle without calling Acos.
			float d = Vector3.Dot(a.normalized, b.normalized);
			result = d >= minDot;
		}

		// Return true if they're the same or within the margin of error
		return result;
	}

	/// <summary>
	/// Loops forever, 0.05 s toward targetColor and 0.05 s back, for a 0.1 s cycle. The caller must
	/// stop the coroutine, and the image keeps whatever colour the last frame set.
	/// </summary>
	public static IEnumerator FlashImage(Image targetImage, UnityEngine.Color initialColor, UnityEngine.Color targetColor) {

		double timeStart;
		const double  duration = 0.05f;

		double t;

		while(true) {

			timeStart = PreciseTime.time;

			// Flash to the target colour
			while( PreciseTime.time < timeStart + duration ) {

				// The loop ends as soon as time passes the half's end, so the last colour set is
				// short of the end colour; the next half starts from the far colour regardless.
				t = ( PreciseTime.time - timeStart ) / duration;

				targetImage.color = UnityEngine.Color.Lerp(initialColor, targetColor, (float)t);

				yield return null;
			}

			timeStart = PreciseTime.time;

			// Flash back
			while( PreciseTime.time < timeStart + duration ) {

				t = ( PreciseTime.time - timeStart ) / duration;

				targetImage.color = UnityEngine.Color.Lerp(targetColor, initialColor, (float)t);

				yield return null;
			}

		}

	}

	/// <summary>
	/// Same endless two-half flash as FlashImage, applied to a UI Text colour.
	/// </summary>
	public static IEnumerator FlashText(Text targetText, UnityEngine.Color initialColor, UnityEngine.Color targetColor) {

		double timeStart;
		const double  duration = 0.05f;

		double t;

		while(true) {

			timeStart = PreciseTime.time;

			// Flash to the target colour
			while( PreciseTime.time < timeStart + duration ) {

				t = ( PreciseTime.time - timeStart ) / duration;

				targetText.color = UnityEngine.Color.Lerp(initialColor, targetColor, (float)t);

				yield return null;
			}

			timeStart = PreciseTime.time;

			// Flash back
			while( PreciseTime.time < timeStart + duration ) {

				t = ( PreciseTime.time - timeStart ) / duration;

				targetText.color = UnityEngine.Color.Lerp(targetColor, initialColor, (float)t);

				yield return null;
			}

		}

	}

	/// <summary>
	/// Same flash pattern for TextMeshProUGUI; the float duration is widened to double when added
	/// to the time.
	/// </summary>
	public static IEnumerator FlashText(TextMeshProUGUI targetText, UnityEngine.Color initialColor, UnityEngine.Color targetColor) {

		double timeStart;
		float duration = 0.05f;

		double t;

		while(true) {

			timeStart = PreciseTime.time;

			// Flash to the target colour
			while( PreciseTime.time < timeStart + duration ) {

				t = ( PreciseTime.time - timeStart ) / duration;

				targetText.color = UnityEngine.Color.Lerp(initialColor, targetColor, (float)t);

				yield return null;
			}

			timeStart = PreciseTime.time;

			// Flash back
			while( PreciseTime.time < timeStart + duration ) {

				t = ( PreciseTime.time - timeStart ) / duration;

				targetText.color = UnityEngine.Color.Lerp(targetColor, initialColor, (float)t);

				yield return null;
			}

		}

	}

	/// <summary>
	/// Same flash pattern for a world-space TextMeshPro.
	/// </summary>
	public static IEnumerator FlashText(TextMeshPro targetText, UnityEngine.Color initialColor, UnityEngine.Color targetColor) {

		double timeStart;
		float duration = 0.05f;

		double t;

		while(true) {

			timeStart = PreciseTime.time;

			// Flash to the target colour
			while( PreciseTime.time < timeStart + duration ) {

				t = ( PreciseTime.time - timeStart ) / duration;

				targetText.color = UnityEngine.Color.Lerp(initialColor, targetColor, (float)t);

				yield return null;
			}

			timeStart = PreciseTime.time;

			// Flash back
			while( PreciseTime.time < timeStart + duration ) {

				t = ( PreciseTime.time - timeStart ) / duration;

				targetText.color = UnityEngine.Color.Lerp(targetColor, initialColor, (float)t);

				yield return null;
			}

		}

	}

	/// <summary>
	/// Same flash pattern for a legacy TextMesh.
	/// </summary>
	public static IEnumerator FlashText(TextMesh targetText, UnityEngine.Color initialColor, UnityEngine.Color targetColor) {

		double timeStart;
		float duration = 0.05f;

		double t;

		while(true) {

			timeStart = PreciseTime.time;

			// Flash to the target colour
			while( PreciseTime.time < timeStart + duration ) {

				t = ( PreciseTime.time - timeStart ) / duration;

				targetText.color = UnityEngine.Color.Lerp(initialColor, targetColor, (float)t);

				yield return null;
			}

			timeStart = PreciseTime.time;

			// Flash back
			while( PreciseTime.time < timeStart + duration ) {

				t = ( PreciseTime.time - timeStart ) / duration;

				targetText.color = UnityEngine.Color.Lerp(targetColor, initialColor, (float)t);

				yield return null;
			}

		}

	}

	#endregion

	#region Tweened Objects

	public static IEnumerator TweenObjectX(Transform tweenedObject, float tweenVector, float tweenTime, MonoBehaviour instance) {

		// Relative move along local X, linear, over tweenTime seconds.
		yield return instance.StartCoroutine(TweenObject(tweenedObject, new Vector3(tweenVector, 0, 0), tweenTime, instance));

	}

	public static IEnumerator TweenObjectY(Transform tweenedObject, float tweenVector, float tweenTime, MonoBehaviour instance) {

		// Relative move along local Y, linear.
		yield return instance.StartCoroutine(TweenObject(tweenedObject, new Vector3(0, tweenVector, 0), tweenTime, instance));

	}

	public static IEnumerator TweenObjectZ(Transform tweenedObject, float tweenVector, float tweenTime, MonoBehaviour instance) {

		// Relative move along local Z, linear.
		yield return instance.StartCoroutine(TweenObject(tweenedObject, new Vector3(0, 0, tweenVector), tweenTime, instance));

	}

	/// <summary>
	/// Moves an object by the vector between two positions, over the course of a
	/// given number of seconds. The vector will be relative to the object's
	/// parent.
	/// </summary>
	/// <param name="tweenedObject">The object that will be moved.</param>
	/// <param name="tweenFrom">The position to move from.</param>
	/// <param name="tweenTo">The position to move to.</param>
	/// <param name="tweenTime">
	/// The number of seconds the movement will take.
	/// </param>
	/// <returns>
	/// Returns an iterator that could be yielded when calling this method, to
	/// pause the yielding method until the tween is complete.
	/// </returns>
	public static IEnumerator TweenObject(Transform tweenedObject, Vector3 tweenFrom, Vector3 tweenTo, float tweenTime, MonoBehaviour instance) {
		// Only the difference is used, and the move starts from wherever the object is. Example:
		// an object at (5,0,0) tweened from (0,0,0) to (2,0,0) ends at (7,0,0).
		Vector3 tweenVector = tweenTo - tweenFrom;
		yield return instance.StartCoroutine(TweenObject(tweenedObject, tweenVector, tweenTime, instance));
	}

	public static IEnumerator TweenObject(Transform tweenedObject, Vector3 tweenVector, float tweenTime, MonoBehaviour instance) {

		// Defaults to moving in the parent's local space.
		yield return instance.StartCoroutine(TweenObject(tweenedObject, tweenVector, tweenTime, false, instance));

	}

	public static IEnumerator TweenObject(
		Transform tweenedObject,
		Vector3 tweenVector,
		float tweenTime,
		bool tweenWorld,
		MonoBehaviour instance) {

		// Defaults to linear timing instead of SmoothDamp.
		yield return instance.StartCoroutine(TweenObject(tweenedObject,
			tweenVector,
			tweenTime,
			tweenWorld,
			false,
			instance));

	}

	public static IEnumerator TweenObject(Transform tweenedObject, Vector3 tweenVector, float tweenTime, bool tweenWorld, bool tweenSmooth, MonoBehaviour instance) {

		Vector3 initialPosition;

		if (tweenWorld)
			initialPosition = tweenedObject.position;
		else
			initialPosition = tweenedObject.localPosition;

		// The target is fixed once at the start, so moving the object from elsewhere during the
		// tween does not change where it ends.
		Vector3 targetPosition = initialPosition + tweenVector;

		double tweenTimeStart = 	PreciseTime.fixedTime;
		double tweenTimeElapsed = 	0;

		Vector3 tweenVelocity = Vector3.zero;

		if (tweenSmooth) {

			// Smooth mode runs until CompareVectors reports a match, so its length is not bounded
			// by tweenTime, which serves as SmoothDamp's smoothing time. The object stops within
			// that tolerance and is not snapped to the target.
			while (!Helpers.CompareVectors(tweenWorld ? tweenedObject.position : tweenedObject.localPosition, targetPosition)) {

				if (tweenWorld)
					tweenedObject.position = Vector3.SmoothDamp(
						tweenedObject.position,
						targetPosition,
						ref tweenVelocity,
						tweenTime);

				else
					tweenedObject.localPosition = Vector3.SmoothDamp(
						tweenedObject.localPosition,
						targetPosition,
						ref tweenVelocity,
						tweenTime);

				yield return null;
			}

		} else {

			// Elapsed is refreshed before each Lerp, so the frame on which it first exceeds
			// tweenTime gives t above 1. Vector3.Lerp clamps that to 1, placing the object exactly
			// on target before the loop exits. Example: tweenTime 0.2 with elapsed 0.21 gives t
			// 1.05.
			while (tweenTimeElapsed <= tweenTime) {

				tweenTimeElapsed = 	PreciseTime.fixedTime - tweenTimeStart;

				if (tweenWorld)
					tweenedObject.position = Vector3.Lerp(
						initialPosition,
						targetPosition, (float)(tweenTimeElapsed / tweenTime));
				else
					tweenedObject.localPosition = Vector3.Lerp(
						initialPosition,
						targetPosition,
						(float)(tweenTimeElapsed / tweenTime));

				yield return null;

			}

		}

	}

	#endregion

	#region String Parsing

	public static int NetstatID(string inputstring) {
		// Reads the last nine characters as an integer, and any non-numeric tail gives 0. Example:
		// "abc123456789" gives 123456789, and nine digits always fit in an int. Input shorter than
		// nine characters makes Substring throw.
		return ParseIntSafe(inputstring.Substring(inputstring.Length - 9,9));
	}

	public static int ParseIntSafe(string input) {
		int output;
		// Any string that fails to parse, including null, becomes 0, so a stored zero is
		// indistinguishable from bad input.
		return(int.TryParse(input, out output)) ? output : 0;
	}

	public static float ParseFloatSafe(string input) {
		float output;
		// Parses with the current culture, so the decimal separator follows the device locale;
		// failures give 0.
		return(float.TryParse(input, out output)) ? output : 0;
	}


			// -------------------------

	public static string RGBToHex (Color color) {

		// Each channel, expected in 0 to 1, is scaled to 0 to 255 and rounded, then packed as
		// 0xRRGGBB. Example: Color(1, 0, 0.2) gives 255, 0, 51 and the string "FF0033", with no
		// "#".
		int redc = Mathf.RoundToInt(color.r * 255);
		int greenc = Mathf.RoundToInt(color.g * 255);
		int bluec = Mathf.RoundToInt(color.b * 255);
		int fullrgb = (redc << 16) | (greenc << 8) | (bluec << 0);

		return fullrgb.ToString(Helpers.rgbToHexFormat);

	}

	public static Color HexToRGB (string color) {

		// Accepts bare hex digits only; a leading "#" as produced by ColorToHex makes uint.Parse
		// throw FormatException. Alpha is always set to 1. Example: "FF0033" gives r 1, g 0, b
		// 0.2.
		uint hexrgb = uint.Parse(color, System.Globalization.NumberStyles.HexNumber);
		Color rgb = new Color();
		rgb.r = ((int)(hexrgb >> 16) % 256) / 255f;
		rgb.g = ((int)(hexrgb >> 8) % 256) / 255f;
		rgb.b = ((int)(hexrgb >> 0) % 256) / 255f;
		rgb.a = 1f;

		return rgb;

	}

	public static string LanguageColor(string input, Color color) {

		// We have to rename <c> to something that doesn't interfere with Unity's tag.

		string pinput = input;

		// Variant spellings of the opening and closing markers are first folded into plain
		// lowercase "<c>" and "</c>", so the searches below only need one form.
		pinput = pinput.Replace("<ج>", "<c>");
		pinput = pinput.Replace("</ ج>", "</c>");
		pinput = pinput.Replace("</ج>", "</c>");

		// Just in case, I've seen some language detectors pass these through
		// by accident
		pinput = pinput.Replace("</ c>", "</c>");
		pinput = pinput.Replace("</ C>", "</c>");
		pinput = pinput.Replace("</C>", "</c>");
		pinput = pinput.Replace("<C>", "<c>");

		int start;
		int end;

		// Without both markers the untouched original input comes back, not the folded copy.
		if (!pinput.ToLower().Contains("<c>") || !pinput.ToLower().Contains("</c>")) {

			return input;

		} else {

			// ... We can be a bit lazy and assume that if zero results are
			// returned, we'll set it at 0.
			if (pinput.ToLower().Contains("<c>")) start = pinput.ToLower().IndexOf("<c>", 0);
			else start = 0;
			// The closing marker is searched from the opening one, so only the first <c>...</c>
			// pair is converted and any later pairs stay as typed.
			if (pinput.ToLower().Contains("</c>")) end = pinput.ToLower().IndexOf("</c>", start);
			else end = pinput.Length-1;

			// Example: "Press <c>Jump</c> now" becomes "Press <color=#...>Jump</color> now", with
			// the hex digits filled in from the colour.
			if (start >= 0 && end >= 0) {

				// We're doing an allocation-type here instead of the usual
				// string marriage, to avoid the use of the substring eating
				// up garbage. By having the StringBuilder stop and go in
				// between the strings to insert what we need, we don't have
				// to move them around more than once. Nor do we need to cut
				// the strings up a bunch of times, which is how the garbage
				// collector gets angry.

				StringBuilder outputString = new StringBuilder(0);

				if (start > 0)
					outputString.Append(pinput.Substring(0, start));

				outputString.Append("<");
				outputString.Append("c");
				outputString.Append("o");
				outputString.Append("l");
				outputString.Append("o");
				outputString.Append("r");
				outputString.Append("=");
				outputString.Append("#");
				outputString.Append(HelperMethods.RGBToHex(color));
				outputString.Append(">");
				// start + 3 skips the three characters of "<c>", and the length stops just before
				// "</c>".
				outputString.Append(pinput.Substring(start + 3, end - (start + 3)));
				outputString.Append("<");
				outputString.Append("/");
				outputString.Append("c");
				outputString.Append("o");
				outputString.Append("l");
				outputString.Append("o");
				outputString.Append("r");
				outputString.Append(">");

				// end + 4 is the first character after "</c>"; the tail is appended only when at
				// least one character follows it.
				if (pinput.Length - 1 > end + 3)
					outputString.Append(pinput.Substring(end+4));

				return outputString.ToString();

			} else {

				return HelperMethods.TextColor(input, color);

			}
		}

	}

	/// <summary>
	/// Numeric input counts as true when positive, so "2" is true and "0" or "-1" is false.
	/// Otherwise bool.TryParse accepts "true" or "false" in any case, and anything else is false.
	/// </summary>
	public static bool Str2Bool(string input) {
		bool output;
		int pAnswer = new int();
		if (int.TryParse(input, out pAnswer)) {

			return(pAnswer > 0) ? true : false;

		} else if (bool.TryParse(input, out output)) {
			return output;

		} else {
			return false;
		}
	}

	public static int Str2Int(string input) {
		int output;
		return(int.TryParse(input, out output)) ? output : 0;
	}

	public static float Str2Float(string input) {
		float output;
		return(float.TryParse(input, out output)) ? output : 0;
	}

	public static int Bool2Int(bool input) {
		return(input) ? 1 : 0;
	}

	/// <summary>
	/// Unlike Str2Bool, only the exact value 1 is true here; "2" gives false.
	/// </summary>
	public static bool Int2Bool(string input) {
		int output;
		return (int.TryParse(input, out output)) ? Int2Bool(output) : false;
	}

	public static bool Int2Bool(int input) {
		return input == 1 ? true : false;
	}

	public static float Int2Float(int input) {
		return input * 1.0f;
	}

			//----------------------

	public static string[] SplitString(string splitter, string input, BreakOptions breakops) {
		string[] charspace = new string[1];

		// WebLineBreak always splits on "<br>", replacing any splitter passed in, so in that mode
		// the splitter can never be null.
		if (breakops == BreakOptions.WebLineBreak) {
			splitter = "<br>";
		}

		charspace[0] = splitter;

		string[] output = new string[0];

		if (splitter == null) {

			Debug.Log("Helpers | SplitString() | 'Splitter' variable is null.");
			return null;

		} else if (input == null) {

			Debug.Log("Helpers | SplitString() | 'input' variable is null.");
			return null;

		} else {

			// NoLines removes real CR and LF characters as well as the literal two-character
			// escapes \n and \r, and drops "<br>" unless it is the splitter.
			if (breakops == BreakOptions.NoLines || breakops == BreakOptions.NoLinesOrSpaces) {

				input = input.TrimEnd(System.Environment.NewLine.ToCharArray());
				input = input.Replace("\\n", string.Empty);
				input = input.Replace("\n", string.Empty);
				if (splitter != "<br>")
					input = input.Replace("<br>", string.Empty);
				input = input.Replace("\\r", string.Empty);
				input = input.Replace("\r", string.Empty);

				if (input.Length >= 1 && input[input.Length-1] == 10)
					input = input.Substring(0, input.Length-1);

			}

			// NoSpaces removes plain spaces together with their HTML and URL-encoded forms.
			if (breakops == BreakOptions.NoSpaces || breakops == BreakOptions.NoLinesOrSpaces) {

				input = input.Replace("&nbsp;", string.Empty);
				input = input.Replace(" ", string.Empty);
				input = input.Replace("%20", string.Empty);

			}

			// StringSplitOptions.None keeps empty pieces, so "a,,b" split on "," gives three
			// entries, the middle one empty.
			output = input.Split(charspace, StringSplitOptions.None);

			if (breakops == BreakOptions.WebLineBreak && output.Length < 1) {

				output = new string[0];
				byte[] linebreak =  Encoding.UTF8.GetBytes(input);

				byte[] temp = new byte[0];

				for (int q = 0; q < linebreak.Length; ++q) {

					if (linebreak[q] == 10 && q < linebreak.Length-1) {

						Array.Resize(ref output, output.Length + 1);
						output[output.Length-1] = Encoding.UTF8.GetString(temp);
						temp = new byte[0];

					} else {

						Array.Resize(ref temp, temp.Length + 1);
						temp[temp.Length-1] = linebreak[q];

					}

				}


				Array.Resize(ref output, output.Length + 1);
				output[output.Length-1] = Encoding.UTF8.GetString(temp);

			}

			// PathFile expects "folder<splitter>file": characters invalid in paths are trimmed
			// from both ends of the first piece, characters invalid in file names from both ends
			// of the second. Characters in the middle stay.
			if (breakops == BreakOptions.PathFile) {

				if (output.Length >= 1)
					output[0] = output[0].Trim(Path.GetInvalidPathChars());

				if (output.Length >= 2)
					output[1] = output[1].Trim(Path.GetInvalidFileNameChars());
			}

			return output;
		}
	}

	public static string[] SplitString(string splitter, string input) {
		// Plain split with no cleanup of lines or spaces.
		return SplitString(splitter,input,BreakOptions.None);
	}

			//----------------------

	public static IEnumerator HammerWWW(WWW wwwInput, System.Action<WWW> result) {

		// Tries at most twice: the first request, plus one retry made only when the error text
		// starts with "couldn" in any letter case. result is handed the last request.
		int attempts = 1;
		const int maxAttempts = 2;

		while (attempts <= maxAttempts) {

			while (!wwwInput.isDone) {
				yield return null;
			}

			if (string.IsNullOrEmpty(wwwInput.error)) {

				break;

			} else if (string.Equals(wwwInput.error.ToLower().Substring(0,6),"couldn")) {

				attempts++;
				// The retry is a new WWW for the same URL, made only while an attempt is left.
				if (attempts <= maxAttempts)
					wwwInput = new WWW(wwwInput.url);

			} else {

				// Any other error is logged and ends the loop without retrying; result is still
				// called with the failed request.
				Debug.Log("Helpers | HammerWWW(): Anomalous WWW error: " + wwwInput.error);
				break;

			}

		}

		// Called whether the request succeeded or failed, so the callback must check error itself.
		result(wwwInput);
		yield break;

	}

	public static IEnumerator ParseWWW(WWW wwwInput) {

		while (!wwwInput.isDone) {
			yield return null;
		}

		string inputurl = wwwInput.url;
		inputurl = inputurl.Replace(HelperMethods.Decrypt(GlobalVars.instance.gamePass),"___:___@");

		if (string.IsNullOrEmpty(wwwInput.error)) {

			// Only a clean response updates the shared last-connection time, using unscaled time
			// so time scaling does not affect it.
			Communications.lastConnectionAttempt = PreciseTime.unscaledTime;

		} else {

			// I'm going to be honest, this is a stopgap. I should routinely be
			// checking important network events with ForceCheckIP and validity
			// checks.

			Communications.instance.ForceCheckIP();

		}

	}

	/// <summary>
	/// Converts a color to a "#"-prefixed 6 character hexadecimal string. Alpha is ignored.
	/// </summary>
	public static string ColorToHex(Color c) {
		// Example: Color(1, 0, 0.2) gives bytes 255, 0, 51 and "#FF0033". ToByte truncates while
		// RGBToHex rounds, so the two can differ by one: a channel of 0.5 gives 7F here and 80
		// there.
		return string.Format("#{0:X2}{1:X2}{2:X2}", ToByte(c.r), ToByte(c.g), ToByte(c.b));
	}

	public static byte ToByte(float f) {
		// Clamping first keeps out-of-range channels, such as HDR values, from wrapping around in
		// the byte cast.
		f = Mathf.Clamp01(f);
		return (byte)(f * 255);
	}

	#endregion
}
