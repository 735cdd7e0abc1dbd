/*
 * Sends EMV commands to a card reader and turns the replies into RETURN_CODE values and payloads.
 * Each public static method builds a hex command string, converts it with Common.getByteArray,
 * sends it through IDTechComm.sendCommand, and copies any payload into a ref argument. The first
 * byte of a reply decides the outcome: ACK is success, and a NAK of 3, 6 or 7 bytes carries a
 * two-byte error code. The transaction calls run in order: emv_startTransaction stores the
 * force-online flag and timeout in IDT_Device for emv_authenticateTransaction, and
 * emv_completeTransaction or emv_cancelTransaction ends the flow. Along the way they share
 * IDT_Device.emvEvent, the connection's processingEMV flag, IDT_Device._ledStatus and the listener
 * pause/resume calls on Profile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Reflection;
using IDTechSDK;

namespace Augusta_emv
{
    /// <summary>
    /// Every member is static, so each call acts on the shared IDT_Device, IDTechComm and Profile
    /// state, not on an instance of this class.
    /// </summary>
    class IDTech_emv
    {
        /// <summary>
        /// Set to DateTime.Now right after a successful send in emv_startTransaction,
        /// emv_authenticateTransaction and emv_completeTransaction, before the reply status is
        /// examined.
        /// </summary>
        private static DateTime emvStart;

        /// <summary>
        /// Both values are read from the version resource of the assembly that holds this code, so
        /// the text describes this library rather than the program that loads it.
        /// </summary>
        public static string DLL_Version()
        {
            string name = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

            // The text is the product name, then ", Version " and the file version, ending with a
            // CR LF pair.
            return String.Format("{0}, Version {1}\r\n", name, version);
        }

        /// <summary>
        /// Reads the terminal ID from the reader and decodes it as UTF-8 text into response;
        /// response keeps its incoming value on every failure path.
        /// </summary>
        public static RETURN_CODE emv_getTerminalID(ref string response)
        {
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            // getByteArray turns the hex literal into bytes, and the guard below returns FAILED if
            // that gives fewer than two bytes. Each method in this class repeats this check.
            packet = Common.getByteArray("724602049F1C");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            // A transport-level failure is passed straight back to the caller, before any reply
            // byte is examined.
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            // When the reply is not an ACK, an error code is built from bytes 1 and 2 in
            // big-endian order, but only if the reply is a NAK of length 3, 6 or 7. For example,
            // NAK 0x12 0x34 gives code 0x1234. Any other non-ACK shape becomes
            // DEVICE_UNKOWN_FAILURE.
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK || OUT_data.Length < 2)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            // In this reply, byte 7 holds the ID length and the ID starts at byte 9. A length byte
            // of 8 copies bytes 9 through 16.
            byte[] terminalID = new byte[OUT_data[7]];
            Array.Copy(OUT_data, 9, terminalID, 0, terminalID.Length);
            response = Encoding.UTF8.GetString(terminalID);
            return rt;
        }

        /// <summary>
        /// Returns the payload after the status byte as a hex string, so an ACK followed by 4 data
        /// bytes gives 8 hex digits.
        /// </summary>
        public static RETURN_CODE emv_getEMVKernelCheckValue(ref string response)
        {
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("72460901");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK || OUT_data.Length < 2)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            // With skip at 0, only the leading status byte is dropped. Raising skip would drop
            // that many more bytes from the front of the payload.
            int skip = 0;
            byte[] value = new byte[OUT_data.Length - 1 - skip];
            for (int i = 0; i < (OUT_data.Length - 1 - skip); i++)
                value[i] = OUT_data[i + skip + 1];
            response = Common.getHexStringFromBytes(value);
            return rt;
        }

        /// <summary>
        /// Same reply handling as emv_getEMVKernelCheckValue, sent with a different sub-command;
        /// the bytes after the status byte come back as hex.
        /// </summary>
        public static RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response)
        {
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("72460902");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK || OUT_data.Length < 2)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            // Copies the reply from index 1 onward; value has one byte fewer than OUT_data.
            int skip = 0;
            byte[] value = new byte[OUT_data.Length - 1 - skip];
            for (int i = 0; i < (OUT_data.Length - 1 - skip); i++)
                value[i] = OUT_data[i + skip + 1];
            response = Common.getHexStringFromBytes(value);
            return rt;
        }

        /// <summary>
        /// Returns the bytes after the status byte decoded as ASCII text. There is no length field,
        /// so the whole remaining reply becomes the string.
        /// </summary>
        public static RETURN_CODE emv_getEMVKernelVersion(ref string response)
        {
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("72460802");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK || OUT_data.Length < 2)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            // The payload runs from byte 1 to the end of the reply. A 10-byte reply yields a
            // 9-character version string.
            byte[] value = new byte[OUT_data.Length - 1];
            for (int i = 0; i < (OUT_data.Length - 1); i++)
                value[i] = OUT_data[i + 1];
            response = Encoding.ASCII.GetString(value);
            return rt;
        }

        /// <summary>
        /// Removes the application entry matching the given AID. A null or empty AID is rejected
        /// before anything is sent.
        /// </summary>
        public static RETURN_CODE emv_removeApplicationData(byte[] AID)
        {
            if (AID == null) return RETURN_CODE.LIB_PARAM_INVALID;
            if (AID.Length == 0) return RETURN_CODE.LIB_PARAM_INVALID;
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            // The AID length goes out as one hex byte followed by 00, which is a low/high length
            // pair with a zero high byte, as emv_setCRL writes in full. A 7-byte AID is sent as 07
            // 00 followed by its bytes.
            packet = Common.getByteArray("72460102" + AID.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(AID));
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            // This command returns no payload, so the status byte alone decides success, and no
            // minimum reply length is required.
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// The capk bytes are sent as given, with no length prefix, so the caller's array must
        /// already be laid out the way the reader expects the key identifier.
        /// </summary>
        public static RETURN_CODE emv_removeCAPK(byte[] capk)
        {
            if (capk == null) return RETURN_CODE.LIB_PARAM_INVALID;
            if (capk.Length == 0) return RETURN_CODE.LIB_PARAM_INVALID;
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            // The hex form of capk is appended directly after the command bytes.
            packet = Common.getByteArray("72460402" + Common.getHexStringFromBytes(capk));
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Removes the CRL entries in crlList, which is rejected if it is null or empty.
        /// </summary>
        public static RETURN_CODE emv_removeCRL(byte[] crlList)
        {
            if (crlList == null) return RETURN_CODE.LIB_PARAM_INVALID;
            if (crlList.Length == 0) return RETURN_CODE.LIB_PARAM_INVALID;
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            // Same one-byte length plus 00 prefix as emv_removeApplicationData, so a 12-byte list
            // is preceded by 0C 00.
            packet = Common.getByteArray("72468502" + crlList.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(crlList));
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Removes all CRL entries with a fixed command that has no parameters; success is a bare
        /// ACK.
        /// </summary>
        public static RETURN_CODE emv_removeAllCRL()
        {
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("72468504");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Clears the terminal data with a fixed command; the result depends only on the reply's
        /// status byte.
        /// </summary>
        public static RETURN_CODE emv_removeTerminalData()
        {
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("72460202");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Removes every stored CAPK with a fixed command; the outcome comes from the reply's
        /// status byte.
        /// </summary>
        public static RETURN_CODE emv_removeAllCAPK()
        {
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("72460404");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Removes all application data entries with a fixed command.
        /// </summary>
        public static RETURN_CODE emv_removeAllApplicationData()
        {
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("72460104");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Parses the reader's AID list into one byte array per AID.
        /// </summary>
        public static RETURN_CODE emv_retrieveAIDList(ref byte[][] response)
        {
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("72460301");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK || OUT_data.Length < 2)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            // Byte 1 is the AID count. Entries start at index 3, and each one is a length byte, a
            // second byte that is skipped, then the AID bytes. For ACK 02 00 | 05 00 a1..a5 | 07
            // 00 b1..b7, the first entry reads length 5 at offset 3 and copies offsets 5 to 9. The
            // second reads length 7 at offset 10 and copies offsets 12 to 18.
            response = new byte[OUT_data[1]][];
            int offset = 3;
            for (int i = 0; i < response.Length; i++)
            {
                response[i] = new byte[OUT_data[offset]];
                // Skipping two bytes steps over the length byte and its companion byte, leaving
                // offset on the first AID byte.
                offset += 2;
                for (int j = 0; j < response[i].Length; j++)
                    response[i][j] = OUT_data[offset++];
            }

            return rt;
        }

        /// <summary>
        /// Asks the reader for the listed tags from the last transaction and parses the returned
        /// TLV stream into a new IDTTransactionData.
        /// </summary>
        public static RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref IDTTransactionData tlv)
        {
            if (tags == null) return RETURN_CODE.LIB_PARAM_INVALID;
            if (tags.Length == 0) return RETURN_CODE.LIB_PARAM_INVALID;
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            // The tag list is sent with the same one-byte length plus 00 prefix, so 3 tag bytes
            // are preceded by 03 00.
            packet = Common.getByteArray("72460701" + tags.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(tags));
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            byte[] emvData = null;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK || OUT_data.Length < 2)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }

            // Everything after the status byte is treated as the TLV stream; skip at 0 drops
            // nothing further.
            int skip = 0;
            emvData = new byte[OUT_data.Length - 1 - skip];
            Array.Copy(OUT_data, 1 + skip, emvData, 0, emvData.Length);

            // tlv is always replaced with a fresh object on success, even when the reply holds no
            // tags. emvData is never null at this point, so processTLVStream always runs.
            tlv = new IDTTransactionData();
            if (emvData != null)
                Common.processTLVStream(emvData, ref tlv);

            return rt;
        }

        /// <summary>
        /// Stores application data under name. Both arrays must be non-null and non-empty, and tlv
        /// must parse into at least one tag.
        /// </summary>
        public static RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv)
        {
            if (name == null || tlv == null) return RETURN_CODE.LIB_PARAM_INVALID;
            if (name.Length == 0 || tlv.Length == 0) return RETURN_CODE.LIB_PARAM_INVALID;
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            // The TLV is parsed only to count its tags; the original bytes, not the parsed
            // dictionary, are what get sent.
            Dictionary<string, string> lookup = Common.processTLVUnencrypted(tlv);
            if (lookup == null)
                return RETURN_CODE.LIB_PARAM_INVALID;
            if (lookup.Count == 0)
                return RETURN_CODE.LIB_PARAM_INVALID;
            // Layout: name length and 00, name bytes, tag count and 00, then the raw TLV. A 7-byte
            // name and 3 tags give 07 00 [name] 03 00 [tlv].
            packet = Common.getByteArray("72460103" + name.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(name) + lookup.Count.ToString("X2") + "00" + Common.getHexStringFromBytes(tlv));
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            // Unlike the other configuration calls, this send passes an extra value of 2000 to
            // sendCommand.
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true, 2000);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Sets the terminal ID. Exactly 8 characters are accepted; anything else, or null, returns
        /// LIB_PARAM_INVALID.
        /// </summary>
        public static RETURN_CODE emv_setTerminalID(string terminalID)
        {
            if (terminalID == null) return RETURN_CODE.LIB_PARAM_INVALID;
            if (terminalID.Length != 8) return RETURN_CODE.LIB_PARAM_INVALID;
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            // The fixed 08 00 is the length pair for the 8-character ID. stringToHexString
            // converts the characters to hex, and the resulting bytes follow.
            packet = Common.getByteArray("724602059F1C0800" + Common.stringToHexString(terminalID));
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Reads the terminal configuration number from the reply and stores it in configuration.
        /// </summary>
        public static RETURN_CODE emv_getTerminalMajorConfiguration(ref int configuration)
        {
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("72520228");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK || OUT_data.Length < 2)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            // Byte 7 is an ASCII digit, so subtracting '0' gives its value. For example, 0x33
            // ('3') becomes 3.
            configuration = OUT_data[7] - '0';
            return rt;
        }

        /// <summary>
        /// Writes the terminal configuration number. Only 1 through 5 are accepted.
        /// </summary>
        public static RETURN_CODE emv_setTerminalMajorConfiguration(int configuration)
        {
            if (configuration < 1 || configuration > 5) return RETURN_CODE.LIB_PARAM_INVALID;
            // The initial contents of OUT_data are replaced by the reply, so the seed byte does
            // not affect the result.
            byte[] OUT_data = new byte[] { (byte)configuration };
            byte[] packet = new byte[1];
            // The digit is appended after a literal 3, so configuration 4 produces hex ...0134,
            // sending a 01 byte followed by 0x34, the ASCII code for '4'. This mirrors the ASCII
            // digit that emv_getTerminalMajorConfiguration reads back.
            packet = Common.getByteArray("72530128013" + configuration.ToString());
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Clears the reader's transaction log with a fixed command. The outcome comes only from
        /// the status byte.
        /// </summary>
        public static RETURN_CODE emv_clearTransactionLog()
        {
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("72460702");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Replaces the terminal data with the given TLV, which must be non-null, non-empty and
        /// contain at least one parseable tag.
        /// </summary>
        public static RETURN_CODE emv_setTerminalData(byte[] tlv)
        {
            if (tlv == null) return RETURN_CODE.LIB_PARAM_INVALID;
            if (tlv.Length == 0) return RETURN_CODE.LIB_PARAM_INVALID;

            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            Dictionary<string, string> lookup = Common.processTLVUnencrypted(tlv);
            if (lookup == null)
                return RETURN_CODE.LIB_PARAM_INVALID;
            if (lookup.Count == 0)
                return RETURN_CODE.LIB_PARAM_INVALID;
            // The tag count is written as a one-byte count with a 00 byte after it, followed by
            // the unchanged TLV bytes. Five tags give 05 00.
            packet = Common.getByteArray("72460203" + lookup.Count.ToString("X2") + "00" + Common.getHexStringFromBytes(tlv));
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Sends a CAPK record as given, with no length prefix, and rejects a null or empty key.
        /// </summary>
        public static RETURN_CODE emv_setCAPK(byte[] key)
        {
            if (key == null) return RETURN_CODE.LIB_PARAM_INVALID;
            if (key.Length == 0) return RETURN_CODE.LIB_PARAM_INVALID;
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            // Two zero bytes are appended after the key data on every call.
            packet = Common.getByteArray("72460403" + Common.getHexStringFromBytes(key) + "0000");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Adds a CRL list and rejects a null or empty array.
        /// </summary>
        public static RETURN_CODE emv_setCRL(byte[] list)
        {
            if (list == null) return RETURN_CODE.LIB_PARAM_INVALID;
            if (list.Length == 0) return RETURN_CODE.LIB_PARAM_INVALID;

            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            // The length is split into low and high bytes, sent low first. A 300-byte list
            // (0x012C) is sent as 2C 01.
            int Lbyte = list.Length & 0x00FF;
            int Hbyte = (list.Length >> 8) & 0x00FF;

            // As in emv_setCAPK, two zero bytes follow the payload.
            packet = Common.getByteArray("72468503" + Lbyte.ToString("X2") + Hbyte.ToString("X2") + Common.getHexStringFromBytes(list) + "0000");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Fetches the stored TLV for one AID into tlv.
        /// </summary>
        public static RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            if (AID == null) return RETURN_CODE.LIB_PARAM_INVALID;
            if (AID.Length == 0) return RETURN_CODE.LIB_PARAM_INVALID;
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("72460101" + AID.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(AID));
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK || OUT_data.Length < 2)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            // The first three reply bytes are dropped: the status byte plus two more bytes. A
            // 20-byte reply yields 17 TLV bytes.
            tlv = new byte[OUT_data.Length - 3];
            for (int i = 0; i < tlv.Length; i++)
                tlv[i] = OUT_data[i + 3];

            return rt;
        }

        /// <summary>
        /// Fetches one CAPK. The identifier must be exactly 6 bytes.
        /// </summary>
        public static RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            if (capk == null) return RETURN_CODE.LIB_PARAM_INVALID;
            if (capk.Length != 6) return RETURN_CODE.LIB_PARAM_INVALID;
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("72460401" + Common.getHexStringFromBytes(capk));
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK || OUT_data.Length < 2)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            // The key is everything after the status byte, so, unlike the list calls below, only
            // one byte is stripped.
            key = new byte[OUT_data.Length - 1];
            for (int i = 0; i < key.Length; i++)
                key[i] = OUT_data[i + 1];
            return rt;
        }

        /// <summary>
        /// Returns the CAPK list bytes, with the first three reply bytes removed, as one flat array
        /// that the caller must split.
        /// </summary>
        public static RETURN_CODE emv_retrieveCAPKList(ref byte[] keys)
        {
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("72460405");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK || OUT_data.Length < 2)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            keys = new byte[OUT_data.Length - 3];
            for (int i = 0; i < keys.Length; i++)
                keys[i] = OUT_data[i + 3];
            return rt;
        }

        /// <summary>
        /// Returns the CRL list as a flat array, minus the first three reply bytes, as
        /// emv_retrieveCAPKList does.
        /// </summary>
        public static RETURN_CODE emv_retrieveCRLList(ref byte[] list)
        {
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("72468501");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK || OUT_data.Length < 2)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            list = new byte[OUT_data.Length - 3];
            for (int i = 0; i < list.Length; i++)
                list[i] = OUT_data[i + 3];
            return rt;
        }

        /// <summary>
        /// Returns the terminal TLV data after dropping the first three reply bytes.
        /// </summary>
        public static RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv)
        {
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("72460201");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK || OUT_data.Length < 2)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            tlv = new byte[OUT_data.Length - 3];
            for (int i = 0; i < tlv.Length; i++)
                tlv[i] = OUT_data[i + 3];

            return rt;
        }

        /// <summary>
        /// Stops the running EMV transaction. On success it turns off the ICC LED if it was lit,
        /// fires an ExchangeTxnData callback, clears processingEMV and resumes listening.
        /// </summary>
        public static RETURN_CODE emv_cancelTransaction()
        {
            // The local cancel runs first, and emvEvent is cleared, before the reader is told.
            IDTechComm.transactionCancel();

            if (IDT_Device.emvEvent)
            {
                IDT_Device.emvEvent = false;
            }

            // Listening is paused around the cancel exchange. Each failure path after the send
            // calls resumeListen again.
            Profile.pauseListen();
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            packet = Common.getByteArray("724606");
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            // The 200 ms wait comes before the first attempt, and a failed send is retried once
            // after another 200 ms pause.
            System.Threading.Thread.Sleep(200);
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
            {
                Common.pause(200);
                rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            }
            if (rt != RETURN_CODE.SUCCESS)
            {
                Profile.resumeListen();
                return rt;
            }
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                Profile.resumeListen();
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                // A two-byte NAK gives no full code, so its second byte is added to
                // EMV_CONTACT_ERROR. NAK 0x05 returns EMV_CONTACT_ERROR + 5.
                if (OUT_data.Length == 2 && OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                    return (RETURN_CODE)((ushort)RETURN_CODE.EMV_CONTACT_ERROR + OUT_data[1]);

                Common.pause(200);
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            else
            {
                // _ledStatus above zero means emv_startTransaction lit the ICC LED. It is switched
                // off and reset to 0 so a later transaction starts dark. bypassCheck is set just
                // before the LED call.
                if (IDT_Device._ledStatus > 0)
                {
                    Common.pause(200);
                    IDT_Device.bypassCheck = true;
                    IDT_Device.sharedController.device_controlLED_ICC(0, 0);
                    IDT_Device._ledStatus = 0;
                }

                // Listeners learn that the transaction is over before processingEMV is cleared and
                // listening resumes.
                IDT_Device.sendCallback(DeviceState.ExchangeTxnData, null, null, null, RETURN_CODE.SUCCESS);
                IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType());
                if (comm != null)
                {
                    comm.processingEMV = false;
                    IDT_Device.getConnectionType();
                }
                Profile.resumeListen();
                Common.pause(200);
            }
            return rt;
        }

        /// <summary>
        /// Answers the reader's request with a result in 0..4 and an optional 8-byte PIN block.
        /// </summary>
        public static RETURN_CODE emv_continueTransactionForCV(int result, byte[] pinblock)
        {
            if (result < 0 || result > 4)
                return RETURN_CODE.LIB_PARAM_INVALID;

            if (result == 0)
            {
                if (pinblock != null)
                {
                    if (pinblock.Length != 8)
                        return RETURN_CODE.LIB_PARAM_INVALID;
                }
            }

            byte[] pkt = new byte[] { (byte)result };

            // A non-empty PIN block of any length other than 8 is rejected. A valid one follows
            // the result byte, making a 9-byte payload.
            if (pinblock != null && pinblock.Length != 0)
            {
                if (pinblock.Length != 8) return RETURN_CODE.LIB_PARAM_INVALID;
                pkt = new byte[] { (byte)result, pinblock[0], pinblock[1], pinblock[2],
                                                pinblock[3], pinblock[4], pinblock[5], pinblock[6], pinblock[7] };
            }
            byte[] packet = new byte[1];
            // The payload is prefixed with its length and 00, so a result alone gives 01 00 rr,
            // and result plus PIN block gives 09 00 rr p0..p7.
            packet = Common.getByteArray("72490406" + pkt.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(pkt));
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;

            RETURN_CODE rtErr = RETURN_CODE.SUCCESS;
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            // pkt is reused as the response buffer, and the send waits without expecting an ACK.
            // The value 500 is passed as the extra sendCommand argument.
            rtErr = IDTechComm.sendCommand(packet, ref pkt, false, 500);
            if (rtErr == RETURN_CODE.SUCCESS)
            {
                // A response received in time goes straight to IDT_Device.processReceivedData with
                // the Unimag_Pro_II type, and the method returns at once without setting emvEvent.
                IDT_Device.processReceivedData(IDT_DEVICE_Types.Unimag_Pro_II, pkt);

                return RETURN_CODE.SUCCESS;
            }
            else if (rtErr == RETURN_CODE.DEVICE_ERROR_TIMEOUT)
                rtErr = RETURN_CODE.SUCCESS;
            else
            {
                // Other errors are read from the buffer when it is longer than 11 bytes: a
                // non-zero byte 11 together with byte 9 is converted by Common.getIDGError.
                if (pkt.Length > 11)
                    if (pkt[11] != 0)
                        return Common.getIDGError(pkt[9], pkt[11]);
            }

            if (rtErr != RETURN_CODE.SUCCESS)
                return rtErr;

            // Only a timeout reaches here, since it was turned into SUCCESS above. The reader is
            // then assumed to continue, and emvEvent is set so later data is handled as EMV
            // traffic.
            IDT_Device.emvEvent = true;

            return rtErr;
        }

        /// <summary>
        /// Starts an EMV transaction. It builds the tag set from the caller's tags plus defaults,
        /// sets up keys, encryption flags and the LED, then sends the start command. forceOnline
        /// and timeout are saved for emv_authenticateTransaction.
        /// </summary>
        public static RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline)
        {
            IDT_Device.emvEvent = true;
            IDT_Device._tagQueue = null;
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            // The listener waits five seconds longer than the transaction timeout, given in
            // seconds. A timeout of 30 gives 35000.
            IDTechComm.setListenTimeout((timeout + 5) * 1000);

            IDT_Device._forceOnline = forceOnline;
            IDT_Device._timeout = timeout;
            string allowFallback = IDT_Device._allowFallback ? "01" : "00";
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType());
            if (comm != null)
            {
                comm.processingEMV = true;
            }
            string sTimeout = Common.getTimeout(timeout);

            // A null tag array is treated as empty, so every default tag below is added.
            if (tags == null)
            {
                tags = new byte[0];
            }

            // Caller tags take priority: each default is added only when its tag is missing from
            // this dictionary.
            Dictionary<string, string> lookup = Common.processTLVUnencrypted(tags);
            string temp;
            if (!lookup.TryGetValue("9F02", out temp))
            {
                char[] delimiter = new char[] { '.' };
                // The amount is split at the invariant-culture decimal point. The fraction is
                // padded with zeros or cut to exponent digits, without rounding, and the digits
                // are right-aligned in 12 zeros. With exponent 2, 12.5 gives 000000001250, 10
                // gives 000000001000, and 1.239 gives 000000000123.
                string[] parts = amount.ToString(CultureInfo.InvariantCulture).Split(delimiter);
                char[] decimals = new char[] { };
                if (parts.Length == 2)
                    decimals = parts[1].ToCharArray();

                char[] myDecimals = new char[exponent];
                char[] myWhole = parts[0].ToCharArray();
                for (int i = 0; i < exponent; i++)
                    myDecimals[i] = '0';

                int count = myDecimals.Length;
                if (decimals.Length < count)
                    count = decimals.Length;
                for (int i = 0; i < count; i++)
                    myDecimals[i] = decimals[i];

                char[] final = new char[12];
                for (int i = 0; i < final.Length; i++)
                    final[i] = '0';

                //inset the whole
                int myIndex = 0;
                // The whole part ends where the exponent digits begin. For "12" with two decimals
                // it starts at 12 - 2 - 2 = 8.
                int start = 12 - myWhole.Length - myDecimals.Length;
                while (myIndex < myWhole.Length)
                {
                    final[start] = myWhole[myIndex];
                    myIndex++;
                    start++;
                }

                //inset the decimals
                myIndex = 0;
                start = 12 - myDecimals.Length;
                while (myIndex < myDecimals.Length)
                {
                    final[start] = myDecimals[myIndex];
                    myIndex++;
                    start++;
                }
                lookup.Add("9F02", new string(final));
            }

            if (!lookup.TryGetValue("9F03", out temp))
            {

                // The same 12-digit formatting as the 9F02 block is applied to amtOther.
                char[] delimiter = new char[] { '.' };
                string[] parts = amtOther.ToString(CultureInfo.InvariantCulture).Split(delimiter);
                char[] decimals = new char[] { };
                if (parts.Length == 2)
                    decimals = parts[1].ToCharArray();

                char[] myDecimals = new char[exponent];
                char[] myWhole = parts[0].ToCharArray();
                for (int i = 0; i < exponent; i++)
                    myDecimals[i] = '0';

                int count = myDecimals.Length;
                if (decimals.Length < count)
                    count = decimals.Length;
                for (int i = 0; i < count; i++)
                    myDecimals[i] = decimals[i];

                char[] final = new char[12];
                for (int i = 0; i < final.Length; i++)
                    final[i] = '0';

                //inset the whole
                int myIndex = 0;
                int start = 12 - myWhole.Length - myDecimals.Length;
                while (myIndex < myWhole.Length)
                {
                    final[start] = myWhole[myIndex];
                    myIndex++;
                    start++;
                }

                //inset the decimals
                myIndex = 0;
                start = 12 - myDecimals.Length;
                while (myIndex < myDecimals.Length)
                {
                    final[start] = myDecimals[myIndex];
                    myIndex++;
                    start++;
                }

                lookup.Add("9F03", new string(final));
            }

            if (!lookup.TryGetValue("9C", out temp))
            {
                // The transaction type is stored as two hex digits, so type 16 becomes 10 and type
                // 0 becomes 00.
                lookup.Add("9C", type.ToString("X2"));
            }

            // A single timestamp feeds both default tags, so date and time cannot straddle a clock
            // tick. 9A gets the yyMMdd part and 9F21 the HHmmss part.
            string dt = DateTime.Now.ToString("yyyyMMddHHmmss");
            if (!lookup.TryGetValue("9A", out temp))
            {
                lookup.Add("9A", dt.Substring(2, 6));
            }
            if (!lookup.TryGetValue("9F21", out temp))
            {
                lookup.Add("9F21", dt.Substring(8, 6));
            }
            // emvEvent stays false while the extra setup commands run, and is set true again just
            // before the start command.
            byte[] tagsFinal = Common.encodeTags(lookup);
            IDT_Device.emvEvent = false;

            // In the alternate mode, auto-authenticate is turned on and a fixed block of tag bytes
            // is appended to the start tags. emv_authenticateTransaction and
            // emv_completeTransaction append the same block.
            if (Profile.getComm(IDT_DEVICE_Types.Augusta, DEVICE_INTERFACE_Types.HID).isAlternate)
            {
                IDT_Device._autoAuthenticate = true;
                tagsFinal = Common.getByteArray(Common.getHexStringFromBytes(tagsFinal) + "DFEE1A485F2857DF4ADF4C849F395F349F279F029F039F349F359F1E9F539F099F41DF4D9F269F10829F369F37959A9C9F339F15DF4FDF4F9F075F255F24DF4BDFEE23DFEE25DFEE265ADF34");
            }

            // The key status and encryption control are queried once. needCheckDataKeyExist is
            // cleared afterwards, so later starts skip this until that flag is set again.
            if (IDT_Device.needCheckDataKeyExist)
            {
                byte[] encKey = null;
                RETURN_CODE rtKeyExist = IDT_Device.sharedController.device_getKeyStatus(ref encKey);
                if (rtKeyExist == RETURN_CODE.SUCCESS && encKey != null)
                {
                    // Only a KEY_EXIST status marks the key present; any other status byte leaves
                    // isCheckDataKeyExist false.
                    if (encKey[(int)KEY_TYPE.CHECK] == (byte)KEY_STATUS.KEY_EXIST)
                    {
                        IDT_Device.isCheckDataKeyExist = true;
                    }
                    else if (encKey[(int)KEY_TYPE.CHECK] == (byte)KEY_STATUS.KEY_NOT_EXIST)
                    {
                        IDT_Device.isCheckDataKeyExist = false;
                    }
                    else
                    {
                        IDT_Device.isCheckDataKeyExist = false;
                    }
                }

                bool bMSREncryption = false, bICCEncryption = false;

                if (IDT_Device.SharedController.config_getEncryptionControl(ref bMSREncryption, ref bICCEncryption) == RETURN_CODE.SUCCESS)
                {
                    IDT_Device.isMSREncryptionEnabled = bMSREncryption;
                }

                IDT_Device.needCheckDataKeyExist = false;
            }

            byte icc_status = 0;
            IDT_Device.sharedController.icc_getICCReaderStatus(ref icc_status);

            // If the card is not yet in EMV mode, the LED is driven with mode 2 and 500, and
            // _ledStatus is 2. Otherwise mode 1 is used and _ledStatus is 1. Either way _ledStatus
            // ends above zero, which the cleanup paths test.
            if ((icc_status & (byte)ICC_READER_STATUS.CARD_IN_EMV_MODE) != (byte)ICC_READER_STATUS.CARD_IN_EMV_MODE)
            {
                IDT_Device.sharedController.device_controlLED_ICC(2, 500);
                IDT_Device._ledStatus = 2;
            }
            else
            {
                IDT_Device.sharedController.device_controlLED_ICC(1, 0);
                IDT_Device._ledStatus = 1;
            }

            IDT_Device.emvEvent = true;
            // The command carries the fallback flag, the encoded timeout twice and the final tag
            // bytes.
            packet = Common.getByteArray("72460501" + allowFallback + sTimeout + sTimeout + Common.getHexStringFromBytes(tagsFinal));
            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            IDTechComm.waitForAdditionalData(false);
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            // A failed send undoes the setup: processingEMV and emvEvent are cleared and listening
            // resumes.
            if (rt != RETURN_CODE.SUCCESS)
            {
                if (comm != null)
                {
                    comm.processingEMV = false;
                }
                Profile.resumeListen();
                IDT_Device.emvEvent = false;
                return rt;
            }
            emvStart = DateTime.Now;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                // When the reader refuses the start and the LED is lit, a background task waits
                // for card removal, so this call does not block.
                if (IDT_Device._ledStatus > 0)
                {
                    Task.Factory.StartNew(() =>
                    {
                        IDT_Device.sharedController.device_listenForCardRemoval();
                    });
                }
                IDT_Device.emvEvent = false;
                if (comm != null)
                {
                    comm.processingEMV = false;
                }
                Profile.resumeListen();
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                // A two-byte NAK is offset from EMV_CONTACT_ERROR, as in emv_cancelTransaction.
                if (OUT_data.Length == 2 && OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                    return (RETURN_CODE)((ushort)RETURN_CODE.EMV_CONTACT_ERROR + OUT_data[1]);
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            else
                IDT_Device.emvEvent = true;

            return rt;
        }

        /// <summary>
        /// Sends the user's reply to an LCD prompt during the transaction.
        /// </summary>
        public static RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection)
        {
            byte[] IN_data = new byte[1];
            byte[] OUT_data = new byte[1];
            StringBuilder packet = new StringBuilder();
            string sSel = selection.ToString("X2");
            string sType = ((int)type).ToString("X2");
            // A soft-key reply is just the mode byte with a length of 1 (01 00 tt). Other modes
            // send length 4: the mode, then a 01 00 sub-length and the selection. Mode 2 with
            // selection 3 gives 04 00 02 01 00 03.
            if (type == EMV_LCD_DISPLAY_MODE.SOFTKEY)
            {
                packet.Append("0100" + sType);
            }
            else
            {
                packet.Append("0400" + sType + "0100" + sSel);
            }
            IDTechComm.noResponse();
            IN_data = Common.getByteArray("72490106" + packet.ToString());
            if (IN_data.Length < 2)
                return RETURN_CODE.FAILED;
            // EMV listening is paused 200 ms before the send, and emvEvent is set so further
            // reader output is treated as EMV data. Nothing here resumes EMV listening.
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).pauseEMVListen();
            Common.pause(200);
            IDTechComm.waitForAdditionalData(false);
            IDT_Device.emvEvent = true;
            RETURN_CODE rt = IDTechComm.sendCommand(IN_data, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Sends the PIN entry result, which can be a cancel, a bypass, or a KSN with encrypted
        /// PIN.
        /// </summary>
        public static RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
        {
            byte[] IN_data = new byte[1];
            byte[] OUT_data = new byte[1];
            IDTechComm.noResponse();
            StringBuilder packet = new StringBuilder();
            int length = 0;
            int t = (int)type;
            // A cancel sends only the mode byte 00 with length 1. Neither KSN nor PIN is read.
            if (type == EMV_PIN_MODE.CANCEL_PIN_ENTRY)
            {
                packet.Append("010000");
            }
            else if (type == EMV_PIN_MODE.PIN_BYPASS)
            {
                // A bypass length is the mode byte, two zero bytes for an empty KSN, two length
                // bytes and the PIN. With a 2-byte PIN, 5 + 2 = 7 gives 07 00. PIN must be
                // non-null here.
                length = 5 + PIN.Length;
                packet.Append(length.ToString("X2") + "00");
                packet.Append(t.ToString("X2"));
                packet.Append("0000");
                packet.Append(PIN.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(PIN));
            }
            else
            {
                // With a 10-byte KSN and an 8-byte PIN the length is 3 + 10 + 2 + 8 = 23, sent as
                // 17 00. KSN and PIN must both be non-null.
                length = 3 + KSN.Length + 2 + PIN.Length;
                packet.Append(length.ToString("X2") + "00");
                packet.Append(t.ToString("X2"));
                packet.Append(KSN.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(KSN));
                packet.Append(PIN.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(PIN));
            }
            IN_data = Common.getByteArray("72490206" + packet.ToString());
            if (IN_data.Length < 2)
                return RETURN_CODE.FAILED;
            // EMV listening is paused only for the send and resumed straight after, before the
            // reply is checked, so it resumes whether or not the send succeeded.
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).pauseEMVListen();
            IDTechComm.cancelWaitForAdditionalData();
            RETURN_CODE rt = IDTechComm.sendCommand(IN_data, ref OUT_data, true);
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).resumeEMVListen();
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Sends card-swipe data to the reader as a length-prefixed block. MSR must be non-null,
        /// and its length is written as one byte plus 00.
        /// </summary>
        public static RETURN_CODE emv_callbackResponseMSR(byte[] MSR)
        {
            byte[] IN_data = new byte[1];
            byte[] OUT_data = new byte[1];
            IDTechComm.noResponse();
            StringBuilder packet = new StringBuilder();
            packet.Append(MSR.Length.ToString("X2") + "00");
            packet.Append(Common.getHexStringFromBytes(MSR));
            IN_data = Common.getByteArray("72490306" + packet.ToString());
            if (IN_data.Length < 2)
                return RETURN_CODE.FAILED;
            // As with the PIN reply, EMV listening is paused just for the send and resumed before
            // the result is checked.
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).pauseEMVListen();
            IDTechComm.cancelWaitForAdditionalData();
            RETURN_CODE rt = IDTechComm.sendCommand(IN_data, ref OUT_data, true);
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).resumeEMVListen();
            if (rt != RETURN_CODE.SUCCESS)
                return rt;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                }
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            return rt;
        }

        /// <summary>
        /// Sends the authenticate step, using the force-online flag and timeout saved by
        /// emv_startTransaction.
        /// </summary>
        public static RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
        {
            // When auto-authenticate is on and stored tags exist, they replace whatever the caller
            // passed. A copy is taken so later changes to updatedTLV do not affect the stored
            // array.
            if (IDT_Device._autoAuthenticate && IDT_Device._autoAuthenticateTags != null)
            {
                updatedTLV = new byte[IDT_Device._autoAuthenticateTags.Length];
                Array.Copy(IDT_Device._autoAuthenticateTags, updatedTLV, updatedTLV.Length);
            }
            IDT_Device.emvEvent = false;
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType());
            if (comm != null)
            {
                comm.processingEMV = true;
            }
            if (updatedTLV == null)
            {
                updatedTLV = new byte[0];
            }

            IDTechComm.waitForAdditionalData(false);

            // These settings are read from IDT_Device, so they are the ones set by the most recent
            // emv_startTransaction call.
            string forceOnline = IDT_Device._forceOnline ? "01" : "00";
            string sTimeout = Common.getTimeout(IDT_Device._timeout);

            packet = Common.getByteArray("72460502" + forceOnline + sTimeout + Common.getHexStringFromBytes(updatedTLV));
            // In the alternate mode the fixed tag block is appended and the packet rebuilt, so the
            // packet from the previous line is discarded.
            if (Profile.getComm(IDT_DEVICE_Types.Augusta, DEVICE_INTERFACE_Types.HID).isAlternate)
            {
                updatedTLV = Common.getByteArray(Common.getHexStringFromBytes(updatedTLV) + "DFEE1A485F2857DF4ADF4C849F395F349F279F029F039F349F359F1E9F539F099F41DF4D9F269F10829F369F37959A9C9F339F15DF4FDF4F9F075F255F24DF4BDFEE23DFEE25DFEE265ADF34");
                packet = Common.getByteArray("72460502" + forceOnline + sTimeout + Common.getHexStringFromBytes(updatedTLV));
            }

            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).pauseEMVListen();
            IDTechComm.waitForAdditionalData(false);
            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            // A failed send clears processingEMV and resumes listening. Unlike
            // emv_startTransaction, it does not reset emvEvent, which was set false above.
            if (rt != RETURN_CODE.SUCCESS)
            {
                if (comm != null)
                {
                    comm.processingEMV = false;
                }
                Profile.resumeListen();
                return rt;
            }

            emvStart = DateTime.Now;
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    // A coded NAK first raises an EMVError callback with the decoded code, then
                    // cancels the transaction. The cleanup is left to emv_cancelTransaction, and
                    // the same code is returned.
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                    {
                        IDT_Device.sendCallback(DeviceState.EMVError, null, null, null, (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]));
                        emv_cancelTransaction();

                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                    }
                }
                // Other rejections report DEVICE_UNKOWN_FAILURE through the callback, cancel,
                // start card-removal watching if the LED is lit, and clear processingEMV
                // themselves.
                IDT_Device.sendCallback(DeviceState.EMVError, null, null, null, RETURN_CODE.DEVICE_UNKOWN_FAILURE);

                emv_cancelTransaction();

                if (IDT_Device._ledStatus > 0)
                {
                    Task.Factory.StartNew(() =>
                    {
                        IDT_Device.sharedController.device_listenForCardRemoval();
                    });
                }
                if (comm != null)
                {
                    comm.processingEMV = false;
                }
                Profile.resumeListen();
                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            else
                IDT_Device.emvEvent = true;
            return rt;
        }

        /// <summary>
        /// Sends the host's answer to end the transaction: the approval data when the host was
        /// reached, plus any extra TLV.
        /// </summary>
        public static RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv)
        {
            byte[] OUT_data = new byte[1];
            byte[] packet = new byte[1];
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType());
            if (comm != null)
            {
                comm.processingEMV = true;
            }
            // hostResponse is 00 when the host could not be reached and 01 otherwise.
            string hostResponse = commError ? "00" : "01";
            if (tlvScripts != null)
            {
                if (tlvScripts.Length > 2)
                {
                    string temp = Common.getHexStringFromBytes(tlvScripts);
                }
            }
            string tlvHex = "";
            string authCodeTlv = "";
            string iadTlv = "";
            string scriptsHex = "";

            // With commError set, authCode, iad and the scripts are dropped, and only the extra
            // tlv is sent after the response byte.
            if (!commError)
            {
                if (authCode != null)
                {
                    // These fields are built as TLV with a one-byte length. A 2-byte authCode 30
                    // 30 becomes 8A 02 30 30, and an 8-byte iad becomes 91 08 followed by its
                    // bytes.
                    authCodeTlv = "8A" + authCode.Length.ToString("X2") + Common.getHexStringFromBytes(authCode);
                }
                if (iad != null)
                {
                    iadTlv = "91" + iad.Length.ToString("X2") + Common.getHexStringFromBytes(iad);
                }
                // Scripts are appended as raw bytes with no tag or length, so they must already be
                // TLV-encoded.
                if (tlvScripts != null)
                {
                    scriptsHex = Common.getHexStringFromBytes(tlvScripts);
                }
            }

            if (tlv != null)
            {
                // The hex is uppercased so the marker search below matches regardless of the case
                // getHexStringFromBytes produces.
                tlvHex = Common.getHexStringFromBytes(tlv).ToUpper();
            }

            // The marker DFEF510101 sets _bypassCompletion and is deleted from the hex; Replace
            // removes every match.
            if (tlvHex.Contains("DFEF510101"))
            {
                IDT_Device._bypassCompletion = true;
                tlvHex = tlvHex.Replace("DFEF510101", "");
            }

            string hexTmp = "72460503" + hostResponse + authCodeTlv + iadTlv + scriptsHex + tlvHex;

            packet = Common.getByteArray("72460503" + hostResponse + authCodeTlv + iadTlv + scriptsHex + tlvHex);

            // In the alternate mode the fixed tag block is added after the caller's TLV and the
            // packet is rebuilt.
            if (Profile.getComm(IDT_DEVICE_Types.Augusta, DEVICE_INTERFACE_Types.HID).isAlternate)
            {
                tlvHex += "DFEE1A485F2857DF4ADF4C849F395F349F279F029F039F349F359F1E9F539F099F41DF4D9F269F10829F369F37959A9C9F339F15DF4FDF4F9F075F255F24DF4BDFEE23DFEE25DFEE265ADF34";
                packet = Common.getByteArray("72460503" + hostResponse + authCodeTlv + iadTlv + scriptsHex + tlvHex);
            }

            if (packet.Length < 2)
                return RETURN_CODE.FAILED;
            // EMV listening is paused before the send. It is resumed here only on the failure
            // paths, through Profile.resumeListen.
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).pauseEMVListen();
            IDTechComm.waitForAdditionalData(false);

            RETURN_CODE rt = IDTechComm.sendCommand(packet, ref OUT_data, true);
            if (rt != RETURN_CODE.SUCCESS)
            {
                if (comm != null)
                {
                    comm.processingEMV = false;
                }
                Profile.resumeListen();
                return rt;
            }
            emvStart = DateTime.Now;
            // A rejection watches for card removal in the background if the LED is lit, clears
            // processingEMV and resumes listening before decoding the NAK. Unlike
            // emv_authenticateTransaction, it does not call emv_cancelTransaction.
            if (OUT_data[0] != (byte)DEVICE_RESPONSE_Codes.ACK)
            {
                if (IDT_Device._ledStatus > 0)
                {
                    Task.Factory.StartNew(() =>
                    {
                        IDT_Device.sharedController.device_listenForCardRemoval();
                    });
                }
                if (comm != null)
                {
                    comm.processingEMV = false;
                }
                Profile.resumeListen();

                if (OUT_data.Length == 3 || OUT_data.Length == 6 || OUT_data.Length == 7)
                {
                    if (OUT_data[0] == (byte)DEVICE_RESPONSE_Codes.NAK)
                    {
                        return (RETURN_CODE)((OUT_data[1] << 8) + OUT_data[2]);
                    }
                }

                return RETURN_CODE.DEVICE_UNKOWN_FAILURE;
            }
            else
            {
                // On ACK, emvEvent is set so the reader's final data that follows is handled as
                // EMV traffic.
                IDT_Device.emvEvent = true;
            }
            return rt;
        }
    }
}
