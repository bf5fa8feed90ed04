using UnityEngine;

/// <summary>
/// A drop in replacement for Unity's Time class that maintains precise time values.
/// </summary>
public class PreciseTime : MonoBehaviour
{
	/// <summary>
	/// While this is null, every counter getter falls back to UnityEngine.Time and the private
	/// setters ignore writes.
	/// </summary>
	private static PreciseTime _instance = null;
	
	private double _time;
	private double _fixedTime;
	private double _unscaledTime;
	private double _timeSinceLevelLoad;

	/// <summary>
	/// Should be called at the very start of the application in order to set the Time.captureFramerate variable to the appropriate constant value.
	/// </summary>
	public static int captureFramerate
	{
		get
		{
			return UnityEngine.Time.captureFramerate;
		}

		set
		{
			UnityEngine.Time.captureFramerate = value;
		}
	}

	/// <summary>
	/// The completion time in seconds since the last frame.
	/// </summary>
	public static double deltaTime
	{
		get
		{
			return UnityEngine.Time.deltaTime;
		}
	}

	/// <summary>
	/// The time in seconds it takes to complete one physics frame.
	/// </summary>
	public static double fixedDeltaTime
	{
		get
		{
			return UnityEngine.Time.fixedDeltaTime;
		}

		set
		{
			// The engine stores this as float, so the double value loses precision.
			UnityEngine.Time.fixedDeltaTime = (float)value;
		}
	}

	/// <summary>
	/// The time since the start of the game.
	/// </summary>
	public static double fixedTime
	{
		get
		{
			return _instance != null ? _instance._fixedTime : UnityEngine.Time.fixedTime;
		}

		private set
		{
			if (_instance != null)
			{
				_instance._fixedTime = value;

				// A negative value, or one reaching double.MaxValue, is logged and restarted at
				// zero instead of kept.
				if (_instance._fixedTime < 0 || _instance._fixedTime >= double.MaxValue)
				{
					UnityEngine.Debug.Log("_fixedTime reset occured.");
					_instance._fixedTime = 0;
				}
			}
		}
	}

	/// <summary>
	/// The total number of frames that have passed.
	/// </summary>
	public static int frameCount
	{
		get
		{
			return UnityEngine.Time.frameCount;
		}
	}

	/// <summary>
	/// The maximum delta time value returned by the deltaTime property. This is useful for clamping the precision when the captured framerate is set to a value greater than 0.
	/// </summary>
	public static double maximumDeltaTime
	{
		get
		{
			return UnityEngine.Time.maximumDeltaTime;
		}

		set
		{
			UnityEngine.Time.maximumDeltaTime = (float)value;
		}
	}

	/// <summary>
	/// The real time in seconds since the game started.
	/// </summary>
	public static double realtimeSinceStartup
	{
		get
		{
			// Reads this class's unscaled counter, so it shares that counter's seeding and resets.
			return unscaledTime;
		}
	}

	/// <summary>
	/// The average delta time value calculated over the past few frames.
	/// </summary>
	public static double smoothDeltaTime
	{
		get
		{
			return UnityEngine.Time.smoothDeltaTime;
		}
	}

	/// <summary>
	/// The time since the start of the game.
	/// </summary>
	public static double time
	{
		get
		{
			return _instance != null ? _instance._time : UnityEngine.Time.time;
		}

		private set
		{
			if (_instance != null)
			{
				_instance._time = value;

				if (_instance._time < 0 || _instance._time >= double.MaxValue)
				{
					UnityEngine.Debug.Log("_time reset occured.");
					_instance._time = 0;
				}
			}
		}
	}

	/// <summary>
	/// The scale at which the time is passing.
	/// </summary>
	public static float timeScale
	{
		get
		{
			return UnityEngine.Time.timeScale;
		}

		set
		{
			UnityEngine.Time.timeScale = value;
		}
	}

	/// <summary>
	/// The time in seconds since the start of the last level was loaded.
	/// </summary>
	public static double timeSinceLevelLoad
	{
		get
		{
			return _instance != null ? _instance._timeSinceLevelLoad : UnityEngine.Time.timeSinceLevelLoad;
		}

		private set
		{
			if (_instance != null)
			{
				_instance._timeSinceLevelLoad = value;

				if (_instance._timeSinceLevelLoad < 0 || _instance._timeSinceLevelLoad >= double.MaxValue)
				{
					UnityEngine.Debug.Log("_timeSinceLevelLoad reset occured.");
					_instance._timeSinceLevelLoad = 0;
				}
			}
		}
	}

	/// <summary>
	/// The timeScale-independent interval in seconds from the last frame to the current one.
	/// </summary>
	public static double unscaledDeltaTime
	{
		get
		{
			return UnityEngine.Time.unscaledDeltaTime;
		}
	}

	/// <summary>
	/// The real time in seconds since the game started.
	/// </summary>
	public static double unscaledTime
	{
		get
		{
			return _instance != null ? _instance._unscaledTime : UnityEngine.Time.unscaledTime;
		}

		private set
		{
			if (_instance != null)
			{
				_instance._unscaledTime = value;

				if (_instance._unscaledTime < 0 || _instance._unscaledTime >= double.MaxValue)
				{
					UnityEngine.Debug.Log("_unscaledTime reset occured.");
					_instance._unscaledTime = 0;
				}
			}
		}
	}

	private void Awake()
	{
		if (_instance == null)
		{
			// _instance must be assigned before seeding, because the setters below ignore writes
			// while it is null.
			_instance = this;

			// Seeding from the engine keeps values continuous with what the getters returned
			// before this instance existed.
			time = UnityEngine.Time.time;
			fixedTime = UnityEngine.Time.fixedTime;
			unscaledTime = UnityEngine.Time.unscaledTime;
			timeSinceLevelLoad = UnityEngine.Time.timeSinceLevelLoad;
		}
		else
		{
			// Only the first instance keeps the counters; later ones remove just this component,
			// not their GameObject.
			Destroy(this);
		}
	}
	
	private void OnLevelWasLoaded(int level)
	{
		// Restarts the per-level counter each time a level loads.
		timeSinceLevelLoad = 0;
	}
	
	private void FixedUpdate()
	{
		// The float step is summed into a double, so a long session drifts less than a float total
		// would.
		fixedTime += fixedDeltaTime;
	}
	
	private void Update()
	{
		time += deltaTime;
		unscaledTime += unscaledDeltaTime;
		// Uses scaled deltaTime, so this counter stops advancing while timeScale is zero.
		timeSinceLevelLoad += deltaTime;
	}
}
