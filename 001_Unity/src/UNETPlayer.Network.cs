using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// UNETPlayer's network code, as the engine's build step writes it for UNETGame (UNETGame.cs): the senders of its
/// commands, the handlers of its calls from the server and the reading and writing of its synced fields.
/// </summary>
public partial class UNETPlayer
{
    /// <summary>
    /// These hash values identify each remote call on the wire, so sender and receiver must agree on them. Each is the
    /// string hash of the engine's runtime (h = 31 * h + c) of "UNETPlayer:Cmd:" or "UNETPlayer:Rpc:" and the method's
    /// name, as UNETGame's are of "UNETGame:Rpc:" and theirs.
    /// </summary>
    static int kCmdCmdSetPlayerInfo = -933185176;
    static int kCmdCmdKillPlayer = 634482440;
    static int kCmdCmdReceiveScores = -2014735077;
    static int kCmdCmdReceiveScoresFinal = 1978283291;
    static int kCmdCmdSetFinished = -815359765;
    static int kCmdCmdSetNetStat = -1487289864;
    /// <summary>
    /// A renamed method gets a different hash, so client and server must be built from the same
    /// method names.
    /// </summary>
    static int kRpcRpcSendPlayerInfo = 1513431254;
    static int kRpcRpcUpdateOtherMultiplayerItem = -253028795;
    static int kRpcRpcUpdateMultiplayerItem = -1676249435;

    /// <summary>
    /// This call carries no arguments, so reader is not touched.
    /// </summary>
    protected static void InvokeRpcRpcSendPlayerInfo(NetworkBehaviour obj, NetworkReader reader)
    {
        // On a host NetworkClient.active is also true, so the call runs there too; a process with
        // no client only logs.
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcSendPlayerInfo called on server.");
            return;
        }
        ((UNETPlayer)obj).RpcSendPlayerInfo();
    }

    /// <summary>
    /// This call carries no arguments, so reader is not touched.
    /// </summary>
    protected static void InvokeRpcRpcUpdateOtherMultiplayerItem(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcUpdateOtherMultiplayerItem called on server.");
            return;
        }
        ((UNETPlayer)obj).RpcUpdateOtherMultiplayerItem();
    }

    protected static void InvokeRpcRpcUpdateMultiplayerItem(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcUpdateMultiplayerItem called on server.");
            return;
        }
        ((UNETPlayer)obj).RpcUpdateMultiplayerItem((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadString(), reader.ReadString(), reader.ReadString(), (int)reader.ReadPackedUInt32(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadBoolean());
    }

    /// <summary>
    /// Only a client may send these calls; the header is followed by the call hash, the object netId, then the
    /// arguments in the order the server reads them.
    /// </summary>
    public void CallCmdSetPlayerInfo(string playerUserIn, string playerNameIn, int playerSongCountIn, float playerBestScoreIn, float playerBestPercentIn, float playerGameScoreIn, float playerNoteScoreIn, int playerLevelIn, int playerDifficultyIn, int playerDifficultyCategoryIn, int venueIDIn, string venueUserIn, string venueNameIn, string venuePlayerIn, bool playerAvatarCustomIn)
    {
        // Commands go from client to server, so a process with no active client logs and sends
        // nothing.
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetPlayerInfo called on server.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        // The first short reserves room for the message length, and 5 is the engine's command
        // message type.
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSetPlayerInfo);
        // The netId tells the server which spawned object's instance runs the command.
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(playerUserIn);
        networkWriter.Write(playerNameIn);
        // Ints go packed as uint. Small values take one byte, and a negative int becomes a large
        // uint that takes five.
        networkWriter.WritePackedUInt32((uint)playerSongCountIn);
        networkWriter.Write(playerBestScoreIn);
        networkWriter.Write(playerBestPercentIn);
        networkWriter.Write(playerGameScoreIn);
        networkWriter.Write(playerNoteScoreIn);
        networkWriter.WritePackedUInt32((uint)playerLevelIn);
        networkWriter.WritePackedUInt32((uint)playerDifficultyIn);
        networkWriter.WritePackedUInt32((uint)playerDifficultyCategoryIn);
        networkWriter.WritePackedUInt32((uint)venueIDIn);
        networkWriter.Write(venueUserIn);
        networkWriter.Write(venueNameIn);
        networkWriter.Write(venuePlayerIn);
        networkWriter.Write(playerAvatarCustomIn);
        // Channel index 0 of the connection's configured channels. CmdReceiveScores alone uses 1.
        SendCommandInternal(networkWriter, 0, "CmdSetPlayerInfo");
    }

    public void CallCmdKillPlayer()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdKillPlayer called on server.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdKillPlayer);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendCommandInternal(networkWriter, 0, "CmdKillPlayer");
    }

    /// <summary>
    /// ushort caps each count at 65535. Packed, counts up to 240 take one byte each.
    /// </summary>
    public void CallCmdReceiveScores(ushort notesHitP, ushort notesTotalP, ushort holdsHitP, ushort holdsTotalP, float scoreP)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdReceiveScores called on server.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdReceiveScores);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)notesHitP);
        networkWriter.WritePackedUInt32((uint)notesTotalP);
        networkWriter.WritePackedUInt32((uint)holdsHitP);
        networkWriter.WritePackedUInt32((uint)holdsTotalP);
        networkWriter.Write(scoreP);
        // The only command here sent on channel 1; the final scores go on 0.
        SendCommandInternal(networkWriter, 1, "CmdReceiveScores");
    }

    public void CallCmdReceiveScoresFinal(ushort notesHitP, ushort notesTotalP, ushort holdsHitP, ushort holdsTotalP, float scoreP)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdReceiveScoresFinal called on server.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdReceiveScoresFinal);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)notesHitP);
        networkWriter.WritePackedUInt32((uint)notesTotalP);
        networkWriter.WritePackedUInt32((uint)holdsHitP);
        networkWriter.WritePackedUInt32((uint)holdsTotalP);
        networkWriter.Write(scoreP);
        // Same arguments as CmdReceiveScores, but with its own hash and channel 0.
        SendCommandInternal(networkWriter, 0, "CmdReceiveScoresFinal");
    }

    public void CallCmdSetFinished(bool completedSongIn)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetFinished called on server.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSetFinished);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(completedSongIn);
        SendCommandInternal(networkWriter, 0, "CmdSetFinished");
    }

    public void CallCmdSetNetStat(string newNetStat)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetNetStat called on server.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSetNetStat);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(newNetStat);
        SendCommandInternal(networkWriter, 0, "CmdSetNetStat");
    }

    /// <summary>
    /// Calls from the server must be registered before any message for this type arrives, which is why this happens
    /// in the static constructor.
    /// </summary>
    static UNETPlayer()
    {
        RegisterRpcDelegate(typeof(UNETPlayer), kRpcRpcSendPlayerInfo, new CmdDelegate(InvokeRpcRpcSendPlayerInfo));
        RegisterRpcDelegate(typeof(UNETPlayer), kRpcRpcUpdateOtherMultiplayerItem, new CmdDelegate(InvokeRpcRpcUpdateOtherMultiplayerItem));
        RegisterRpcDelegate(typeof(UNETPlayer), kRpcRpcUpdateMultiplayerItem, new CmdDelegate(InvokeRpcRpcUpdateMultiplayerItem));
        // Enters this type's name and 1 into the table NetworkCRC compares between client and
        // server.
        NetworkCRC.RegisterBehaviour("UNETPlayer", 1);
    }

    /// <summary>
    /// Field order here must match OnDeserialize exactly, and each field's bit is its place among the synced fields.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // The full state for a newly seen object: every field in fixed order, no mask, and always
        // reported as changed.
        if (forceAll)
        {
            writer.WritePackedUInt32((uint)connectionID);
            writer.Write(playerGOName);
            writer.Write((int)currentGameState);
            writer.Write(currentGameName);
            writer.WritePackedUInt32((uint)playerJoinID);
            writer.Write(playerUser);
            writer.Write(playerName);
            writer.Write(displayPlayerName);
            writer.Write(uniquePlayerName);
            writer.WritePackedUInt32((uint)playerSongCount);
            writer.WritePackedUInt32((uint)playerBestScore);
            writer.Write(playerBestPercent);
            writer.Write(playerGameScore);
            writer.Write(playerNoteScore);
            writer.WritePackedUInt32((uint)playerLevel);
            writer.WritePackedUInt32((uint)playerDifficulty);
            writer.WritePackedUInt32((uint)playerDifficultyCategory);
            writer.WritePackedUInt32((uint)venueID);
            writer.Write(venueUser);
            writer.Write(venueName);
            writer.Write(venuePlayer);
            writer.Write(playerAvatarCustom);
            // The generated writer's layout must match _ReadGameStats_UNETPlayer in OnDeserialize.
            Unity.GeneratedNetworkCode._WriteGameStats_UNETPlayer(writer, currentStats);
            writer.Write(dupeName);
            writer.Write(completedSong);
            writer.Write(playerFinished);
            return true;
        }
        // result stays false until the first dirty field, so the mask is written once, just before
        // that field's value.
        bool result = false;
        // Bit n marks the nth synced field in the order of the full write: 1 is connectionID and
        // 33554432 (bit 25) is playerFinished. All 26 fit in the 32-bit mask.
        if ((syncVarDirtyBits & 1u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.WritePackedUInt32((uint)connectionID);
        }
        if ((syncVarDirtyBits & 2u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(playerGOName);
        }
        if ((syncVarDirtyBits & 4u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write((int)currentGameState);
        }
        if ((syncVarDirtyBits & 8u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(currentGameName);
        }
        if ((syncVarDirtyBits & 16u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.WritePackedUInt32((uint)playerJoinID);
        }
        if ((syncVarDirtyBits & 32u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(playerUser);
        }
        if ((syncVarDirtyBits & 64u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(playerName);
        }
        if ((syncVarDirtyBits & 128u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(displayPlayerName);
        }
        if ((syncVarDirtyBits & 256u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(uniquePlayerName);
        }
        if ((syncVarDirtyBits & 512u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.WritePackedUInt32((uint)playerSongCount);
        }
        if ((syncVarDirtyBits & 1024u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.WritePackedUInt32((uint)playerBestScore);
        }
        if ((syncVarDirtyBits & 2048u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(playerBestPercent);
        }
        if ((syncVarDirtyBits & 4096u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(playerGameScore);
        }
        if ((syncVarDirtyBits & 8192u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(playerNoteScore);
        }
        if ((syncVarDirtyBits & 16384u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.WritePackedUInt32((uint)playerLevel);
        }
        if ((syncVarDirtyBits & 32768u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.WritePackedUInt32((uint)playerDifficulty);
        }
        if ((syncVarDirtyBits & 65536u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.WritePackedUInt32((uint)playerDifficultyCategory);
        }
        if ((syncVarDirtyBits & 131072u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.WritePackedUInt32((uint)venueID);
        }
        if ((syncVarDirtyBits & 262144u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(venueUser);
        }
        if ((syncVarDirtyBits & 524288u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(venueName);
        }
        if ((syncVarDirtyBits & 1048576u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(venuePlayer);
        }
        if ((syncVarDirtyBits & 2097152u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(playerAvatarCustom);
        }
        if ((syncVarDirtyBits & 4194304u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            Unity.GeneratedNetworkCode._WriteGameStats_UNETPlayer(writer, currentStats);
        }
        if ((syncVarDirtyBits & 8388608u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(dupeName);
        }
        if ((syncVarDirtyBits & 16777216u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(completedSong);
        }
        if ((syncVarDirtyBits & 33554432u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                result = true;
            }
            writer.Write(playerFinished);
        }
        // The reader always starts with a mask, so one is written even when no field is dirty;
        // false reports that nothing changed.
        if (!result)
        {
            writer.WritePackedUInt32(syncVarDirtyBits);
        }
        return result;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // Reads the full state that OnSerialize writes for forceAll: same order, no mask.
        if (initialState)
        {
            connectionID = (int)reader.ReadPackedUInt32();
            playerGOName = reader.ReadString();
            // The enum goes as a plain 4-byte int, not packed, so it must be read with ReadInt32.
            currentGameState = (UNETGame.GameState)reader.ReadInt32();
            currentGameName = reader.ReadString();
            playerJoinID = (int)reader.ReadPackedUInt32();
            playerUser = reader.ReadString();
            playerName = reader.ReadString();
            displayPlayerName = reader.ReadString();
            uniquePlayerName = reader.ReadString();
            playerSongCount = (int)reader.ReadPackedUInt32();
            playerBestScore = (int)reader.ReadPackedUInt32();
            playerBestPercent = reader.ReadSingle();
            playerGameScore = reader.ReadSingle();
            playerNoteScore = reader.ReadSingle();
            playerLevel = (int)reader.ReadPackedUInt32();
            playerDifficulty = (int)reader.ReadPackedUInt32();
            playerDifficultyCategory = (int)reader.ReadPackedUInt32();
            venueID = (int)reader.ReadPackedUInt32();
            venueUser = reader.ReadString();
            venueName = reader.ReadString();
            venuePlayer = reader.ReadString();
            playerAvatarCustom = reader.ReadBoolean();
            // The generated reader must consume exactly what _WriteGameStats_UNETPlayer wrote, or
            // every field after it is misread.
            currentStats = Unity.GeneratedNetworkCode._ReadGameStats_UNETPlayer(reader);
            dupeName = reader.ReadBoolean();
            completedSong = reader.ReadBoolean();
            playerFinished = reader.ReadBoolean();
            return;
        }

        // This is the mask OnSerialize wrote. The fields follow in ascending bit order and only
        // for set bits, so the checks below must keep that order. The highest bit is 25, so the
        // cast to int stays positive.
        int num = (int)reader.ReadPackedUInt32();
        if ((num & 1) != 0)
        {
            connectionID = (int)reader.ReadPackedUInt32();
        }
        if ((num & 2) != 0)
        {
            playerGOName = reader.ReadString();
        }
        if ((num & 4) != 0)
        {
            currentGameState = (UNETGame.GameState)reader.ReadInt32();
        }
        if ((num & 8) != 0)
        {
            currentGameName = reader.ReadString();
        }
        if ((num & 16) != 0)
        {
            playerJoinID = (int)reader.ReadPackedUInt32();
        }
        if ((num & 32) != 0)
        {
            playerUser = reader.ReadString();
        }
        if ((num & 64) != 0)
        {
            playerName = reader.ReadString();
        }
        if ((num & 128) != 0)
        {
            displayPlayerName = reader.ReadString();
        }
        if ((num & 256) != 0)
        {
            uniquePlayerName = reader.ReadString();
        }
        if ((num & 512) != 0)
        {
            playerSongCount = (int)reader.ReadPackedUInt32();
        }
        if ((num & 1024) != 0)
        {
            playerBestScore = (int)reader.ReadPackedUInt32();
        }
        if ((num & 2048) != 0)
        {
            playerBestPercent = reader.ReadSingle();
        }
        if ((num & 4096) != 0)
        {
            playerGameScore = reader.ReadSingle();
        }
        if ((num & 8192) != 0)
        {
            playerNoteScore = reader.ReadSingle();
        }
        if ((num & 16384) != 0)
        {
            playerLevel = (int)reader.ReadPackedUInt32();
        }
        if ((num & 32768) != 0)
        {
            playerDifficulty = (int)reader.ReadPackedUInt32();
        }
        if ((num & 65536) != 0)
        {
            playerDifficultyCategory = (int)reader.ReadPackedUInt32();
        }
        if ((num & 131072) != 0)
        {
            venueID = (int)reader.ReadPackedUInt32();
        }
        if ((num & 262144) != 0)
        {
            venueUser = reader.ReadString();
        }
        if ((num & 524288) != 0)
        {
            venueName = reader.ReadString();
        }
        if ((num & 1048576) != 0)
        {
            venuePlayer = reader.ReadString();
        }
        if ((num & 2097152) != 0)
        {
            playerAvatarCustom = reader.ReadBoolean();
        }
        if ((num & 4194304) != 0)
        {
            currentStats = Unity.GeneratedNetworkCode._ReadGameStats_UNETPlayer(reader);
        }
        if ((num & 8388608) != 0)
        {
            dupeName = reader.ReadBoolean();
        }
        if ((num & 16777216) != 0)
        {
            completedSong = reader.ReadBoolean();
        }
        if ((num & 33554432) != 0)
        {
            playerFinished = reader.ReadBoolean();
        }
    }
}
