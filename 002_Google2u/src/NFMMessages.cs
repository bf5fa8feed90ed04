/*
 * Defines the short message-type ids and the payload classes that client and server exchange over
 * UNET. Ids 48 to 53 are requests from the client, and 57 to 59 are replies from the server. Each
 * payload class writes its fields in a fixed order in Serialize and reads them back in the same
 * order in Deserialize, so the two methods must always change together. Integer ids travel as
 * packed unsigned 32-bit values, while strings and floats use the writer's plain overloads.
 */
using UnityEngine.Networking;

public static class NFMMessages
{
	public const short CheckLoginStatus = 48;
	public const short RegisterMachine = 49;
	public const short JoinOrCreateRoom = 50;

	public const short LeaveRoom = 51;
	public const short KillRoom = 52;

	public const short PlayerReady = 53;

	// Custom messages sent from the server to the client
	public const short SendLoginInfo = 57;
	public const short SendGameList = 58;
	public const short ServerReportedDisconnection = 59;

	public class CheckLoginStatusMessage : MessageBase
	{
		public int machineID;
		public override void Serialize(NetworkWriter writer)
		{
			// A negative id is cast to a large uint, and the matching int cast in Deserialize
			// turns it back into the same negative value. Packing makes small ids take fewer
			// bytes.
			writer.WritePackedUInt32((uint)machineID);
		}
		public override void Deserialize(NetworkReader reader)
		{
			machineID = (int)reader.ReadPackedUInt32();
		}
	}

	public class RegisterMachineMessage : MessageBase
	{
		public int machineID;
		public override void Serialize(NetworkWriter writer)
		{
			writer.WritePackedUInt32((uint)machineID);
		}
		public override void Deserialize(NetworkReader reader)
		{
			machineID = (int)reader.ReadPackedUInt32();
		}
	}

	public class JoinOrCreateRoomMessage : MessageBase
	{
		public string songName;
		public int venueID;
		public float localTimeRemaining;
		public override void Serialize(NetworkWriter writer)
		{
			// The field order here, string then packed int then float, must match the reads in
			// Deserialize exactly.
			writer.Write(songName);
			writer.WritePackedUInt32((uint)venueID);
			writer.Write(localTimeRemaining);
		}
		public override void Deserialize(NetworkReader reader)
		{
			songName = reader.ReadString();
			venueID = (int)reader.ReadPackedUInt32();
			// The float is read back as a 4-byte single, which matches the float overload of
			// Write.
			localTimeRemaining = reader.ReadSingle();


		}
	}

	public class LeaveRoomMessage : MessageBase
	{
		public string gameID;
		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(gameID);

		}
		public override void Deserialize(NetworkReader reader)
		{
			gameID = reader.ReadString();
		}
	}

	public class PlayerReadyMessage : MessageBase
	{
		public string gameID;
		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(gameID);
		}
		public override void Deserialize(NetworkReader reader)
		{
			gameID = reader.ReadString();
		}
	}

	public class KillRoomMessage : MessageBase
	{
		public string gameID;
		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(gameID);

		}
		public override void Deserialize(NetworkReader reader)
		{
			gameID = reader.ReadString();
		}
	}

	public class SendLoginInfoMessage : MessageBase
	{
		/// <summary>
		/// The login arguments travel as one string, so any structure inside it is left to the
		/// receiver.
		/// </summary>
		public string loginArgs;
		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(loginArgs);
		}
		public override void Deserialize(NetworkReader reader)
		{
			loginArgs = reader.ReadString();
		}
	}


	public class SendGameListMessage : MessageBase
	{
		public string[] gameList;
	}

	public class ServerReportedDisconnectionMessage : MessageBase
	{

	}

}
