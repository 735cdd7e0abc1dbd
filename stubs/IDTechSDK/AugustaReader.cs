// Stand-in for ID TECH's SDK (IDTechSDK): a plain simulated ID TECH Augusta KB reader, behind IDTechComm.sendCommand.
//
// How it receives commands: IDTechComm.sendCommand(cmd, ref response, checkResponse, timeout) hands the command
// bytes exactly as the module built them (no STX/ETX/LRC: the link frames and unframes them) to Answer(cmd).
// Answer tries, in order: this file's handlers (answerSettings: read 0x52 / write 0x53 of a setting;
// answerDevice: the 0x78 0x46 queries of 006), then answerModules(cmd) (AugustaReader.Modules.cs: config, MSR,
// ICC), then answerEmv(cmd) (AugustaReader.Emv.cs: EMV). Each returns null for a command it does not know; a
// command nobody knows gets NAK. answerSettings answers a read only of a setting it holds (so a read whose reply
// has another form, e.g. 52 A2 model number, is left to answerModules). A handler returns the reply's payload, which is what sendCommand hands back
// when checkResponse is true, e.g. { ACK }, { ACK, data... }, { NAK, code hi, code lo }, or a setting read's
// { function ID, length, data... }. With checkResponse false sendCommand hands back the reply as it came over the
// link (Frame): a reply that starts with ACK or NAK as it is, any other in a frame STX payload ETX LRC.
//
// What a test does with it (state is static, one reader per process):
//   AugustaReader.PowerUp()  plugged in, settings back to their power-up defaults, no swipe, not open
//   AugustaReader.Unplug()   pulled out: an open link drops, discoverDevice finds nothing, commands fail
//   AugustaReader.PlugIn()   plugged back in (settings kept)
//   AugustaReader.Swipe(data) a card is swiped: data (the reader's card data) is held as the last swipe (Swiped)
//   AugustaReader.GetSetting(id) / SetSetting(id, value...) the stored setting, as read/written by 0x52/0x53
//   AugustaReader.IsOpen     a host holds the reader open (Profile.discoverDevice opens it, closeDevice closes it)
// The files of the other parts add their power-up state in powerUpModules / powerUpEmv and may react to a swipe
// in swipedModules / swipedEmv (partial methods).
using System;
using System.Collections.Generic;
using System.Text;

namespace IDTechSDK
{
    public static partial class AugustaReader
    {
        public const byte STX = 0x02;
        public const byte ETX = 0x03;
        public const byte READ_SETTING = 0x52;
        public const byte WRITE_SETTING = 0x53;
        public const byte SPEED = 0x12;

        // NAK codes (NAK, hi, lo)
        public const int ERROR_UNKNOWN_COMMAND = 0x0010;
        public const int ERROR_BAD_LENGTH = 0x0011;

        public static string FirmwareVersion = "Augusta KB FW v1.01";
        public static string BatteryVoltage = "5.00";
        public static bool DataKeyLoaded = true;
        public static Dictionary<byte, byte> Leds = new Dictionary<byte, byte>();
        public static byte IccLed = 0;
        public static byte[] DateTime = null;
        public static int Beeps = 0;
        static bool plugged = true;
        static bool open = false;
        static readonly Dictionary<byte, byte[]> settings = new Dictionary<byte, byte[]>();
        static byte[] swiped = null;
        static readonly object sync = new object();

        static partial void powerUpModules();
        static partial void powerUpEmv();
        static partial void swipedModules(byte[] data);
        static partial void swipedEmv(byte[] data);

        static AugustaReader()
        {
            PowerUp();
        }

        public static bool IsPlugged
        {
            get { return plugged; }
        }

        public static bool IsOpen
        {
            get { return open; }
        }

        // the settings held by the reader: function ID -> value bytes
        public static Dictionary<byte, byte[]> Settings
        {
            get { return settings; }
        }

        // the last card data swiped, null when none
        public static byte[] Swiped
        {
            get { return swiped; }
            set { swiped = value; }
        }

        public static void PowerUp()
        {
            lock (sync)
            {
                plugged = true;
                open = false;
                swiped = null;
                Leds.Clear();
                IccLed = 0;
                Beeps = 0;
                DataKeyLoaded = true;
                settings.Clear();
                settings[SPEED] = new byte[] { 0x33 };  // interface speed '3' at power-up
                powerUpModules();
                powerUpEmv();
            }
        }

        public static void Unplug()
        {
            plugged = false;
            open = false;
        }

        public static void PlugIn()
        {
            plugged = true;
        }

        public static void Open()
        {
            if (plugged)
                open = true;
        }

        public static void Close()
        {
            open = false;
        }

        public static void Swipe(byte[] data)
        {
            swiped = data;
            swipedModules(data);
            swipedEmv(data);
        }

        public static byte[] GetSetting(byte id)
        {
            byte[] value;
            return settings.TryGetValue(id, out value) ? value : null;
        }

        public static void SetSetting(byte id, params byte[] value)
        {
            settings[id] = value;
        }

        public static byte[] Answer(byte[] cmd)
        {
            lock (sync)
            {
                if (!plugged)
                    return null;
                byte[] reply = answerSettings(cmd) ?? answerDevice(cmd) ?? answerModules(cmd) ?? answerEmv(cmd);
                return reply ?? Nak(ERROR_UNKNOWN_COMMAND);
            }
        }

        public static byte[] Nak(int code)
        {
            return new byte[] { Common.NAK, (byte)(code >> 8), (byte)(code & 0xFF) };
        }

        public static byte[] Ack(byte[] data = null)
        {
            return Common.combineByteArrays(new byte[] { Common.ACK }, data);
        }

        // the reply as it goes over the link
        public static byte[] Frame(byte[] payload)
        {
            if (payload[0] == Common.ACK || payload[0] == Common.NAK)
                return payload;
            byte[] frame = new byte[payload.Length + 3];
            frame[0] = STX;
            Array.Copy(payload, 0, frame, 1, payload.Length);
            frame[payload.Length + 1] = ETX;
            frame[payload.Length + 2] = Lrc(frame, 1, payload.Length + 1);
            return frame;
        }

        // XOR of count bytes from index
        public static byte Lrc(byte[] data, int index, int count)
        {
            byte lrc = 0;
            for (int i = index; i < index + count; i++)
                lrc ^= data[i];
            return lrc;
        }

        // 52 <id>: { id, length, value... };  53 <id> <length> <value...>: ACK, the value stored
        static byte[] answerSettings(byte[] cmd)
        {
            if (cmd[0] == READ_SETTING)
            {
                if (cmd.Length != 2)
                    return Nak(ERROR_BAD_LENGTH);
                byte[] value = GetSetting(cmd[1]);
                if (value == null)
                    return null;
                byte[] reply = new byte[value.Length + 2];
                reply[0] = cmd[1];
                reply[1] = (byte)value.Length;
                Array.Copy(value, 0, reply, 2, value.Length);
                return reply;
            }
            if (cmd[0] == WRITE_SETTING)
            {
                if (cmd.Length < 3 || cmd.Length != cmd[2] + 3)
                    return Nak(ERROR_BAD_LENGTH);
                SetSetting(cmd[1], Common.subBytes(cmd, 3, cmd[2]));
                return Ack();
            }
            return null;
        }

        // Augusta_device's commands: 78 46 <sub> ..., 72 46 20 (ICC LED), 78 53 01 50 (date and time)
        static byte[] answerDevice(byte[] cmd)
        {
            if (cmd.Length >= 6 && cmd[0] == 0x72 && cmd[1] == 0x46 && cmd[2] == 0x20)
            {
                IccLed = cmd[3];
                return Ack();
            }
            if (cmd.Length >= 11 && cmd[0] == 0x78 && cmd[1] == 0x53 && cmd[2] == 0x01 && cmd[3] == 0x50)
            {
                DateTime = Common.subBytes(cmd, 6, 6);
                return Ack();
            }
            if (cmd.Length < 3 || cmd[0] != 0x78 || cmd[1] != 0x46)
                return null;
            switch (cmd[2])
            {
                case 0x01:  // firmware version
                    return Ack(Encoding.ASCII.GetBytes(FirmwareVersion));
                case 0x04:  // beep: index, frequency (2), duration (2)
                    if (cmd.Length != 8)
                        return Nak(ERROR_BAD_LENGTH);
                    Beeps++;
                    return Ack();
                case 0x05:  // battery voltage, 4 ASCII characters
                    return Ack(Encoding.ASCII.GetBytes(BatteryVoltage));
                case 0x06:  // LED: index, control [, on and off intervals]
                    if (cmd.Length != 5 && cmd.Length != 9)
                        return Nak(ERROR_BAD_LENGTH);
                    Leds[cmd[3]] = cmd[4];
                    return Ack();
                case 0x30:  // key status: 6 bytes, [3] = 1 when the data key is loaded
                    return Ack(new byte[] { 0x01, 0x00, 0x00, (byte)(DataKeyLoaded ? 1 : 0), 0x00, 0x00 });
                case 0x49:  // reboot: the settings stay, the link drops
                    open = false;
                    return Ack();
                case 0x50:  // self check
                    // Self check always passes here, since nothing is checked.
                    return Ack();
            }
            return null;
        }
    }
}
