// Stand-in for the Unity engine (not the engine itself): AndroidJavaClass and AndroidJavaObject. The Android runtime
// is a device that this machine does not have: as off an Android device, creating one throws.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args)
		{
			throw new Exception("JNI: the Android runtime is only available on an Android device (" + className + ")");
		}

		public T Get<T>(string fieldName) { throw NoDevice(); }
		public T GetStatic<T>(string fieldName) { throw NoDevice(); }
		public T Call<T>(string methodName, params object[] args) { throw NoDevice(); }
		public void Dispose() { }

		static Exception NoDevice() { return new Exception("JNI: the Android runtime is only available on an Android device"); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
