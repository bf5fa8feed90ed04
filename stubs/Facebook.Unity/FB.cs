// Stand-in for the Facebook SDK for Unity (Facebook.Unity): sign-in is a service that is not here, so nobody is ever signed in and a login attempt reports that it was cancelled.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public delegate void InitDelegate();

	public interface IResult
	{
		string Error { get; }

		bool Cancelled { get; }

		string RawResult { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public class AccessToken
	{
		// Nobody is signed in, so there is no token.
		public static AccessToken CurrentAccessToken
		{
			get { return null; }
		}

		public string TokenString { get; private set; }

		public string UserId { get; private set; }

		public IEnumerable<string> Permissions { get; private set; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return false; }
		}

		public static void Init(InitDelegate onInitComplete = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (callback != null)
			{
				callback(new CancelledLogin());
			}
		}

		public static void LogOut()
		{
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
		}

		private class CancelledLogin : ILoginResult
		{
			public string Error
			{
				get { return null; }
			}

			public bool Cancelled
			{
				get { return true; }
			}

			public string RawResult
			{
				get { return "{\"cancelled\":true}"; }
			}

			public AccessToken AccessToken
			{
				get { return null; }
			}
		}
	}
}
