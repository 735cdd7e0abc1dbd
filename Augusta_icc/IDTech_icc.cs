/*
 * Static wrappers for a card reader's chip-card commands: reader version, card power on and off,
 * card status, APDU exchange, reading mode, DUKPT key settings, notification and on/off state.
 * Each method builds a hex command string, sometimes with a parameter byte appended, turns it into
 * bytes with Common.getByteArray, and sends it through IDTechComm.sendCommand. The reply is read
 * the same way each time: a leading ACK byte means success and the bytes after it are the payload.
 * A leading NAK in a 3- or 6-byte reply carries a two-byte device code that is returned as a
 * RETURN_CODE, and any other reply gives DO_FAIL. Results go back through ref parameters. The
 * class keeps no state of its own, but the reading-mode setter changes flags on the shared
 * connection object from Profile.
 */
using System;
using IDTechSDK;
namespace Augusta_icc
{
    /// <summary>
    /// Holds no fields. Every member is static and independent, so the methods can be called in any
    /// order, with each one a single command and reply.
    /// </summary>
    class IDTech_icc
    {
        public static string DLL_Version()
        {
            string strProductName = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
            string strversion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            return string.Format("{0}, Version {1}\r\n", strProductName, strversion);
        }
        /// <summary>
        /// Powers the inserted card and returns its answer-to-reset bytes through ATR, which is
        /// left as passed unless the call succeeds.
        /// </summary>
        public static RETURN_CODE icc_powerOnICC(ref byte[] ATR)
        {
            byte[] data = new byte[1];
            byte[] cmd = new byte[1];
            cmd = Common.getByteArray("72466E");
            {
                // Checks the built command, not a caller value. A conversion that yields fewer
                // than two bytes is reported as invalid input before anything is sent.
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;
                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                // A success reply needs ACK plus at least one payload byte. A lone ACK is treated
                // as failure, so ATR is never set to an empty array.
                if ((data[0] != Common.ACK || data.Length < 2))
                {
                    // A NAK reply of 3 or 6 bytes carries the error code in bytes 1 and 2, high
                    // byte first. For the reply NAK 0x01 0x02, the method returns
                    // (RETURN_CODE)0x0102, which is 258.
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }
                // Drops the leading ACK. A 5-byte reply gives a 4-byte ATR.
                ATR = new byte[data.Length - 1];
                Buffer.BlockCopy(data, 1, ATR, 0, ATR.Length);


                return rc;
            }
        }
        /// <summary>
        /// Queries the reading-mode setting and returns it as a one-character string. mode is
        /// changed only when the reply has exactly six bytes.
        /// </summary>
        public static RETURN_CODE icc_getReadingCharacteristics(ref string mode)
        {
            byte[] data = new byte[1];
            byte[] cmd = new byte[1];
            cmd = Common.getByteArray("72520112");
            {
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;
                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if ((data[0] != Common.ACK || data.Length < 2))
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }
                // The setting byte sits at index 5 of a 6-byte reply. Its value becomes the
                // character, so 0x31 gives "1". Replies of other lengths still return success with
                // mode unchanged.
                if (data.Length == 6)
                {
                    char[] readingMode = new char[1];
                    readingMode[0] = (char)data[5];
                    mode = new string(readingMode);
                }

                return rc;
            }
        }
        /// <summary>
        /// Sets the reading mode to 0, 1 or 2 and then adjusts the shared connection's burst and
        /// auto-poll flags to match.
        /// </summary>
        public static RETURN_CODE icc_setReadingCharacteristics(int mode)
        {
            // Rejects out-of-range modes before any command is built, so the appended digit is
            // always a single character.
            if (mode < 0 || mode > 2) return RETURN_CODE.RETURN_CODE_DLL_PARAMETER_ERR;
            byte[] data = new byte[1];
            byte[] cmd = new byte[1];
            // The digit finishes the last hex byte. For mode 1 the string ends "...0131", so the
            // last byte is 0x31, and modes 0 and 2 give 0x30 and 0x32.
            cmd = Common.getByteArray("72530112013" + mode);
            {
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;
                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                // Unlike the query methods, this checks only the first byte, because a bare ACK is
                // a full success for a setting.
                if (data[0] != Common.ACK)
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }
                // Only mode 2 turns on burst mode and auto-poll. Modes 0 and 1 clear both, so
                // switching away from mode 2 turns them off again.
                bool burstMode = false;
                bool autoPoll = false;
                if (mode == 2)
                {
                    burstMode = true;
                    autoPoll = true;
                }
                // Gets the connection object for the current device and connection type. If none
                // is found, the flags are skipped but the command result is still returned.
                IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType());
                if (comm != null)
                {
                    comm.burstMode = burstMode;
                    comm.autoPoll = autoPoll;
                }

                // Listening is paused and resumed once the flags are written. This runs even when
                // no connection object was found.
                Profile.pauseListen();
                Profile.resumeListen();
                return rc;
            }
        }
        /// <summary>
        /// Powers the card off. Success needs only a leading ACK, and no data is returned.
        /// </summary>
        public static RETURN_CODE icc_powerOffICC()
        {
            byte[] data = new byte[1];
            byte[] cmd = new byte[1];
            cmd = Common.getByteArray("72464D");
            {
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;
                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if (data[0] != Common.ACK)
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }


                return rc;
            }
        }
        /// <summary>
        /// Reads card status and ATR in one call, returning a one-byte status array and the ATR
        /// bytes that follow it.
        /// </summary>
        public static RETURN_CODE icc_getICCStatus(ref byte[] status, ref byte[] atr)
        {
            byte[] data = new byte[1];
            byte[] cmd = new byte[1];
            cmd = Common.getByteArray("724624");
            {
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;

                RETURN_CODE rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                // When the connection is already listening for an EMV transaction, the command
                // goes through insertCommand on that connection instead of the static sendCommand.
                // The connection is looked up once for the test and again for the send.
                if (Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).isListeningForEMV())
                    rc = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).insertCommand(cmd, ref data, true);
                else
                    rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if ((data[0] != Common.ACK || data.Length < 2))
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }
                // Byte 1 is the status and bytes from index 2 on are the ATR. A 2-byte reply gives
                // status plus an empty atr array, and a 6-byte reply gives a 4-byte ATR.
                status = new byte[] { data[1] };
                atr = new byte[data.Length - 2];
                Buffer.BlockCopy(data, 2, atr, 0, atr.Length);

                return rc;
            }
        }
        /// <summary>
        /// Sends the same status command as icc_getICCStatus, with the same EMV routing, but
        /// returns only the status byte.
        /// </summary>
        public static RETURN_CODE icc_getICCReaderStatus(ref byte status)
        {
            byte[] data = new byte[1];
            byte[] cmd = new byte[1];
            cmd = Common.getByteArray("724624");
            {
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;

                RETURN_CODE rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                if (Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).isListeningForEMV())
                    rc = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).insertCommand(cmd, ref data, true);
                else
                    rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if ((data[0] != Common.ACK || data.Length < 2))
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }
                // Copies everything after the ACK into payload. Only its first element, reply byte
                // 1, is used as the status.
                byte[] payload = new byte[data.Length - 1];
                for (int i = 0; i < data.Length - 1; i++)
                {
                    payload[i] = data[i + 1];
                }
                status = payload[0];
                return rc;
            }
        }
        /// <summary>
        /// Sends a caller-supplied APDU, given as a hex string, to the card and returns the raw
        /// reply.
        /// </summary>
        public static RETURN_CODE icc_exchangeAPDU(String c_APDU, ref byte[] reData)
        {
            byte[] data = new byte[1];

            byte[] cmd = new byte[1];
            // A null or empty APDU is reported as DO_FAIL, not as a parameter error, and nothing
            // is sent.
            if (c_APDU == null || c_APDU.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }
            // The APDU text is appended to the command prefix before conversion. The length check
            // that follows applies to the combined bytes, not to the APDU alone.
            cmd = Common.getByteArray("724641" + c_APDU);
            {
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;
                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if (data[0] != Common.ACK)
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }
                // reData gets the whole reply, including the leading ACK byte, so callers must
                // skip index 0 to reach the card's response.
                reData = data;
                return rc;
            }
        }
        /// <summary>
        /// Same flow as icc_exchangeAPDU but with a different command prefix. reData again receives
        /// the full reply, ACK byte included.
        /// </summary>
        public static RETURN_CODE icc_exchangeEncryptedAPDU(String c_APDU, ref byte[] reData)
        {
            byte[] data = new byte[1];

            byte[] cmd = new byte[1];
            if (c_APDU == null || c_APDU.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }
            cmd = Common.getByteArray("724663" + c_APDU);
            {
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;
                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if (data[0] != Common.ACK)
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }
                reData = data;
                return rc;
            }
        }
        /// <summary>
        /// Reads the 10-byte KSN that the device reports for APDU exchange.
        /// </summary>
        public static RETURN_CODE icc_getAPDU_KSN(ref byte[] ksn)
        {
            byte[] data = new byte[1];
            byte[] cmd = new byte[1];
            cmd = Common.getByteArray("724662");
            {
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;
                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if ((data[0] != Common.ACK || data.Length < 2))
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }
                byte[] buf = data;
                int len = data.Length;

                // ksn is replaced with a new 10-byte array before the length check, so a reply of
                // the wrong size still leaves the caller holding ten zero bytes.
                ksn = new byte[10];
                // Exactly ACK plus 10 bytes is accepted. An 11-byte reply is copied from index 1,
                // and any other length returns DEVICE_COMM_ERROR.
                if (len - 1 != 10)
                {
                    return RETURN_CODE.RETURN_CODE_DEVICE_COMM_ERROR;
                }
                for (int i = 1; i < len; i++)
                    ksn[i - 1] = buf[i];
                return rc;
            }
        }
        /// <summary>
        /// Queries the expiry-date option setting. reData receives the full reply, including the
        /// ACK byte, without picking out any field.
        /// </summary>
        public static RETURN_CODE icc_getExpiryDateOption(ref byte[] reData)
        {
            byte[] data = new byte[1];
            byte[] cmd = new byte[1];
            cmd = Common.getByteArray("72520108");
            {
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;
                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if (data[0] != Common.ACK)
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }
                reData = data;
                return rc;
            }
        }
        /// <summary>
        /// Sets the DUKPT key type for chip-card data. Only 0x00 selects the command ending in 00,
        /// and any other byte value sends the one ending in 01.
        /// </summary>
        public static RETURN_CODE icc_setKeyTypeForICCDUKPT(byte encryption)
        {
            byte[] data = new byte[1];
            byte[] cmd = new byte[1];
            string cmdstr;
            if (encryption == 0x00)
                cmdstr = "785301020100";
            else
                cmdstr = "785301020101";
            cmd = Common.getByteArray(cmdstr);
            {
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;
                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if (data[0] != Common.ACK)
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }


                return rc;
            }
        }
        /// <summary>
        /// Reads the DUKPT key type back as one byte.
        /// </summary>
        public static RETURN_CODE icc_getKeyTypeForICCDUKPT(ref byte type)
        {
            byte[] data = new byte[1];
            byte[] cmd = new byte[1];
            cmd = Common.getByteArray("78520102");
            {
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;

                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if ((data[0] != Common.ACK || data.Length < 2))
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }
                // The value is taken from index 5, the same position the other setting queries
                // read. Anything beyond that in the reply is ignored.
                type = data[5];
                return rc;
            }
        }
        /// <summary>
        /// Reads the DUKPT key format back, taking the byte at index 5 like
        /// icc_getKeyTypeForICCDUKPT.
        /// </summary>
        public static RETURN_CODE icc_getKeyFormatForICCDUKPT(ref byte format)
        {
            byte[] data = new byte[1];
            byte[] cmd = new byte[1];
            cmd = Common.getByteArray("78520103");
            {
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;

                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if ((data[0] != Common.ACK || data.Length < 2))
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }
                format = data[5];
                return rc;
            }
        }
        /// <summary>
        /// Sets the DUKPT key format. As with the key type, 0x00 gives a final byte of 00 and every
        /// other value gives 01.
        /// </summary>
        public static RETURN_CODE icc_setKeyFormatForICCDUKPT(byte encryption)
        {
            byte[] data = new byte[1];

            byte[] cmd = new byte[1];
            string cmdstr;
            if (encryption == 0x00)
                cmdstr = "785301030100";
            else
                cmdstr = "785301030101";
            cmd = Common.getByteArray(cmdstr);
            {

                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;
                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if (data[0] != Common.ACK)
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }


                return rc;
            }
        }
        /// <summary>
        /// Turns card notification on or off. Off sends a final byte of 0xFF and on sends 0x01.
        /// </summary>
        public static RETURN_CODE icc_setICCNotification(bool turnOn)
        {
            byte[] data = new byte[1];
            byte[] cmd = new byte[1];
            string cmdstr;
            if (turnOn == false)
                cmdstr = "7253011001FF";
            else
                cmdstr = "725301100101";
            cmd = Common.getByteArray(cmdstr);
            {
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;
                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if (data[0] != Common.ACK)
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }


                return rc;
            }
        }
        /// <summary>
        /// Turns the card function on, with or without notification. The final byte is 0x32 with
        /// notification and 0x31 without, and icc_getFunctionStatus decodes these values.
        /// </summary>
        public static RETURN_CODE icc_enable(bool withNotification)
        {
            byte[] data = new byte[1];

            byte[] cmd = new byte[1];
            // Always true here. It is passed to sendCommand the same way the other methods pass
            // their literal true.
            bool checkResponse = true;
            if (withNotification)
            {
                cmd = Common.getByteArray("725301110132");
            }
            else
            {
                cmd = Common.getByteArray("725301110131");
            }
            {

                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;
                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, checkResponse);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if (data[0] != Common.ACK)
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }


                return rc;
            }
        }
        /// <summary>
        /// Turns the card function off by sending final byte 0x30, the value icc_getFunctionStatus
        /// reads as disabled.
        /// </summary>
        public static RETURN_CODE icc_disable()
        {
            byte[] data = new byte[1];

            byte[] cmd = new byte[1];
            bool checkResponse = true;
            cmd = Common.getByteArray("725301110130");
            {
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;
                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, checkResponse);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if (data[0] != Common.ACK)
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }


                return rc;
            }
        }
        /// <summary>
        /// Reads the on/off state that icc_enable and icc_disable set, and returns it as two flags.
        /// </summary>
        public static RETURN_CODE icc_getFunctionStatus(ref bool enabled, ref bool withNotification)
        {
            byte[] data = new byte[1];
            byte[] cmd = new byte[1];
            cmd = Common.getByteArray("72520111");
            {
                if (cmd.Length < 2)
                    return RETURN_CODE.RETURN_CODE_DLL_INVALID_INPUT;

                RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, true);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;
                if ((data[0] != Common.ACK || data.Length < 2))
                {
                    if (data.Length == 3 || data.Length == 6)
                    {
                        if (data[0] == (byte)MSRConst.NAK)
                            return (RETURN_CODE)((data[1] << 8) + data[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }
                // The state byte at index 5 is decoded as follows: 0x30 means off, 0x31 means on
                // without notification, and 0x32 means on with notification.
                byte msg = data[5];
                if (msg == 0x30)
                {
                    // Only enabled is written here, so withNotification keeps whatever value the
                    // caller passed in.
                    enabled = false;
                }
                if (msg == 0x31)
                {
                    enabled = true;
                    withNotification = false;
                }
                if (msg == 0x32)
                {
                    enabled = true;
                    withNotification = true;
                }
                // For a state byte other than the three known values, both ref flags are left
                // unchanged and the method still returns success.
                return rc;
            }
        }
    }
}
