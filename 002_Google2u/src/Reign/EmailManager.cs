/*
 * Runs ReignServices.CheckStatus once, when EmailManager is first used.
 */
namespace Reign
{
	public static class EmailManager
	{
		static EmailManager()
		{
			ReignServices.CheckStatus();
		}
	}
}
