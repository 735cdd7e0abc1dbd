// Stand-in for ID TECH's SDK (IDTechSDK): Common, the constants and byte/hex/string helpers the Augusta
// modules call, written from their calls. The TLV and parse helpers are in Common.Tlv.cs.
using System;
using System.Text;
using System.Threading;

namespace IDTechSDK
{
    public static partial class Common
    {
        public const byte ACK = 0x06;
        public const byte NAK = 0x15;
        public const byte SUCCESS = 0x00;
        // NAK <code> from the UART link maps to RETURN_CODE (IDG_UART_ERROR_CODE + code)
        public const int IDG_UART_ERROR_CODE = 0x0E00;
        // an NGA/IDG status byte maps to RETURN_CODE (IDG_ERROR_CODE + status)
        const int IDG_ERROR_CODE = 0x0D00;

        // "7846 01" -> { 0x78, 0x46, 0x01 }; white space is skipped; anything not hex gives an empty array
        public static byte[] getByteArray(string hex)
        {
            if (hex == null)
                return new byte[0];
            StringBuilder digits = new StringBuilder();
            foreach (char c in hex)
            {
                if (!char.IsWhiteSpace(c))
                    digits.Append(c);
            }
            if (digits.Length % 2 != 0)
                return new byte[0];
            byte[] data = new byte[digits.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                if (!byte.TryParse(digits.ToString(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out data[i]))
                    return new byte[0];
            }
            return data;
        }

        public static string getHexStringFromBytes(byte[] data)
        {
            if (data == null)
                return "";
            StringBuilder hex = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
                hex.Append(b.ToString("X2"));
            return hex.ToString();
        }

        // length bytes of data from index, as ASCII text
        public static string byteToString(byte[] data, int index, int length)
        {
            if (data == null || index < 0 || length <= 0 || index >= data.Length)
                return "";
            if (index + length > data.Length)
                length = data.Length - index;
            return Encoding.ASCII.GetString(data, index, length);
        }

        // "V1" -> "5631"
        public static string stringToHexString(string text)
        {
            if (text == null)
                return "";
            return getHexStringFromBytes(Encoding.ASCII.GetBytes(text));
        }

        public static byte[] EncodeStringToBytes(string text)
        {
            if (text == null)
                return new byte[0];
            return Encoding.ASCII.GetBytes(text);
        }

        public static byte[] combineByteArrays(byte[] first, byte[] second)
        {
            if (first == null)
                first = new byte[0];
            if (second == null)
                second = new byte[0];
            byte[] both = new byte[first.Length + second.Length];
            Array.Copy(first, 0, both, 0, first.Length);
            Array.Copy(second, 0, both, first.Length, second.Length);
            return both;
        }

        public static byte[] subBytes(byte[] data, int index, int length)
        {
            if (data == null || index < 0 || length <= 0 || index >= data.Length)
                return new byte[0];
            if (index + length > data.Length)
                length = data.Length - index;
            byte[] part = new byte[length];
            Array.Copy(data, index, part, 0, length);
            return part;
        }

        // a data length as the two length bytes of a command, in hex, most significant first
        public static string getDataLength(int length)
        {
            return ((length >> 8) & 0xFF).ToString("X2") + (length & 0xFF).ToString("X2");
        }

        public static void pause(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        // a timeout in seconds as the two timeout bytes of a command, in hex
        public static string getTimeout(int seconds)
        {
            if (seconds < 0)
                seconds = 0;
            if (seconds > 0xFFFF)
                seconds = 0xFFFF;
            return getDataLength(seconds);
        }

        // an NGA ("ViVOtech2") protocol-2 frame: header, command, sub-command, length, data, CRC
        public static byte[] grsiP2Command(byte command, byte subCommand, byte[] data = null)
        {
            if (data == null)
                data = new byte[0];
            byte[] header = Encoding.ASCII.GetBytes("ViVOtech2\0");
            byte[] frame = new byte[header.Length + 4 + data.Length + 2];
            Array.Copy(header, frame, header.Length);
            int i = header.Length;
            frame[i++] = command;
            frame[i++] = subCommand;
            frame[i++] = (byte)(data.Length >> 8);
            frame[i++] = (byte)(data.Length & 0xFF);
            Array.Copy(data, 0, frame, i, data.Length);
            ushort crc = crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)(crc & 0xFF);
            frame[frame.Length - 1] = (byte)(crc >> 8);
            return frame;
        }

        // CRC-16/CCITT (0xFFFF start) of the first length bytes
        static ushort crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        // the RETURN_CODE of an NGA reply's status byte (the command byte does not change it)
        public static RETURN_CODE getIDGError(byte command, byte status)
        {
            if (status == SUCCESS)
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return (RETURN_CODE)(IDG_ERROR_CODE + status);
        }
    }
}
