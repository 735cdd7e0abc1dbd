/*
 * Wraps device configuration requests as static calls that return a RETURN_CODE; the exception is
 * DLL_Version, which returns text. A command byte array is sent through IDTechComm.sendCommand
 * with response checking on, and the reply is then sorted by its first byte. A reply starting with
 * ACK counts as success, and getters decode fixed byte offsets into their ref parameters. In most
 * methods, a three- or six-byte reply starting with NAK becomes a RETURN_CODE built from its
 * second and third bytes, and anything else becomes PARSING_RESPONSE_ERROR. Several methods copy
 * the result into shared IDT_Device flags, and a serial baud change closes and reopens the port.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using IDTechSDK;

namespace Augusta_KB_config
{
    /// <summary>
    /// All members are static, so any state between calls lives in IDTechComm and IDT_Device, not
    /// in this class.
    /// </summary>
    class IDTech_config
    {
        /// <summary>
        /// ASCII ACK and NAK control codes; the first reply byte is compared with these to tell
        /// acceptance from rejection.
        /// </summary>
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;

        public static string DLL_Version()
        {
            string productName, productVersion;
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            productName = versionInfo.ProductName;
            productVersion = versionInfo.FileVersion;
            return string.Format("{0}, Version {1}\r\n", productName, productVersion);
        }

        /**
        * This method returns the device Model Number of either the Pincad, Augusta or Unipay device that is connected.
        *
        * @param	ref string     mNumber	    is the string that is returned containing the model number
        */
        public static RETURN_CODE config_getModelNumber(ref string mNumber)
        {
            RETURN_CODE rt = RETURN_CODE.DEVICE_NOT_OPEN_ERROR;
            byte[] received = new byte[1];
            byte[] command = new byte[1];
            Boolean checkResponse;

            checkResponse = true;

            // The command comes from a hex string, and the length check refuses anything shorter
            // than two bytes before anything is sent.
            command = Common.getByteArray("52A2");
            if (command.Length < 2)
                return (RETURN_CODE.LENGTH_ERROR);

            // sendCommand fills received through the ref parameter; a non-SUCCESS result is passed
            // straight back and mNumber is left as the caller set it.
            rt = IDTechComm.sendCommand(command, ref received, checkResponse);

            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            // Any reply longer than one byte is decoded whole as ASCII, with no ACK or length
            // check, so its first byte becomes part of mNumber too; a one-byte reply falls through
            // to the parsing error.
            if (received.Length > 1)
            {
                mNumber = Encoding.ASCII.GetString(received);
            }
            else if (received[0] == ACK && received.Length >= 2)
            {
            }
            else
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing

            return rt;
        }


        /**
        * This method returns the Device Serial number of either the Pincad, Augusta or Unipay device that is connected.
        *
        * @param	ref string     sNumber	    is the string that is returned containing the serial number
        */
        public static RETURN_CODE config_getSerialNumber(ref string sNumber)
        {
            RETURN_CODE rt = RETURN_CODE.DEVICE_NOT_OPEN_ERROR;
            byte[] received = new byte[1];
            byte[] command = new byte[1];

            Boolean checkResponse;

            checkResponse = true;

            command = Common.getByteArray("524E");
            if (command.Length < 2)
                return (RETURN_CODE.LENGTH_ERROR);

            // A failed send is returned unchanged and sNumber is not touched.
            rt = IDTechComm.sendCommand(command, ref received, checkResponse);

            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            // A reply whose first byte is 0x4E, the same as the second command byte, carries the
            // serial number. Byte 2 is the payload length, byte 1 must equal that length plus one,
            // and the whole reply must be that length plus three. For example, received[2] = 5,
            // received[1] = 6 and 8 bytes in total.
            if (received[0] == 0x0004E && received.Length >= 2)
            {
                if (received.Length > 2)
                {
                    if (received[1] != (received[2] + 1) || (received.Length != (received[2] + 0x03)))
                        return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing
                }
                // Copies the payload that starts after the three header bytes; in the example
                // above this is bytes 3 to 7.
                var data = new byte[received[2]];
                Array.Copy(received, 3, data, 0, received[2]);
                //safety against the command not generating an error but no SN provided either.
                var emptyData = new byte[] { 0x015, 0x062, 0x000 };
                // A payload equal to this fixed three-byte pattern is reported as placeholder text
                // instead of being decoded.
                if (data.SequenceEqual(emptyData))
                    sNumber = "No Serial Number";
                else
                    sNumber = Encoding.ASCII.GetString(data);
            }
            else if (received.Length == 3 || received.Length == 6)
            {
                // Bytes 1 and 2 of a NAK reply form a big-endian code that is cast straight to
                // RETURN_CODE. For example, 0x15 0x01 0x02 gives (1 << 8) + 2 = 258. A short reply
                // that does not start with NAK is a parsing error.
                if (received[0] == NAK)
                {
                    return (RETURN_CODE)((received[1] << 8) + received[2]);
                }
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing
            }
            else
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing

            // rt can only be SUCCESS here, because every failure path has already returned.
            return rt;
        }

        /// <summary>
        /// Not public; an ACK-first reply counts as success and NAK replies are decoded the same
        /// way as in config_getSerialNumber.
        /// </summary>
        static RETURN_CODE config_setSerialNumber(string serial)
        {
            RETURN_CODE rt = RETURN_CODE.DEVICE_NOT_OPEN_ERROR;
            byte[] received = new byte[1];
            byte[] command = new byte[1];

            if (command.Length < 2)
                return (RETURN_CODE.LENGTH_ERROR);

            rt = IDTechComm.sendCommand(command, ref received, true);

            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            if (received[0] == ACK)
            {
            }
            else if (received.Length == 3 || received.Length == 6)
            {
                if (received[0] == NAK)
                {
                    return (RETURN_CODE)((received[1] << 8) + received[2]);
                }
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing
            }
            else
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing

            return rt;
        }

        public static RETURN_CODE config_setLEDController(Boolean firmwareControlMSRLED, Boolean firmwareControlICCLED = true)
        {
            RETURN_CODE rt = RETURN_CODE.DEVICE_NOT_OPEN_ERROR;
            byte[] received = new byte[1];
            byte[] command = new byte[1];
            Boolean checkResponse;

            checkResponse = true;

            if (command.Length < 2)
                return (RETURN_CODE.LENGTH_ERROR);


            rt = IDTechComm.sendCommand(command, ref received, checkResponse);

            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            // On the ACK path only the first byte is checked; no payload is read.
            if (received[0] == ACK)
            {
            }
            else if (received.Length == 3 || received.Length == 6)
            {
                if (received[0] == NAK)
                {
                    return (RETURN_CODE)((received[1] << 8) + received[2]);
                }
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing
            }
            else
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing

            // The shared flag is the inverse of the request: true means application software, not
            // firmware, drives the MSR LED. The flag is written only after the device has accepted
            // the command.
            IDT_Device.softwareControlMSRLED = !firmwareControlMSRLED;

            return rt;
        }

        public static RETURN_CODE config_getLEDController(ref Boolean firmwareControlMSRLED, ref Boolean firmwareControlICCLED)
        {
            RETURN_CODE rt = RETURN_CODE.DEVICE_NOT_OPEN_ERROR;
            byte[] received = new byte[1];
            byte[] command = new byte[1];
            Boolean checkResponse;

            checkResponse = true;

            if (command.Length < 2)
                return (RETURN_CODE.LENGTH_ERROR);


            rt = IDTechComm.sendCommand(command, ref received, checkResponse);

            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            // On ACK the reply needs at least seven bytes. Bytes 5 and 6 hold the MSR and ICC LED
            // settings, and zero means firmware control; for example, 0x00 and 0x01 give MSR true
            // and ICC false.
            if (received[0] == ACK)
            {
                if (received[5] == 0)
                {
                    firmwareControlMSRLED = true;
                }
                else
                {
                    firmwareControlMSRLED = false;
                }

                if (received[6] == 0)
                {
                    firmwareControlICCLED = true;
                }
                else
                {
                    firmwareControlICCLED = false;
                }

            }
            else if (received.Length == 3 || received.Length == 6)
            {
                if (received[0] == NAK)
                {
                    return (RETURN_CODE)((received[1] << 8) + received[2]);
                }
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing
            }
            else
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing

            // Both shared flags are refreshed from what the device reported, so IDT_Device matches
            // the hardware after a successful read.
            IDT_Device.softwareControlMSRLED = !firmwareControlMSRLED;
            IDT_Device.softwareControlICCLED = !firmwareControlICCLED;

            return rt;
        }

        public static RETURN_CODE config_setBeeperController(Boolean firmwareControlBeeper)
        {
            RETURN_CODE rt = RETURN_CODE.DEVICE_NOT_OPEN_ERROR;
            byte[] received = new byte[1];
            byte[] command = new byte[1];
            Boolean checkResponse;

            checkResponse = true;

            if (command.Length < 2)
                return (RETURN_CODE.LENGTH_ERROR);


            rt = IDTechComm.sendCommand(command, ref received, checkResponse);

            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            if (received[0] == ACK)
            {
            }
            else if (received.Length == 3 || received.Length == 6)
            {
                if (received[0] == NAK)
                {
                    return (RETURN_CODE)((received[1] << 8) + received[2]);
                }
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing
            }
            else
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing

            // Stored inverted like the LED flag, and only after an ACK, so a rejected command
            // leaves the previous setting in place.
            IDT_Device.softwareControlBeeper = !firmwareControlBeeper;

            return rt;
        }

        public static RETURN_CODE config_getBeeperController(ref Boolean firmwareControlBeeper)
        {
            RETURN_CODE rt = RETURN_CODE.DEVICE_NOT_OPEN_ERROR;

            byte[] received = new byte[1];
            byte[] command = new byte[1];
            Boolean checkResponse;

            checkResponse = true;

            if (command.Length < 2)
                return (RETURN_CODE.LENGTH_ERROR);


            rt = IDTechComm.sendCommand(command, ref received, checkResponse);

            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            // On ACK the reply needs at least six bytes; byte 5 equal to zero means the firmware
            // controls the beeper.
            if (received[0] == ACK)
            {
                if (received[5] == 0)
                {
                    firmwareControlBeeper = true;
                }
                else
                {
                    firmwareControlBeeper = false;
                }
            }
            else if (received.Length == 3 || received.Length == 6)
            {
                if (received[0] == NAK)
                {
                    return (RETURN_CODE)((received[1] << 8) + received[2]);
                }
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing
            }
            else
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing


            // Keeps the shared beeper flag in step with the setting just read back from the
            // device.
            IDT_Device.softwareControlBeeper = !firmwareControlBeeper;
            return rt;
        }

        /// <summary>
        /// Only sends and sorts the reply; unlike the LED and beeper setters it changes no
        /// IDT_Device flag.
        /// </summary>
        public static RETURN_CODE config_setEncryptionControl(Boolean msr, Boolean icc)            
        {
            RETURN_CODE rt = RETURN_CODE.DEVICE_NOT_OPEN_ERROR;
            byte[] received = new byte[1];
            byte[] command = new byte[1];

            if (command.Length < 2)
                return (RETURN_CODE.LENGTH_ERROR);


            rt = IDTechComm.sendCommand(command, ref received, true);

            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            if (received[0] == ACK)
            {
            }
            else if (received.Length == 3 || received.Length == 6)
            {
                if (received[0] == NAK)
                {
                    return (RETURN_CODE)((received[1] << 8) + received[2]);
                }
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing
            }
            else
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing

            return rt;
        }

        public static RETURN_CODE config_getEncryptionControl(ref Boolean msr, ref Boolean icc)
        {
            RETURN_CODE rt = RETURN_CODE.DEVICE_NOT_OPEN_ERROR;
            byte[] received = new byte[1];
            byte[] command = new byte[1];

            if (command.Length < 2)
                return (RETURN_CODE.LENGTH_ERROR);


            rt = IDTechComm.sendCommand(command, ref received, true);

            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            if (received[0] == ACK && received.Length >= 2)
            {
                byte encrypt_control = received[5];
                // Only the low two bits of byte 5 matter: 0 means neither, 1 means MSR only and 3
                // means both. For example, 0x07 & 0x3 = 3 sets both to true. The value 2 matches
                // no branch, so msr and icc keep whatever the caller passed in.
                if ((encrypt_control & 0x3) == 0)
                {
                    msr = false;
                    icc = false;
                }
                else if ((encrypt_control & 0x3) == 1)
                {
                    msr = true;
                    icc = false;
                }
                else if ((encrypt_control & 0x3) == 3)
                {
                    msr = true;
                    icc = true;
                }
            }
            else if (received.Length == 3 || received.Length == 6)
            {
                if (received[0] == NAK)
                {
                    return (RETURN_CODE)((received[1] << 8) + received[2]);
                }
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing
            }
            else
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing

            // Only MSR encryption is copied into IDT_Device; when the bits equal 2, this is the
            // caller's original msr value.
            IDT_Device.isMSREncryptionEnabled = msr;

            return rt;
        }

        public static RETURN_CODE config_setBaudRate(int baud)
        {
            RETURN_CODE rt = RETURN_CODE.DEVICE_NOT_OPEN_ERROR;
            byte[] received = new byte[1];
            byte[] command = new byte[1];

            // The connection settings are read before the command is sent, so the port can be
            // reopened with the same device type, protocol and port number after it is closed.
            IDT_DEVICE_Types type = IDT_Device.getDeviceType();
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();
            DEVICE_INTERFACE_Types device_interface = IDT_Device.getConnectionType();
            int port = IDT_Device.getSerialPort();

            if (command.Length < 2)
                return (RETURN_CODE.LENGTH_ERROR);


            rt = IDTechComm.sendCommand(command, ref received, true);

            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            if (received[0] == ACK)
            {
            }
            else if (received.Length == 3 || received.Length == 6)
            {
                if (received[0] == NAK)
                {
                    return (RETURN_CODE)((received[1] << 8) + received[2]);
                }
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing
            }
            else
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing
            // Only a serial connection is reopened; other interfaces return SUCCESS after the ACK
            // alone and keep their current link.
            if (device_interface == DEVICE_INTERFACE_Types.SERIAL)
            {
                // The port must be closed before useSerialPort reopens it at the new rate.
                Profile.closeDevice(type, device_interface);
                int intBaud = 0;
                // Maps the baud code to a rate: 2 gives 2400, 3 gives 4800, 4 gives 9600, 6 gives
                // 19200, 7 gives 38400 and 9 gives 115200. Codes 1, 5 and 8, and any other value,
                // give 0, which is passed to useSerialPort as it is.
                switch (baud)
                {
                    case 1:
                        intBaud = 0;
                        break;
                    case 2:
                        intBaud = 2400;
                        break;
                    case 3:
                        intBaud = 4800;
                        break;
                    case 4:
                        intBaud = 9600;
                        break;
                    case 5:
                        intBaud = 0;
                        break;
                    case 6:
                        intBaud = 19200;
                        break;
                    case 7:
                        intBaud = 38400;
                        break;
                    case 8:
                        intBaud = 0;
                        break;
                    case 9:
                        intBaud = 115200;
                        break;
                    default:
                        intBaud = 0;
                        break;
                }
                IDT_Device.useSerialPort(type, protocol, port, intBaud);
            }


            return rt;
        }

        public static RETURN_CODE config_getBaudRate(ref int baud)
        {
            RETURN_CODE rt = RETURN_CODE.DEVICE_NOT_OPEN_ERROR;
            byte[] received = new byte[1];
            byte[] command = new byte[1];

            if (command.Length < 2)
                return (RETURN_CODE.LENGTH_ERROR);


            rt = IDTechComm.sendCommand(command, ref received, true);

            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            if (received[0] == ACK)
            {
                // Byte 4 is an ASCII digit, so subtracting 0x30 gives the code; for example, '6'
                // (0x36) becomes 6, which config_setBaudRate maps to 19200. On this path the reply
                // needs at least five bytes.
                baud = received[4] - 0x30;
            }
            else if (received.Length == 3 || received.Length == 6)
            {
                if (received[0] == NAK)
                {
                    return (RETURN_CODE)((received[1] << 8) + received[2]);
                }
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing
            }
            else
                return (RETURN_CODE.PARSING_RESPONSE_ERROR);//Error Parsing




            return rt;
        }


    }
}
