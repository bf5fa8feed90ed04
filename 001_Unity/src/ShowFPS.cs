/*
 * While recording, samples each frame's FPS and real frame time into logs keyed by game time,
 * recomputes max, average and min over the logs, and writes them to TextMeshPro labels unless
 * silentRecord is set. Awake registers the static instance and hides the panel. ToggleRecording or
 * StartRecording must run before LateUpdate measures anything, since StartRecording clears the
 * logs and sets the timing baseline. The public stat fields are filled even in silent mode.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[Serializable]
public class ShowFPS : MonoBehaviour
{
	public ShowFPS()
	{
		// A capacity of 602 leaves room for the log to reach 601 entries before it is trimmed.
		fpslog = new System.Collections.SortedList(600 + 2);
		mslog = new System.Collections.SortedList(600 + 2);
		BLANK_FPS_TEXT = "--";
		BLANK_MS_TEXT = "--.--";
	}

	[NonSerialized]
	public static ShowFPS instance;
	public GameObject guiObjects;
	public TextMeshProUGUI mainFPStext;
	public TextMeshProUGUI maxFPStext;
	public TextMeshProUGUI avgFPStext;
	public TextMeshProUGUI minFPStext;
	public TextMeshProUGUI maxMStext;
	public TextMeshProUGUI avgMStext;
	public TextMeshProUGUI minMStext;
	public TextMeshProUGUI thisMStext;
	public GameObject parentGameObject;
	public float maxFPS;
	public float avgFPS;
	public float minFPS;
	public float maxMS;
	public float avgMS;
	public float minMS;

	private bool recording;
	public bool silentRecord;
	private System.Collections.SortedList fpslog;	// Measured in FPS
	private System.Collections.SortedList mslog;	// Measured in milliseconds
	private double lastTime;
	private double accum;   // FPS accumulated over the interval
	private int frames; // Frames drawn over the interval
	private string BLANK_FPS_TEXT;
	private string BLANK_MS_TEXT;

	public virtual void Awake()
	{
		instance = this;
		// The panel stays hidden until a non-silent recording starts; parentGameObject must be
		// assigned.
		parentGameObject.SetActive(false);
	}

	public virtual void ToggleRecording()
	{
		bool o;

		o = true;
		// XOR with true flips the flag, so the branch below sees the new state.
		recording ^= o;
		if (recording)
		{
			StartRecording();
		}
		else
		{
			StopRecording();
		}
	}

	private void SetTextMeshProUGUI(TextMeshProUGUI toSet, string newValue)
	{
		// Assigns only when the text differs, skipping redundant label updates.
		if (toSet.text != newValue)
		{
			toSet.text = newValue;
		}
	}

	public virtual void StartRecording()
	{
		var _this = this;

		if (!silentRecord)
		{
			parentGameObject.SetActive(true);
			_this.SetTextMeshProUGUI(maxFPStext, BLANK_FPS_TEXT);
			_this.SetTextMeshProUGUI(avgFPStext, BLANK_FPS_TEXT);
			_this.SetTextMeshProUGUI(minFPStext, BLANK_FPS_TEXT);
			_this.SetTextMeshProUGUI(maxMStext, BLANK_MS_TEXT);
			_this.SetTextMeshProUGUI(avgMStext, BLANK_MS_TEXT);
			_this.SetTextMeshProUGUI(minMStext, BLANK_MS_TEXT);
			_this.SetTextMeshProUGUI(thisMStext, BLANK_MS_TEXT);
		}
		fpslog.Clear();
		mslog.Clear();
		// Baseline for the first frame-time sample, so it measures from the start of recording.
		lastTime = PreciseTime.realtimeSinceStartup;
		recording = true;
	}

	public virtual void StopRecording()
	{
		parentGameObject.SetActive(false);
		// Stopping also clears silentRecord, so the next recording shows the panel unless the flag
		// is set again.
		silentRecord = false;
		recording = false;
	}

	public virtual void LateUpdate()
	{
		float nextVal = 0;
		int count = 0;

		if (!recording)
		{
			return;
		}
		// accum and frames are reset at the end of every call, so f is just this frame's
		// timeScale/deltaTime: deltaTime 0.02 at timeScale 1 gives 50 FPS.
		accum += (double)PreciseTime.timeScale / (double)PreciseTime.deltaTime;
		++frames;
		// Real time since the previous LateUpdate or StartRecording, in milliseconds, unaffected
		// by time scale.
		double ms = (PreciseTime.realtimeSinceStartup - lastTime) * 1000f;
		float f = (float)(accum / frames);
		if (!silentRecord)
		{
			thisMStext.text = ms.ToString("F2");
		}
		maxFPS = 0.0f;
		avgFPS = 0.0f;
		minFPS = 0.0f;
		maxMS = 0.0f;
		avgMS = 0.0f;
		minMS = 0.0f;
		// SortedList.Add throws on a duplicate key, so a frame reporting the same time as an
		// earlier sample is not logged.
		if (!fpslog.ContainsKey(PreciseTime.time))
		{
			fpslog.Add(PreciseTime.time, f);
		}

		if (!mslog.ContainsKey(PreciseTime.time))
		{
			mslog.Add(PreciseTime.time, ms);
		}

		// Past 600 entries, the earliest and latest are dropped from each log.
		count = fpslog.Count;
		// Counts go 599, 600, 601, then back to 599, so the log holds about 600 samples.
		if (count > 600)
		{
			count = fpslog.Count;
			fpslog.RemoveAt(count- 1);
			fpslog.RemoveAt(0);
			count = mslog.Count;
			mslog.RemoveAt(count- 1);
			mslog.RemoveAt(0);
		}

		count = fpslog.Count;
		if (count > 0)
		{
			// The logs are sorted by time key, so extremes start from the first entry and are
			// widened in the loops below.
			maxFPS = (System.Single)(fpslog.GetByIndex(0));
			minFPS = maxFPS;
			// mslog holds boxed doubles, so Convert.ToSingle is needed, while fpslog holds boxed
			// floats that unbox directly.
			maxMS = Convert.ToSingle(mslog.GetByIndex(0));
			minMS = maxMS;
		}

		float total = 0;

		for (int i = 0; i < count; i++)
		{
			nextVal = (System.Single)(fpslog.GetByIndex(i));
			total += nextVal;
			maxFPS = Mathf.Max(maxFPS, nextVal);
			minFPS = Mathf.Min(minFPS, nextVal);
		}
		
		if (count > 0)
		{
			avgFPS = total / count;
		}

		total = 0;

		for (int i = 0; i < count; i++)
		{
			nextVal = Convert.ToSingle(mslog.GetByIndex(i));
			total += nextVal;
			maxMS = Mathf.Max(maxMS, nextVal);
			minMS = Mathf.Min(minMS, nextVal);
		}
		
		if (count > 0)
		{
			avgMS = total / count;
		}

		if (!silentRecord)
		{
			maxFPStext.text = maxFPS.ToString("F0");
			avgFPStext.text = avgFPS.ToString("F0");
			minFPStext.text = minFPS.ToString("F0");
			// The milliseconds labels take maxMS and minMS in matching order.
			maxMStext.text = maxMS.ToString("F2");
			avgMStext.text = avgMS.ToString("F2");
			minMStext.text = minMS.ToString("F2");
		}

		// Resetting per frame makes every sample a single-frame measurement.
		accum = 0.0f;
		frames = 0;
		lastTime = PreciseTime.realtimeSinceStartup;
	}

	public void Main()
	{
	}
}
