using UnityEngine;
using Xunit;

/// <summary>Coins and credits, the ticket wheel and the ticket dispenser (the stand-in Redemption board).</summary>
public class CoinsAndRedemptionTests
{
	[Fact]
	public void CoinsGiveCreditsByTheCoinSettingsWithBonusAndCap()
	{
		// The operator's settings: two credits a coin, a bonus credit for every three bought, at most seven.
		SongSelectScene.Start(() =>
		{
			SaveData.SetInt("options-coins-creditspercoin", 2);
			SaveData.SetInt("options-coin-creditExtra", 3);
			SaveData.SetInt("options-coins-creditMax", 7);
		});
		// A free credit (the service button), then coins as the coin mechanism enters them: 2 credits, then 2 and the
		// bonus, then one that would pass the cap and is handed back.
		int[] credits = new int[4];
		GlobalVars.instance.EnterCoinFree();
		credits[0] = InGameCredits.ArcadeCredits;
		for (int i = 1; i < 4; i++)
		{
			GlobalVars.instance.EnterCoin();
			credits[i] = InGameCredits.ArcadeCredits;
		}
		Assert.Equal(new[] { 1, 3, 6, 6 }, credits);
		Assert.Equal(0, GlobalVars.coins);
		Assert.Equal(6, SaveData.GetInt("temp-credits"));
		Assert.Equal(0, SaveData.GetInt("temp-coins"));
		LogManager.CoinEntry[] log = LogManager.GetCoinEntries();
		Assert.Equal(4, log.Length);
		Assert.True(log[0].serviceCredit);
		Assert.Equal(GlobalVars.instance.valuePerCoin, log[1].monetaryValue);
		Assert.False(log[1].serviceCredit);
	}

	[Fact]
	public void RedemptionSpinStopsOnATicketAndPaysItsValue()
	{
		// The last game won a spin (Evaluation.CalculateTickets); redemption is on and the ticket board answers.
		SongSelectScene.Start(() =>
		{
			SaveData.SetInt("options-coin-redemption-enabled", 1);
			Redemption.answer = 0;
			GlobalVars.redemptionSpinsDue = 1;
		});
		SongSelect s = SongSelect.instance;
		Assert.Equal(state.redemption, GlobalVars.playerstate);
		Assert.Equal(19, s.ticketContainer.transform.childCount);

		// Enter spins the wheel and uses the spin.
		SongSelectScene.Press(9);
		Assert.True(s.redemptionSpinning);
		Assert.Equal(0, GlobalVars.redemptionSpinsDue);

		// Enter again, just as the wheel moves on a ticket: it stops on the ticket at the bracket and pays that one.
		TestGame.RunUntil(() => !s.controlLock && s.selectedTicket != s.tickets[s.selectedTicketIndex], SongSelectScene.Minute, "the wheel to move");
		SongSelectScene.Press(9);
		Assert.True(s.redemptionSpun);
		TicketItem won = s.tickets[s.selectedTicketIndex].GetComponent<TicketItem>();
		TestGame.RunUntil(() => GlobalVars.playerstate == state.songselect, SongSelectScene.Minute, "the end of the redemption");
		Assert.Equal(won.ticketValue, GlobalVars.instance.redemptionPrizeDue);
		Assert.Equal(won.ticketValue.ToString(), s.prizeBoxDisplay.text);
		Assert.Equal(new[] { won.ticketValue }, Redemption.handedOut);
		Assert.Null(GameObject.Find("Tickets"));
	}

	[Fact]
	public void DispenserErrorsAreReported()
	{
		SongSelectScene.Start(() => SaveData.SetInt("options-coin-redemption-enabled", 1));
		TMPro.TextMeshProUGUI error = GlobalVars.instance.redemptionError;

		// Tickets are owed from the last game but the board does not answer: song select says so and stays.
		GlobalVars.instance.redemptionPrizeDue = 3;
		SongSelectScene.Reload();
		Assert.Equal(state.songselect, GlobalVars.playerstate);
		Assert.True(error.gameObject.activeSelf);
		Assert.Contains("Redemption board is not connected.", error.text);
		Assert.Contains("Tickets due: 3", error.text);

		// The board answers again (three tickets to pay): the report goes, and the next song select pays out.
		Redemption.answer = 3;
		TestGame.RunUntil(() => !error.gameObject.activeSelf, SongSelectScene.Minute, "the report to go");
		SongSelectScene.Reload();
		Assert.Equal(state.redemption, GlobalVars.playerstate);

		// The dispenser pays nothing for five seconds: it is reported empty and redemption ends.
		TestGame.RunUntil(() => error.gameObject.activeSelf, SongSelectScene.Minute, "the report of the dispenser");
		Assert.Contains("Dispenser empty or malfunctioning.", error.text);
		Assert.Contains("Tickets due: 3", error.text);
		TestGame.RunUntil(() => GlobalVars.playerstate == state.songselect, SongSelectScene.Minute, "the end of the redemption");

		// Refilled, it pays the three out.
		Redemption.answer = 0;
		TestGame.RunUntil(() => GlobalVars.instance.redemptionPrizeDue == 0 && !error.gameObject.activeSelf, SongSelectScene.Minute, "the payout");
	}
}
