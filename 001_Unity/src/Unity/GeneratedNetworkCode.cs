/*
 * Reads and writes two UNET types on the wire: UNETGame's player-info sync list and UNETPlayer's
 * GameStats. The list is framed as a ushort count followed by each item through the list's own
 * SerializeItem and DeserializeItem. GameStats is sent as five packed unsigned integers and then
 * two singles, and the read side must take the fields in exactly that write order.
 */
namespace Unity
{
    using System.Runtime.InteropServices;
    using UnityEngine.Networking;
    using UnityEngine.Networking.Match;

    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class GeneratedNetworkCode
    {
        public static void _ReadStructSyncListPlayerInfo_UNETGame(NetworkReader reader, UNETGame.SyncListPlayerInfo instance)
        {
            ushort num = reader.ReadUInt16();
            instance.Clear();
            for (ushort i = 0; i < num; i = (ushort) (i + 1))
            {
                // The list read replaces the old contents: it is cleared first and the items are
                // added with AddInternal as they are read, so the order matches the writer's.
                instance.AddInternal(instance.DeserializeItem(reader));
            }
        }

        public static void _WriteGameStats_UNETPlayer(NetworkWriter writer, UNETPlayer.GameStats value)
        {
            // WritePackedUInt32 writes a variable-length encoding, so small counts take fewer
            // bytes than a fixed four-byte integer.
            writer.WritePackedUInt32((uint) value.notesHit);
            writer.WritePackedUInt32((uint) value.notesTotal);
            writer.WritePackedUInt32((uint) value.holdsHit);
            writer.WritePackedUInt32((uint) value.holdsTotal);
            writer.WritePackedUInt32((uint) value.misses);
            // average and score follow the five counts as full four-byte floats.
            writer.Write(value.average);
            writer.Write(value.score);
        }

        public static void _WriteStructSyncListPlayerInfo_UNETGame(NetworkWriter writer, UNETGame.SyncListPlayerInfo value)
        {
            // The count travels as a ushort, and the loop counter is ushort to match it.
            ushort count = (ushort) value.Count;
            writer.Write(count);
            for (ushort i = 0; i < count; i = (ushort) (i + 1))
            {
                value.SerializeItem(writer, value.GetItem(i));
            }
        }

        public static UNETPlayer.GameStats _ReadGameStats_UNETPlayer(NetworkReader reader)
        {
            // Object-initializer assignments run left to right, so the fields are read in the same
            // sequence they were written.
            return new UNETPlayer.GameStats { notesHit = (ushort) reader.ReadPackedUInt32(), 
                                              notesTotal = (ushort) reader.ReadPackedUInt32(), 
                                              holdsHit = (ushort) reader.ReadPackedUInt32(), 
                                              holdsTotal = (ushort) reader.ReadPackedUInt32(), 
                                              misses = (ushort) reader.ReadPackedUInt32(), 
                                              average = reader.ReadSingle(), 
                                              score = reader.ReadSingle() };
        }
    }
}
