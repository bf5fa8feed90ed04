// Stand-in for the Reign plugin's ReignServices: its status check, with no native services behind it here.
namespace Reign
{
	public static class ReignServices
	{
		public static void CheckStatus()
		{
		}
	}
}
