using System;
using System.Linq;
using System.Text;
using IDTechSDK;

namespace Augusta_config
{
    /// <summary>
    /// Static helpers that each build a command as a hex string, turn it into bytes with
    /// Common.getByteArray, send it through IDTechComm.sendCommand with a reply requested, and read
    /// the reply. A reply whose first byte is ACK means success. A NAK reply of 3 or 6 bytes
    /// becomes a RETURN_CODE. Any other reply becomes RETURN_CODE_DO_FAIL.
    /// </summary>
    class IDTech_config
    {
        /// <summary>
        /// Returns the product name and file version of the executing assembly, formatted as "name,
        /// Version x" with a trailing CRLF. Both values are read from the same FileVersionInfo
        /// lookup, done twice.
        /// </summary>
        public static string DLL_Version()
        {
            string name = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
            string version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;

            return string.Format("{0}, Version {1}\r\n", name, version);
        }
        public static RETURN_CODE config_getModelNumber(ref string mNumber)
        {
            byte[] recvData = new byte[1];
            byte[] sendData = new byte[1];
            bool getResponse = true;

            // A result shorter than two bytes means the hex string could not be turned into a
            // usable command, so nothing is sent and FAIL_DEAD is returned.
            sendData = IDTechSDK.Common.getByteArray("784620"); //#IDG_COMMAND_GET_MODEL_NAME_NO
            if (sendData.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_FAIL_DEAD;
            }

            // A transport-level failure is passed straight back to the caller, before recvData is
            // inspected.
            RETURN_CODE rt = IDTechComm.sendCommand(sendData, ref recvData, getResponse);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if ((recvData[0] != IDTechSDK.Common.ACK) || (recvData.Length < 2))    // 0x06 followed by data
            {
                //#IDG_RESPONSE_FAILURE start
                if ((recvData.Length == 3 || recvData.Length == 6))
                {
                    if (recvData[0] == IDTechSDK.Common.NAK)      // 0x15 followed by status code
                    {
                        // The two bytes after NAK form a big-endian status code, so a reply of
                        // NAK, 0x01, 0x02 returns (RETURN_CODE)0x0102, which is 258.
                        return (RETURN_CODE)((recvData[1] << 8) + recvData[2]);
                    }
                }
                //#IDG_RESPONSE_FAILURE end
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            // Copies every byte after the leading ACK into its own array. For a reply of ACK, 'A',
            // 'B', mNumber becomes "AB".
            byte[] data = new byte[recvData.Length - 1];
            for (int i = 0; i < (recvData.Length - 1); i++)
            {
                data[i] = recvData[i + 1];
            }

            // mNumber is assigned only on this success path; on any failure the caller's string is
            // left as it was.
            mNumber = System.Text.ASCIIEncoding.ASCII.GetString(data);

            return rt;
        }
        /// <summary>
        /// Works the same way as config_getModelNumber, but sends the serial-number query and
        /// checks the payload for one fixed marker before decoding it.
        /// </summary>
        public static RETURN_CODE config_getSerialNumber(ref string sNumber)
        {
            byte[] recvData = new byte[1];
            byte[] sendData = new byte[1];
            bool getResponse = true;

            sendData = IDTechSDK.Common.getByteArray("784602"); //#IDG_COMMAND_GET_SERIAL_NO
            if (sendData.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_FAIL_DEAD;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(sendData, ref recvData, getResponse);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if ((recvData[0] != IDTechSDK.Common.ACK) || (recvData.Length < 2))    // 0x06 followed by data
            {
                //#IDG_RESPONSE_FAILURE start
                if ((recvData.Length == 3 || recvData.Length == 6))
                {
                    if (recvData[0] == IDTechSDK.Common.NAK)      // 0x15 followed by status code
                    {
                        return (RETURN_CODE)((recvData[1] << 8) + recvData[2]);
                    }
                }
                //#IDG_RESPONSE_FAILURE end
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            byte[] data = new byte[recvData.Length - 1];
            for (int i = 0; i < (recvData.Length - 1); i++)
            {
                data[i] = recvData[i + 1];
            }

            // An exact three-byte payload match is reported as the text "No Serial Number" rather
            // than decoded. Any other payload, including a longer one that starts with these
            // bytes, is decoded as ASCII.
            byte[] noSerialData = { 21, 98, 00 };

            if (data.SequenceEqual(noSerialData))
            {
                sNumber = "No Serial Number";
            }
            else
            {
                sNumber = System.Text.ASCIIEncoding.ASCII.GetString(data);
            }
            
            return rt;
        }
        /// <summary>
        /// Private. It writes a serial number by appending the serial's ASCII bytes, as hex, after
        /// the write command.
        /// </summary>
        private static RETURN_CODE config_setSerialNumber(string serial)
        {
            byte[] recvData = new byte[1];
            byte[] sendData = new byte[1];
            
            // Null or empty input is replaced with a fixed default. Any other input must be
            // exactly 9 or 10 characters; otherwise FAIL_BAD_INPUT is returned and nothing is
            // sent.
            if (serial == null || serial.Length == 0)
            {
                serial = "156200";
            }
            else if (serial.Length != 9 && serial.Length != 10)
            {
                return RETURN_CODE.RETURN_CODE_FAIL_BAD_INPUT;
            }
           
            // The SDK controller converts the text to a hex string, so it can be concatenated with
            // the hex command prefix before getByteArray parses the whole string.
            string serialHex = IDTechSDK.IDT_Device.sharedController.asciiToHex(serial);
            sendData = IDTechSDK.Common.getByteArray("784603" + serialHex);

            if (sendData.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_FAIL_DEAD;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(sendData, ref recvData, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // Only the first reply byte is checked here, since a write returns no payload to read.
            if (recvData[0] != IDTechSDK.Common.ACK)     //**0x06** indicates success.
            {
                //***check if it's IDG_RESPONSE_FAILURE start
                if ((recvData.Length == 3 || recvData.Length == 6))
                {
                    if (recvData[0] == IDTechSDK.Common.NAK)      // 0x15 followed by status code
                    {
                        return (RETURN_CODE)((recvData[1] << 8) + recvData[2]);
                    }
                }
                //***check if it's IDG_RESPONSE_FAILURE end
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            return rt;
        }
        /// <summary>
        /// Sets who drives the MSR and ICC LEDs. Each true (firmware) flag is sent as 0x00 and each
        /// false (software) flag as 0x01. The ICC argument defaults to firmware control.
        /// </summary>
        public static RETURN_CODE config_setLEDController(bool firmwareControlMSRLED, bool firmwareControlICCLED = true)
        {
            byte[] recvData = new byte[1];
            byte[] sendData = new byte[1];
            bool getResponse = true;

            byte msr = 0;
            byte icc = 0;
            if (!firmwareControlMSRLED)
            {
                msr = 1;
            }
            if (!firmwareControlICCLED)
            {
                icc = 1;
            }

            // Builds the payload as two flag bytes followed by six zero bytes. For example, MSR
            // under software control and ICC under firmware control gives "7853011108" + "01" +
            // "00" + "000000000000".
            sendData = IDTechSDK.Common.getByteArray("7853011108" + msr.ToString("X2") + icc.ToString("X2") + "000000000000");

            if (sendData.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_FAIL_DEAD;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(sendData, ref recvData, getResponse);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (recvData[0] != IDTechSDK.Common.ACK)     //**0x06** indicates success.
            {
                //***check if it's IDG_RESPONSE_FAILURE start
                if ((recvData.Length == 3 || recvData.Length == 6))
                {
                    if (recvData[0] == IDTechSDK.Common.NAK)      // 0x15 followed by status code
                    {
                        return (RETURN_CODE)((recvData[1] << 8) + recvData[2]);
                    }
                }
                //***check if it's IDG_RESPONSE_FAILURE end
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }
            // The SDK's shared software-control flags are updated only after an ACK, so a rejected
            // command leaves the local state as it was.
            IDTechSDK.IDT_Device.softwareControlMSRLED = !firmwareControlMSRLED;
            IDTechSDK.IDT_Device.softwareControlICCLED = !firmwareControlICCLED;

            return rt;
        }
        /// <summary>
        /// Reads the LED controller setting and stores the result both in the ref arguments and in
        /// the SDK's shared software-control flags, so later SDK calls see the device's setting.
        /// </summary>
        public static RETURN_CODE config_getLEDController(ref bool firmwareControlMSRLED, ref bool firmwareControlICCLED)
        {
            byte[] recvData = new byte[1];
            byte[] sendData = new byte[1];
            bool getResponse = true;

            sendData = IDTechSDK.Common.getByteArray("78520111");  //#IDG_COMMAND_GET_MSR_ICC_LED_CONTROLLER 

            if (sendData.Length < 2)    
            {
                return RETURN_CODE.RETURN_CODE_FAIL_DEAD;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(sendData, ref recvData, getResponse);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (recvData[0] != IDTechSDK.Common.ACK)     //**0x06** indicates success.
            {
                //***check if it's IDG_RESPONSE_FAILURE start
                if ((recvData.Length == 3 || recvData.Length == 6))
                {
                    if (recvData[0] == IDTechSDK.Common.NAK)      // 0x15 followed by status code
                    {
                        return (RETURN_CODE)((recvData[1] << 8) + recvData[2]);
                    }
                }
                //***check if it's IDG_RESPONSE_FAILURE end
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            // Byte 5 of the reply holds the MSR LED controller. Only 0x00 counts as firmware; any
            // non-zero value is treated as software.
            if (recvData[5] == 0)   //'0x00' means firmware, '0x01' means software" the MSR LEDs
            {
                firmwareControlMSRLED = true;
            }
            else
            {
                firmwareControlMSRLED = false;
            }

            // Byte 6 of the reply holds the ICC LED controller, read by the same zero/non-zero
            // rule as byte 5.
            if (recvData[6] == 0)   //'0x00' means firmware, '0x01' means software" the ICC LEDs
            {
                firmwareControlICCLED = true;
            }
            else
            {
                firmwareControlICCLED = false;
            }
            
            // Stores the inverse of the firmware flags, matching the convention used in
            // config_setLEDController.
            IDTechSDK.IDT_Device.softwareControlMSRLED = !firmwareControlMSRLED;
            IDTechSDK.IDT_Device.softwareControlICCLED = !firmwareControlICCLED;

            return rt;
        }
        /// <summary>
        /// Sets the beeper controller with the same encoding as the LEDs: firmware control is sent
        /// as 0x00 and software control as 0x01. The flag byte is followed by three zero bytes.
        /// </summary>
        public static RETURN_CODE config_setBeeperController(bool firmwareControlBeeper)
        {
            byte[] recvData = new byte[1];
            byte[] sendData = new byte[1];
            bool getResponse = true;

            byte beep = 0;
            
            if (!firmwareControlBeeper)
            {
                beep = 1; 
            }

            sendData = IDTechSDK.Common.getByteArray("7853011204 " + beep.ToString("X2") + "000000");

            if (sendData.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_FAIL_DEAD;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(sendData, ref recvData, getResponse);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (recvData[0] != IDTechSDK.Common.ACK)     //**0x06** indicates success.
            {
                //***check if it's IDG_RESPONSE_FAILURE start
                if ((recvData.Length == 3 || recvData.Length == 6))
                {
                    if (recvData[0] == IDTechSDK.Common.NAK)      // 0x15 followed by status code
                    {
                        return (RETURN_CODE)((recvData[1] << 8) + recvData[2]);
                    }
                }
                //***check if it's IDG_RESPONSE_FAILURE end
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }
            // Updates the shared SDK beeper flag only after the device has acknowledged the
            // change.
            IDTechSDK.IDT_Device.softwareControlBeeper = !firmwareControlBeeper;

            return rt;
        }
        /// <summary>
        /// Reads the beeper controller setting from byte 5 of an ACK reply and mirrors it into the
        /// SDK's shared softwareControlBeeper flag.
        /// </summary>
        public static RETURN_CODE config_getBeeperController(ref bool firmwareControlBeeper)
        {
            byte[] recvData = new byte[1];
            byte[] sendData = new byte[1];
            bool getResponse = true;

            sendData = IDTechSDK.Common.getByteArray("78520112");  //#IDG_COMMAND_GET_BEEPER_CONTROLLER

            if (sendData.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_FAIL_DEAD;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(sendData, ref recvData, getResponse);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (recvData[0] != IDTechSDK.Common.ACK)     //**0x06** indicates success.
            {
                //***check if it's IDG_RESPONSE_FAILURE start
                if ((recvData.Length == 3 || recvData.Length == 6))
                {
                    if (recvData[0] == IDTechSDK.Common.NAK)      // 0x15 followed by status code
                    {
                        return (RETURN_CODE)((recvData[1] << 8) + recvData[2]);
                    }
                }
                //***check if it's IDG_RESPONSE_FAILURE end
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            if (recvData[5] == 0)   //'0x00' means firmware, '0x01' means software" the beeper. 
            {
                firmwareControlBeeper = true;
            }
            else
            {
                firmwareControlBeeper = false;
            }

            IDTechSDK.IDT_Device.softwareControlBeeper = !firmwareControlBeeper;
            
            return rt;
        }
        /// <summary>
        /// Packs the two encryption switches into one settings byte: bit 0 for MSR and bit 1 for
        /// ICC. For example, msr true and icc true gives 0x03, sent as "7853010702" + "03" + "00".
        /// </summary>
        public static RETURN_CODE config_setEncryptionControl(bool msr, bool icc)
        {
            byte[] recvData = new byte[1];
            byte[] sendData = new byte[1];
            byte settings = 0;

           if (msr)
            {
                settings |= 0x01;
            }
            if (icc)
            {
                settings |= 0x02;
            }

            sendData = IDTechSDK.Common.getByteArray("7853010702" + settings.ToString("X2") + "00");

            if (sendData.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_FAIL_DEAD;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(sendData, ref recvData, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (recvData[0] != IDTechSDK.Common.ACK)     //**0x06** indicates success.
            {
                //***check if it's IDG_RESPONSE_FAILURE start
                if ((recvData.Length == 3 || recvData.Length == 6))
                {
                    if (recvData[0] == IDTechSDK.Common.NAK)      // 0x15 followed by status code
                    {
                        return (RETURN_CODE)((recvData[1] << 8) + recvData[2]);
                    }
                }
                //***check if it's IDG_RESPONSE_FAILURE end
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            return rt;
        }
        /// <summary>
        /// Reads the encryption setting and splits its low two bits back into the MSR and ICC
        /// flags. This is the reverse of config_setEncryptionControl.
        /// </summary>
        public static RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc)
        {
            byte[] recvData = new byte[1];
            byte[] sendData = new byte[1];
 
            sendData = IDTechSDK.Common.getByteArray("78520107");
            if (sendData.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_FAIL_DEAD;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(sendData, ref recvData, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if ((recvData[0] != IDTechSDK.Common.ACK) || (recvData.Length < 2))    // 0x06 followed by data
            {
                //#IDG_RESPONSE_FAILURE start
                if ((recvData.Length == 3 || recvData.Length == 6))
                {
                    if (recvData[0] == IDTechSDK.Common.NAK)      // 0x15 followed by status code
                    {
                        return (RETURN_CODE)((recvData[1] << 8) + recvData[2]);
                    }
                }
                //#IDG_RESPONSE_FAILURE end
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            // Byte 5 of the reply holds the settings; only bits 0 and 1 are used, so a value of
            // 0x07 reads the same as 0x03.
            byte settings = recvData[5];

            // The four branches cover every value of (settings & 0x03), so both ref arguments are
            // always assigned once this point is reached.
            if ((settings & 0x03) == 0x00)
            {
                msr = false;
                icc = false;
            }
            else if ((settings & 0x03) == 0x01)
            {
                msr = true;
                icc = false;
            }
            else if ((settings & 0x03) == 0x02)
            {
                msr = false;
                icc = true;
            }
            else if ((settings & 0x03) == 0x03)
            {
                msr = true;
                icc = true;
            }
           
            // Only the MSR result is copied into shared SDK state; the ICC result is returned to
            // the caller only.
            IDTechSDK.IDT_Device.isMSREncryptionEnabled = msr;

            return rt;
        }
        /// <summary>
        /// Changes the reader's baud rate from a selector value. On a dual-channel serial
        /// connection it then reopens the port at the matching rate.
        /// </summary>
        public static RETURN_CODE config_setBaudRate(int baud)
        {
            byte[] recvData = new byte[1];
            byte[] sendData = new byte[1];
            // The device type, protocol, connection type and port number are captured before
            // anything is sent, because the reconnection below reuses them after the device is
            // closed.
            IDT_DEVICE_Types deviceType = IDT_Device.getDeviceType();
            DEVICE_PROTOCOL_Types protocolType = IDT_Device.getProtocolType();
            DEVICE_INTERFACE_Types connType = IDT_Device.getConnectionType();
            int serialPort = IDT_Device.getSerialPort();
            
            if (sendData.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_FAIL_DEAD;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(sendData, ref recvData, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (recvData[0] != IDTechSDK.Common.ACK)     //**0x06** indicates success.
            {
                //***check if it's IDG_RESPONSE_FAILURE start
                if ((recvData.Length == 3 || recvData.Length == 6))
                {
                    if (recvData[0] == IDTechSDK.Common.NAK)      // 0x15 followed by status code
                    {
                        return (RETURN_CODE)((recvData[1] << 8) + recvData[2]);
                    }
                }
                //***check if it's IDG_RESPONSE_FAILURE end
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }
           
            // Only a dual-channel serial connection is closed and reopened; on any other interface
            // the method returns without touching the connection.
            if (connType == DEVICE_INTERFACE_Types.INTERFACE_SERIAL_DUAL_CHANNEL)
            {
                Profile.closeDevice(deviceType, DEVICE_INTERFACE_Types.INTERFACE_SERIAL_DUAL_CHANNEL);
                int newBaud = 0;

                // Maps the selector to a host-side rate. For example, selector 4 opens the port at
                // 9600 and selector 9 at 115200. Selectors 1, 5 and 8, and any value outside 1 to
                // 9, leave newBaud at 0.
                switch (baud)
                {
                    case 1:
                        newBaud = 0;
                        break;
                    case 2:
                        newBaud = 2400;
                        break;
                    case 3:
                        newBaud = 4800;
                        break;
                    case 4:
                        newBaud = 9600;
                        break;
                    case 5:
                        newBaud = 0;
                        break;
                    case 6:
                        newBaud = 19200;
                        break;
                    case 7:
                        newBaud = 38400;
                        break;
                    case 8:
                        newBaud = 0;
                        break;
                    case 9:
                        newBaud = 115200;
                        break;
                }
                // Reopens the same serial port with the same device type and protocol at the
                // mapped rate.
                IDT_Device.useSerialPort(deviceType, protocolType, serialPort, newBaud);
            }
            
            return rt;
        }
        /// <summary>
        /// Reads the reader's baud selector, on the same selector scale used by config_setBaudRate.
        /// </summary>
        public static RETURN_CODE config_getBaudRate(ref int baud)
        {
            byte[] recvData = new byte[1];
            byte[] sendData = new byte[1];
            
            if (sendData.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_FAIL_DEAD;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(sendData, ref recvData, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (recvData[0] != IDTechSDK.Common.ACK)     //**0x06** indicates success.
            {
                //***check if it's IDG_RESPONSE_FAILURE start
                if ((recvData.Length == 3 || recvData.Length == 6))
                {
                    if (recvData[0] == IDTechSDK.Common.NAK)      // 0x15 followed by status code
                    {
                        return (RETURN_CODE)((recvData[1] << 8) + recvData[2]);
                    }
                }
                //***check if it's IDG_RESPONSE_FAILURE end
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }
            // Byte 4 of the reply is an ASCII digit, converted to an integer by subtracting '0'. A
            // reply byte of 0x34 ('4') gives 4, which config_setBaudRate maps to 9600.
            baud = recvData[4] - '0';
            
            return rt;
        }
    }
}
