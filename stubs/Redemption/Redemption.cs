// Stand-in for the ticket dispenser's board (Redemption.ue_Tickets, a device, not here): it answers with a value that the host or a test sets.
//
// ue_Tickets(n) hands n tickets to the dispenser, and ue_Tickets(0) asks it; the answer is the
// number of tickets still to be paid out, or an error: 65535 the board is not connected, 10757 the
// USB cable is not connected, below 0 the dispenser is empty or not working (GlobalVars.
// CheckRedemptionError shows these to the attendant; SongSelect.DispenseTicket takes the answer as
// the tickets still due when there is no error). With no board, 65535 is what a machine says, and it
// is the default: with redemption switched on the game shows "Redemption board is not connected"
// and leaves the redemption screen instead of waiting for tickets, and with redemption off (the
// default setting) the board is never asked.
public static class Redemption
{
	public static int answer = 65535;

	/// <summary>Each number of tickets handed to the dispenser (ue_Tickets with a number above 0), in order.</summary>
	public static readonly System.Collections.Generic.List<int> handedOut = new System.Collections.Generic.List<int>();

	public static int ue_Tickets(int tickets)
	{
		if (tickets > 0)
			handedOut.Add(tickets);
		return answer;
	}
}
