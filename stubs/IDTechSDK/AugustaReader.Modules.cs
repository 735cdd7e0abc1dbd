// Stand-in for ID TECH's SDK (IDTechSDK): the simulated Augusta KB's answers to the configuration, MSR and ICC
// commands of the config, MSR, ICC and device modules (see the top of AugustaReader.cs for how commands arrive), from its state:
//   52 A2                      model number, the payload is the ASCII text (the 0x52/0x53 settings family, the serial
//                              number 0x4E = { length, ASCII... } and the MSR settings among them, are AugustaReader.cs's)
//   78 46 02 / 20 / 03 <ascii> serial number, model number, serial number written
//   78|72 53 01 <id> <len> <v> a configuration value written: ACK (LED/beeper controller, encryption, key type/format,
//                              ICC notification, function and reading mode); 78|72 52 01 <id>: ACK 01 id <len hi>
//                              <len lo> value...; 72 52 02 <id>: ACK, the command, <len hi> <len lo> value...
//   50 01 30 / 50 01 32        MSR armed for a swipe / cancelled: a swipe disarms it (the reader sends the swipe to
//                              the host in its own formats: AugustaReader.Emv.cs)
//   50 01 31 / 50 01 33        the last swipe's card data in the enhanced MSR format (NAK ERROR_NOT_FOUND when none)
//                              / that card data cleared
//   46 4D 01 / 46 4D 03 <len hi> <len lo> <list> [MAC length]   white list read ({ len lo, len hi, list... }) / written
//   72 46 6E / 4D / 24         ICC power on (ACK + ATR) / off / reader status (bit 0 card in, bit 1 powered,
//                              bit 2 ICC_READER_STATUS.CARD_IN_EMV_MODE), then the ATR while powered
//   72 46 41|63 <APDU>         APDU to the powered card: ACK + response + SW1 SW2;  72 46 62: ACK + the APDU KSN (10 bytes)
// Test hooks: CardInserted (a chip card seated, true at power-up), MsrArmed, ModelNumber, WhiteList.
using System;
using System.Collections.Generic;
using System.Text;

namespace IDTechSDK
{
    public static partial class AugustaReader
    {
        public const byte MODEL_NUMBER = 0xA2;
        public const byte SERIAL_NUMBER = 0x4E;
        public const byte MSR_FUNCTION = 0x1A;
        // NAK code: no card, or the card is not powered
        public const int ERROR_NO_CARD = 0x0060;

        public static string ModelNumber = "Augusta KB";
        public static bool CardInserted = true;
        public static bool IccPowered = false;
        public static bool MsrArmed = false;
        public static byte[] WhiteList = new byte[0];
        // the card's answer to reset
        public static readonly byte[] Atr = { 0x3B, 0x68, 0x00, 0x00, 0x41, 0x55, 0x47, 0x55, 0x53, 0x54, 0x41, 0x31 };
        // (command group 0x72/0x78) << 8 | function ID -> value
        static readonly Dictionary<int, byte[]> config = new Dictionary<int, byte[]>();
        static readonly Random challenge = new Random();
        static int apduCounter = 0;

        static partial void powerUpModules()
        {
            SetSetting(SERIAL_NUMBER, Common.combineByteArrays(new byte[] { 9 }, Encoding.ASCII.GetBytes("AK1234567")));
            SetSetting(MSR_FUNCTION, 0x31);  // MSR on, not buffered
            SetSetting(0x49, 0x34);          // clear PAN digits
            SetSetting(0x50, 0x30);          // expiration mask
            SetSetting(0x4C, 0x31);          // swipe encryption
            SetSetting(0x84, 0x00);          // forced encryption
            SetSetting(0x86, 0x07);          // mask option
            config.Clear();
            config[0x7811] = new byte[8];    // MSR and ICC LEDs under firmware control
            config[0x7812] = new byte[4];    // beeper under firmware control
            config[0x7807] = new byte[] { 0x03, 0x00 };  // MSR and ICC data encrypted
            config[0x7802] = new byte[] { 0x00 };        // ICC DUKPT key type
            config[0x7803] = new byte[] { 0x00 };        // ICC DUKPT key format
            config[0x7208] = new byte[] { 0x30 };        // ICC expiry date option
            config[0x7210] = new byte[] { 0x01 };        // ICC notification on
            config[0x7211] = new byte[] { 0x31 };        // ICC on, without notification
            config[0x7212] = new byte[] { 0x30 };        // ICC reading mode 0
            CardInserted = true;
            IccPowered = false;
            MsrArmed = false;
            WhiteList = new byte[0];
            apduCounter = 0;
        }

        // a swipe disarms the MSR
        static partial void swipedModules(byte[] data)
        {
            if (!MsrArmed || !open)
                return;
            MsrArmed = false;
        }

        // the reply payload to cmd, or null when cmd is not one of these
        static byte[] answerModules(byte[] cmd)
        {
            if (cmd.Length < 2)
                return null;
            if (cmd[0] == READ_SETTING && cmd[1] == MODEL_NUMBER)
                return Encoding.ASCII.GetBytes(ModelNumber);
            if (cmd[0] == 0x50 && cmd.Length == 3 && cmd[1] == 0x01 && (cmd[2] == 0x30 || cmd[2] == 0x32))
            {
                MsrArmed = cmd[2] == 0x30;
                return Ack();
            }
            if (cmd[0] == 0x50 && cmd.Length == 3 && cmd[1] == 0x01 && cmd[2] == 0x31)
                return swiped == null ? Nak(ERROR_NOT_FOUND) : encryptedSwipe(splitTracks(Encoding.ASCII.GetString(swiped)));
            if (cmd[0] == 0x50 && cmd.Length == 3 && cmd[1] == 0x01 && cmd[2] == 0x33)
            {
                swiped = null;
                return Ack();
            }
            if (cmd[0] == 0x46 && cmd[1] == 0x4D && cmd.Length >= 3)
                return answerWhiteList(cmd);
            if ((cmd[0] == 0x72 || cmd[0] == 0x78) && cmd.Length >= 4 && (cmd[2] == 0x01 || cmd[2] == 0x02 && cmd[1] == READ_SETTING) && (cmd[1] == READ_SETTING || cmd[1] == WRITE_SETTING))
                return answerConfig(cmd);
            if (cmd[0] == 0x78 && cmd[1] == 0x46 && cmd.Length >= 3)
                return answerIdentity(cmd);
            if (cmd[0] == 0x72 && cmd[1] == 0x46 && cmd.Length >= 3)
                return answerIcc(cmd);
            return null;
        }

        static byte[] answerWhiteList(byte[] cmd)
        {
            if (cmd[2] == 0x01)
                return Common.combineByteArrays(new byte[] { (byte)(WhiteList.Length & 0xFF), (byte)(WhiteList.Length >> 8) }, WhiteList);
            if (cmd[2] != 0x03)
                return null;
            if (cmd.Length < 5 || cmd.Length < 5 + (cmd[3] << 8) + cmd[4])
                return Nak(ERROR_BAD_LENGTH);
            WhiteList = Common.subBytes(cmd, 5, (cmd[3] << 8) + cmd[4]);
            return Ack();
        }

        static byte[] answerConfig(byte[] cmd)
        {
            int key = (cmd[0] << 8) | cmd[3];
            if (cmd[1] == WRITE_SETTING)
            {
                if (cmd.Length < 5 || cmd.Length != 5 + cmd[4])
                    return Nak(ERROR_BAD_LENGTH);
                config[key] = Common.subBytes(cmd, 5, cmd[4]);
                return Ack();
            }
            byte[] value;
            if (cmd.Length != 4 || !config.TryGetValue(key, out value))
                return Nak(cmd.Length != 4 ? ERROR_BAD_LENGTH : ERROR_UNKNOWN_COMMAND);
            byte[] head = cmd[2] == 0x02 ? cmd : new byte[] { 0x01, cmd[3] };
            return Ack(Common.combineByteArrays(head, Common.combineByteArrays(new byte[] { (byte)(value.Length >> 8), (byte)value.Length }, value)));
        }

        // Augusta_config's model and serial number
        static byte[] answerIdentity(byte[] cmd)
        {
            byte[] serial = GetSetting(SERIAL_NUMBER) ?? new byte[1];
            switch (cmd[2])
            {
                case 0x02:
                    return Ack(Common.subBytes(serial, 1, serial[0]));
                case 0x20:
                    return Ack(Encoding.ASCII.GetBytes(ModelNumber));
                case 0x03:
                    if (cmd.Length < 4)
                        return Nak(ERROR_BAD_LENGTH);
                    SetSetting(SERIAL_NUMBER, Common.combineByteArrays(new byte[] { (byte)(cmd.Length - 3) }, Common.subBytes(cmd, 3, cmd.Length - 3)));
                    return Ack();
            }
            return null;
        }

        static byte[] answerIcc(byte[] cmd)
        {
            switch (cmd[2])
            {
                case 0x6E:  // power on
                    if (!CardInserted)
                        return Nak(ERROR_NO_CARD);
                    IccPowered = true;
                    return Ack(Atr);
                case 0x4D:  // power off
                    IccPowered = false;
                    return Ack();
                case 0x24:  // reader status, then the ATR while powered
                    return Ack(Common.combineByteArrays(new byte[] { (byte)((CardInserted ? 0x05 : 0) | (CardInserted && IccPowered ? 0x02 : 0)) }, CardInserted && IccPowered ? Atr : null));
                case 0x41:  // APDU
                case 0x63:  // encrypted APDU
                    if (!CardInserted || !IccPowered)
                        return Nak(ERROR_NO_CARD);
                    apduCounter++;
                    return Ack(cardAnswer(Common.subBytes(cmd, 3, cmd.Length - 3)));
                case 0x62:  // the KSN of the APDU key, its counter the APDUs exchanged
                    return Ack(new byte[] { 0xFF, 0xFF, 0x98, 0x76, 0x54, 0x32, 0x10, 0xE0, (byte)(apduCounter >> 8), (byte)apduCounter });
            }
            return null;
        }

        // the chip card: SELECT answers 90 00, GET CHALLENGE Le random bytes and 90 00, other instructions 6D 00
        static byte[] cardAnswer(byte[] apdu)
        {
            if (apdu.Length < 4)
                return new byte[] { 0x67, 0x00 };
            // Every SELECT answers 90 00, whatever it names. A real card answers 6A 82 for a file
            // or application it does not have.
            if (apdu[1] == 0xA4)
                return new byte[] { 0x90, 0x00 };
            if (apdu[1] == 0x84)
            {
                // Le 00 gives 8 bytes here, where ISO 7816-4 reads it as 256. An APDU without Le
                // also gets 8.
                byte[] answer = new byte[(apdu.Length > 4 && apdu[4] > 0 ? apdu[4] : 8) + 2];
                challenge.NextBytes(answer);
                answer[answer.Length - 2] = 0x90;
                answer[answer.Length - 1] = 0x00;
                return answer;
            }
            return new byte[] { 0x6D, 0x00 };
        }
    }
}
