// Stand-in for ID TECH's SDK (IDTechSDK): Common's TLV and card-data parse helpers, doing real BER-TLV work.
// Tags and values are upper-case hex strings ("9F02" -> "000000000100"); a stream that breaks off is read up to its
// last whole tag. The simulated reader sends its EMV tags in the clear: they all count as "unencrypted".
// Reader frames read here (the reader's side is AugustaReader.Emv.cs):
//   notification:         STX 'N' <EVENT_NOTIFICATION_Types value> ETX
//   enhanced MSR format:  attribute (bit 7 set), track status, track 1/2/3 lengths, tracks-sent bits (0-2),
//                         encrypted-data bits (0-2 encrypted tracks, 3-5 SHA-1 hashes, 7 KSN), then the sent tracks
//                         (masked when encrypted), the encrypted tracks (padded to 8 bytes), the 20-byte hashes, the
//                         10-byte KSN.
using System;
using System.Collections.Generic;
using System.Linq;

namespace IDTechSDK
{
    public static partial class Common
    {
        // TLV data into { "unencrypted" : { tag : value } }
        public static Dictionary<string, Dictionary<string, string>> processTLV(byte[] tlv)
        {
            Dictionary<string, Dictionary<string, string>> kinds = new Dictionary<string, Dictionary<string, string>>();
            kinds["unencrypted"] = processTLVUnencrypted(tlv);
            return kinds;
        }

        public static Dictionary<string, string> processTLVUnencrypted(byte[] tlv)
        {
            Dictionary<string, string> tags = new Dictionary<string, string>();
            int index = 0;
            string tag, value;
            while ((index = readTag(tlv, index, out tag, out value)) > 0)
                tags[tag] = value;
            return tags;
        }

        // the tags of the stream are added to the data's unencrypted tags
        public static void processTLVStream(byte[] tlv, ref IDTTransactionData data)
        {
            if (data == null)
                data = new IDTTransactionData();
            data.emv_unencryptedTags = combineByteArrays(data.emv_unencryptedTags, encodeTagsNoSort(processTLVUnencrypted(tlv)));
        }

        // the tags as TLV data, in the order of their tags
        public static byte[] encodeTags(Dictionary<string, string> tags)
        {
            if (tags == null)
                return new byte[0];
            return encodeTagsNoSort(tags.OrderBy(t => t.Key, StringComparer.Ordinal).ToDictionary(t => t.Key, t => t.Value));
        }

        public static byte[] encodeTagsNoSort(Dictionary<string, string> tags)
        {
            List<byte> tlv = new List<byte>();
            if (tags == null)
                return tlv.ToArray();
            foreach (KeyValuePair<string, string> t in tags)
            {
                byte[] value = getByteArray(t.Value);
                tlv.AddRange(getByteArray(t.Key));
                if (value.Length > 0xFF)
                    tlv.AddRange(new byte[] { 0x82, (byte)(value.Length >> 8), (byte)value.Length });
                else if (value.Length > 0x7F)
                    tlv.AddRange(new byte[] { 0x81, (byte)value.Length });
                else
                    tlv.Add((byte)value.Length);
                tlv.AddRange(value);
            }
            return tlv.ToArray();
        }

        // the one tag at index into tag, the bytes it takes into length; gives its kind (0: unencrypted)
        public static int getNextTag(byte[] data, int index, ref Dictionary<string, string> tag, ref int length)
        {
            string name, value;
            int next = readTag(data, index, out name, out value);
            tag = new Dictionary<string, string>();
            if (next < 0)
            {
                length = Math.Max(1, (data == null ? 0 : data.Length) - index);
                return 0;
            }
            tag[name] = value;
            length = next - index;
            return 0;
        }

        public static bool checkNotification(byte[] data, ref EVENT_NOTIFICATION_Types notification)
        {
            if (data == null || data.Length != 4 || data[0] != 0x02 || data[1] != (byte)'N' || data[3] != 0x03)
                return false;
            notification = Enum.IsDefined(typeof(EVENT_NOTIFICATION_Types), (int)data[2]) ? (EVENT_NOTIFICATION_Types)data[2] : EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_UNKNOWN;
            return true;
        }

        // card data in the enhanced MSR format (see the top) into the data's msr_ fields
        public static void parserEnhancedEncryptionMSRFormat(IDTTransactionData data, byte[] cardData)
        {
            if (data == null || cardData == null || cardData.Length < 7)
                return;
            byte sent = cardData[5];
            byte encrypted = cardData[6];
            int[] lengths = { cardData[2], cardData[3], cardData[4] };
            string[] tracks = new string[3];
            byte[][] enc = new byte[3][];
            byte[][] hash = new byte[3][];
            int index = 7;
            for (int i = 0; i < 3; i++)
            {
                if ((sent >> i & 1) == 0)
                    lengths[i] = 0;
                else
                {
                    tracks[i] = byteToString(cardData, index, lengths[i]);
                    index += lengths[i];
                }
            }
            for (int i = 0; i < 3; i++)
            {
                if ((encrypted >> i & 1) == 1)
                {
                    int padded = (cardData[2 + i] + 7) / 8 * 8;
                    enc[i] = subBytes(cardData, index, padded);
                    index += padded;
                }
            }
            for (int i = 0; i < 3; i++)
            {
                if ((encrypted >> (i + 3) & 1) == 1)
                {
                    hash[i] = subBytes(cardData, index, 20);
                    index += 20;
                }
            }
            if ((encrypted & 0x80) == 0x80)
                data.msr_KSN = subBytes(cardData, index, 10);
            data.captureEncryptType = (encrypted & 0x07) != 0 ? CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_BDK : CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_NONE;
            data.msr_captureEncodeStatus = cardData[1];
            data.msr_track1 = tracks[0];
            data.msr_track2 = tracks[1];
            data.msr_track3 = tracks[2];
            data.msr_track1Length = lengths[0];
            data.msr_track2Length = lengths[1];
            data.msr_track3Length = lengths[2];
            data.msr_encTrack1 = enc[0];
            data.msr_encTrack2 = enc[1];
            data.msr_encTrack3 = enc[2];
            data.msr_hashTrack1 = hash[0];
            data.msr_hashTrack2 = hash[1];
            data.msr_hashTrack3 = hash[2];
        }

        // the index after the tag name at index (BER: 1F in the first byte, then bytes while bit 7 is set)
        internal static int tagEnd(byte[] data, int index)
        {
            if ((data[index++] & 0x1F) == 0x1F)
            {
                while (index < data.Length && (data[index++] & 0x80) == 0x80)
                {
                }
            }
            return index;
        }

        // the TLV at index: its tag and value in hex; gives the index after it, or -1 when there is no whole TLV
        static int readTag(byte[] data, int index, out string tag, out string value)
        {
            tag = null;
            value = null;
            if (data == null || index >= data.Length)
                return -1;
            int start = index;
            index = tagEnd(data, index);
            if (index >= data.Length)
                return -1;
            tag = getHexStringFromBytes(subBytes(data, start, index - start));
            int length = data[index++];
            if (length == 0x81 || length == 0x82)
            {
                int count = length - 0x80;
                if (index + count > data.Length)
                    return -1;
                length = 0;
                for (int i = 0; i < count; i++)
                    length = length * 256 + data[index++];
            }
            else if (length > 0x7F)
                return -1;
            if (index + length > data.Length)
                return -1;
            value = getHexStringFromBytes(subBytes(data, index, length));
            return index + length;
        }
    }
}
