// Stand-in for ID TECH's SDK (IDTechSDK): the simulated Augusta KB's EMV part (see the top of AugustaReader.cs for
// how commands arrive). It keeps the EMV terminal's state, empty at power-up: terminal data (the terminal ID is its
// tag 9F1C), AIDs with their TLV data, CAPKs (by RID and index), CRL entries (RID, index, serial: 9 bytes) and the
// transaction, and answers Augusta_emv's commands 72 46 .. and 72 49 .. from it (72 53 01 28 / 72 52 02 28, the major
// configuration, is AugustaReader.Modules.cs's configuration family). Lengths in commands and replies: low byte first.
// What is not held answers NAK ERROR_NOT_FOUND; a transaction command (cancel among them) without a transaction NAK
// ERROR_NO_TRANSACTION. 72 46 07 02 clears the transaction log (the last transaction's tags).
// Data the reader sends by itself (Send, handed by the host to IDT_Device.processReceivedData; held while the host
// has paused listening, until it resumes; Common.Tlv.cs reads the frames):
//   a swipe (Swipe(card tracks in ASCII, "%..?;..?;..?")) as MSR data: in plaintext 01 00 00 <tracks 1 and 2> when the
//   swipe encryption setting 0x4C is unset or '0', else in the enhanced MSR format: masked tracks, the tracks TDES-CBC
//   encrypted under the reader's data key, their SHA-1 hashes and the KSN (counting up a swipe);
//   a swipe while a transaction is started ends it: 03 <result> 00 <length hi lo> <len1 track1 len2 track2 TLVs>;
//   a transaction the host completed ends the same way, no tracks, ReplyTime after the reader's ACK: approved
//   (online) when the host was reached and answered 8A "3030", else declined (online, or offline when not reached);
//   a transaction cancelled: the notification STX 'N' <EVENT_NOTIFICATION_CANCEL_TRANSACTION> ETX.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace IDTechSDK
{
    public static partial class AugustaReader
    {
        public const byte SWIPE_ENCRYPTION = 0x4C;
        public const int ERROR_NOT_FOUND = 0x0040;
        public const int ERROR_NO_TRANSACTION = 0x0041;
        public const int ReplyTime = 100;  // ms

        public static string EmvKernelVersion = "Augusta EMV L2 Kernel v1.00";
        public static byte[] TerminalData;
        public static readonly Dictionary<string, byte[]> Aids = new Dictionary<string, byte[]>();
        public static readonly Dictionary<string, byte[]> Capks = new Dictionary<string, byte[]>();
        public static readonly List<string> Crls = new List<string>();
        // the transaction's tags (the start's, the card's, the host's); TransactionStarted while it awaits a card
        public static Dictionary<string, string> TransactionTags;
        public static bool TransactionStarted;

        static readonly byte[] dataKey = Common.getByteArray("0123456789ABCDEFFEDCBA9876543210");
        static int swipeCounter;
        static readonly Queue<byte[]> held = new Queue<byte[]>();

        static partial void powerUpEmv()
        {
            TerminalData = new byte[0];
            Aids.Clear();
            Capks.Clear();
            Crls.Clear();
            TransactionTags = null;
            TransactionStarted = false;
            held.Clear();
        }

        // the reader sends data to the host
        public static void Send(byte[] data)
        {
            if (!open)
                return;
            if (!Profile.listening)
                held.Enqueue(data);
            else
                IDT_Device.processReceivedData(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA, data);
        }

        // the host listens again: what the reader sent meanwhile
        internal static void SendHeld()
        {
            while (held.Count > 0 && Profile.listening)
                Send(held.Dequeue());
        }

        static byte[] answerEmv(byte[] cmd)
        {
            if (cmd[0] != 0x72 || cmd.Length < 3)
                return null;
            if (cmd[1] == 0x49)  // the host's answer to an EMV callback; a cardholder verification result has no reply
                return !TransactionStarted ? Nak(ERROR_NO_TRANSACTION) : cmd[2] == 0x04 ? new byte[0] : Ack();
            if (cmd[1] != 0x46)
                return null;
            int op = cmd.Length > 3 ? cmd[3] : 0;
            switch (cmd[2])
            {
                case 0x01:
                    return answerAid(op, cmd);
                case 0x02:
                    return answerTerminalData(op, cmd);
                case 0x03:  // AID list: count, then each AID with its length
                    List<byte> list = new List<byte> { Common.ACK, (byte)Aids.Count, (byte)(Aids.Count >> 8) };
                    foreach (string aid in Aids.Keys)
                        list.AddRange(withLength(Common.getByteArray(aid)));
                    return list.ToArray();
                case 0x04:
                    return answerCapk(op, cmd);
                case 0x05:
                    return answerTransaction(op, cmd);
                case 0x06:  // cancel
                    if (!TransactionStarted)
                        return Nak(ERROR_NO_TRANSACTION);
                    Send(new byte[] { STX, (byte)'N', (byte)EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_CANCEL_TRANSACTION, ETX });
                    TransactionStarted = false;
                    return Ack();
                case 0x07:  // transaction result: the asked tags the transaction has; 07 02 clears the transaction log
                    if (op == 0x02)
                    {
                        if (!TransactionStarted)
                            TransactionTags = null;
                        return Ack();
                    }
                    if (TransactionTags == null)
                        return Nak(ERROR_NO_TRANSACTION);
                    Dictionary<string, string> found = new Dictionary<string, string>();
                    string value;
                    for (int i = 6; i < cmd.Length; )
                    {
                        int end = Common.tagEnd(cmd, i);
                        string tag = Common.getHexStringFromBytes(Common.subBytes(cmd, i, end - i));
                        if (TransactionTags.TryGetValue(tag, out value))
                            found[tag] = value;
                        i = end;
                    }
                    return Ack(Common.encodeTagsNoSort(found));
                case 0x08:
                    return op == 0x02 ? Ack(Encoding.ASCII.GetBytes(EmvKernelVersion)) : null;
                case 0x09:  // check values: SHA-1 of the kernel version, of the terminal data
                    return Ack(SHA1.Create().ComputeHash(op == 0x01 ? Encoding.ASCII.GetBytes(EmvKernelVersion) : TerminalData));
                case 0x85:
                    return answerCrl(op, cmd);
            }
            return null;
        }

        // 01 03 name-length name tag-count TLVs (set), 01 01 / 01 02 length AID (retrieve / remove), 01 04 remove all
        static byte[] answerAid(int op, byte[] cmd)
        {
            if (op == 0x04)
            {
                Aids.Clear();
                return Ack();
            }
            if (cmd.Length < 6 || cmd.Length < 6 + length(cmd, 4))
                return Nak(ERROR_BAD_LENGTH);
            string aid = Common.getHexStringFromBytes(Common.subBytes(cmd, 6, length(cmd, 4)));
            if (op == 0x03)
            {
                int at = 6 + length(cmd, 4);
                byte[] tlv = Common.subBytes(cmd, at + 2, cmd.Length);
                if (cmd.Length < at + 2 || tlv.Length == 0 || Common.processTLVUnencrypted(tlv).Count != length(cmd, at))
                    return Nak(ERROR_BAD_LENGTH);
                Aids[aid] = tlv;
                return Ack();
            }
            if (!Aids.ContainsKey(aid))
                return Nak(ERROR_NOT_FOUND);
            if (op == 0x01)
                return Ack(withLength(Aids[aid]));
            Aids.Remove(aid);
            return Ack();
        }

        // 02 03 tag-count TLVs (set), 02 01 retrieve, 02 02 remove; one tag: 02 04 tag (read: ACK, the command, the
        // value's length, the value), 02 05 tag length value (write)
        static byte[] answerTerminalData(int op, byte[] cmd)
        {
            if ((op == 0x04 || op == 0x05) && cmd.Length > 5)
            {
                int end = Common.tagEnd(cmd, 4);
                string tag = Common.getHexStringFromBytes(Common.subBytes(cmd, 4, end - 4));
                Dictionary<string, string> tags = Common.processTLVUnencrypted(TerminalData);
                string value;
                if (op == 0x04)
                    return tags.TryGetValue(tag, out value) ? Common.combineByteArrays(Ack(cmd), withLength(Common.getByteArray(value))) : Nak(ERROR_NOT_FOUND);
                if (cmd.Length != end + 2 + length(cmd, end))
                    return Nak(ERROR_BAD_LENGTH);
                tags[tag] = Common.getHexStringFromBytes(Common.subBytes(cmd, end + 2, cmd.Length));
                TerminalData = Common.encodeTagsNoSort(tags);
                return Ack();
            }
            if (op == 0x03)
            {
                byte[] tlv = Common.subBytes(cmd, 6, cmd.Length);
                if (cmd.Length < 7 || Common.processTLVUnencrypted(tlv).Count != length(cmd, 4))
                    return Nak(ERROR_BAD_LENGTH);
                TerminalData = tlv;
                return Ack();
            }
            if (op == 0x02)
            {
                TerminalData = new byte[0];
                return Ack();
            }
            return TerminalData.Length == 0 ? Nak(ERROR_NOT_FOUND) : Ack(withLength(TerminalData));
        }

        // 04 03 key 00 00 (set: the key starts with its RID and index), 04 01 / 04 02 RID index (retrieve / remove),
        // 04 04 remove all, 04 05 list of RID and index
        static byte[] answerCapk(int op, byte[] cmd)
        {
            if (op == 0x04)
            {
                Capks.Clear();
                return Ack();
            }
            if (op == 0x05)
                return Ack(withLength(Common.getByteArray(string.Concat(Capks.Keys))));
            if (op == 0x03)
            {
                if (cmd.Length < 4 + 7 + 2)
                    return Nak(ERROR_BAD_LENGTH);
                byte[] key = Common.subBytes(cmd, 4, cmd.Length - 6);
                Capks[Common.getHexStringFromBytes(Common.subBytes(key, 0, 6))] = key;
                return Ack();
            }
            string id = Common.getHexStringFromBytes(Common.subBytes(cmd, 4, 6));
            if (cmd.Length != 10)
                return Nak(ERROR_BAD_LENGTH);
            if (!Capks.ContainsKey(id))
                return Nak(ERROR_NOT_FOUND);
            if (op == 0x01)
                return Ack(Capks[id]);
            Capks.Remove(id);
            return Ack();
        }

        // 85 03 length entries 00 00 (add), 85 01 list, 85 02 length entries (remove), 85 04 remove all
        static byte[] answerCrl(int op, byte[] cmd)
        {
            if (op == 0x04)
            {
                Crls.Clear();
                return Ack();
            }
            if (op == 0x01)
                return Ack(withLength(Common.getByteArray(string.Concat(Crls))));
            int n = cmd.Length >= 6 ? length(cmd, 4) : 0;
            if (n == 0 || n % 9 != 0 || cmd.Length < 6 + n)
                return Nak(ERROR_BAD_LENGTH);
            string[] entries = Enumerable.Range(0, n / 9).Select(i => Common.getHexStringFromBytes(Common.subBytes(cmd, 6 + i * 9, 9))).ToArray();
            if (op == 0x03)
            {
                Crls.AddRange(entries.Where(e => !Crls.Contains(e)));
                return Ack();
            }
            if (!entries.All(Crls.Contains))
                return Nak(ERROR_NOT_FOUND);
            Crls.RemoveAll(entries.Contains);
            return Ack();
        }

        // 05 01 fallback timeout timeout TLVs (start), 05 02 force-online timeout TLVs (authenticate),
        // 05 03 host-response TLVs (complete: the transaction ends)
        static byte[] answerTransaction(int op, byte[] cmd)
        {
            if (op == 0x01)
            {
                if (cmd.Length < 9)
                    return Nak(ERROR_BAD_LENGTH);
                TransactionTags = Common.processTLVUnencrypted(Common.subBytes(cmd, 9, cmd.Length));
                TransactionStarted = true;
                return Ack();
            }
            if (!TransactionStarted)
                return Nak(ERROR_NO_TRANSACTION);
            foreach (KeyValuePair<string, string> t in Common.processTLVUnencrypted(Common.subBytes(cmd, op == 0x02 ? 7 : 5, cmd.Length)))
                TransactionTags[t.Key] = t.Value;
            if (op == 0x03)
            {
                string answer;
                // The outcome rests only on the host's 8A here, with no card to ask. In EMV the
                // card's second GENERATE AC can still decline a transaction the host approved.
                bool reached = cmd.Length > 4 && cmd[4] == 0x01;
                EMV_RESULT_CODE code = !reached ? EMV_RESULT_CODE.EMV_RESULT_ONL_DECLINED_BYTERMINAL_OFFLN
                    : TransactionTags.TryGetValue("8A", out answer) && answer == "3030" ? EMV_RESULT_CODE.EMV_RESULT_ONL_APPROVED_BYTERMINAL_ONL
                    : EMV_RESULT_CODE.EMV_RESULT_ONL_DECLINED_BYTERMINAL_ONL;
                byte[] result = transactionResult(code, "", "");
                System.Threading.Tasks.Task.Delay(ReplyTime).ContinueWith(t => Send(result));
            }
            return Ack();
        }

        static partial void swipedEmv(byte[] data)
        {
            string[] tracks = splitTracks(Encoding.ASCII.GetString(data));
            byte[] setting = GetSetting(SWIPE_ENCRYPTION);
            if (TransactionStarted)
            {
                // the card's PAN (5A) joins the transaction's tags
                string pan = new string(tracks[1].Skip(1).TakeWhile(char.IsDigit).ToArray());
                TransactionTags["5A"] = pan.Length % 2 == 0 ? pan : pan + "F";
                Send(transactionResult(EMV_RESULT_CODE.EMV_RESULT_MSD_SUCCESSFULL, tracks[0], tracks[1]));
            }
            else if (setting != null && setting.Length > 0 && setting[0] != (byte)'0')
                Send(encryptedSwipe(tracks));
            else
                Send(Encoding.ASCII.GetBytes("\u0001\0\0" + tracks[0] + tracks[1]));
        }

        // the card's tracks: "%..?" first is track 1, the others follow
        static string[] splitTracks(string card)
        {
            string[] tracks = { "", "", "" };
            int n = 0;
            foreach (string part in card.Split(new[] { '?' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (n == 0 && !part.StartsWith("%"))
                    n = 1;
                if (n < 3)
                    tracks[n++] = part.Trim() + "?";
            }
            return tracks;
        }

        // the transaction ends: its result, the card's tracks (none when the host completed it) and its tags
        static byte[] transactionResult(EMV_RESULT_CODE code, string track1, string track2)
        {
            TransactionStarted = false;
            List<byte> data = new List<byte>();
            data.AddRange(withCount(Encoding.ASCII.GetBytes(track1)));
            data.AddRange(withCount(Encoding.ASCII.GetBytes(track2)));
            data.AddRange(Common.encodeTags(TransactionTags));
            byte[] head = { 0x03, (byte)code, 0x00, (byte)(data.Count >> 8), (byte)data.Count };
            return Common.combineByteArrays(head, data.ToArray());
        }

        static byte[] encryptedSwipe(string[] tracks)
        {
            byte present = 0;
            List<byte> masked = new List<byte>(), encrypted = new List<byte>(), hashes = new List<byte>();
            TripleDES des = TripleDES.Create();
            des.Key = dataKey;
            des.IV = new byte[8];
            des.Padding = PaddingMode.Zeros;
            for (int i = 0; i < 3; i++)
            {
                if (tracks[i].Length == 0)
                    continue;
                present |= (byte)(1 << i);
                byte[] clear = Encoding.ASCII.GetBytes(tracks[i]);
                masked.AddRange(Encoding.ASCII.GetBytes(mask(tracks[i])));
                // Every swipe is encrypted under the one fixed dataKey while only the KSN's
                // counter moves. A DUKPT reader derives a new key from each KSN.
                encrypted.AddRange(des.CreateEncryptor().TransformFinalBlock(clear, 0, clear.Length));
                hashes.AddRange(SHA1.Create().ComputeHash(clear));
            }
            swipeCounter++;
            byte[] ksn = Common.getByteArray("FFFF9876543210E0" + swipeCounter.ToString("X4"));
            byte[] head = { 0x80, present, (byte)tracks[0].Length, (byte)tracks[1].Length, (byte)tracks[2].Length, present, (byte)(present | present << 3 | 0x80) };
            return head.Concat(masked).Concat(encrypted).Concat(hashes).Concat(ksn).ToArray();
        }

        // the PAN (the first run of 12 or more digits) shows its first 6 and last 4 digits
        static string mask(string track)
        {
            char[] c = track.ToCharArray();
            int start = 0;
            while (start < c.Length && !char.IsDigit(c[start]))
                start++;
            int end = start;
            while (end < c.Length && char.IsDigit(c[end]))
                end++;
            for (int i = start + 6; end - start >= 12 && i < end - 4; i++)
                c[i] = '*';
            return new string(c);
        }

        static int length(byte[] cmd, int index)
        {
            return index + 1 < cmd.Length ? cmd[index] | cmd[index + 1] << 8 : 0;
        }

        static byte[] withLength(byte[] data)
        {
            return Common.combineByteArrays(new byte[] { (byte)data.Length, (byte)(data.Length >> 8) }, data);
        }

        static byte[] withCount(byte[] data)
        {
            return Common.combineByteArrays(new byte[] { (byte)data.Length }, data);
        }
    }
}
