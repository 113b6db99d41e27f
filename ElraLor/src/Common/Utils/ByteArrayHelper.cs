using System;
using System.Linq;
using System.Net;
using System.Text;

namespace ElraLor.Common.Utils
{
    /// <summary>
    /// Converts strings, IP addresses and 16-bit numbers to and from the byte layouts sent to the
    /// device. Most methods log failures and return a fallback value instead of throwing.
    /// </summary>
    public static class ByteArrayHelper
    {
        public static byte[] GetByteArrayForString(string strValue)
        {
            // Null or empty input gives a zero-length array, never null.
            if (string.IsNullOrEmpty(strValue))
            {
                return new byte[0];
            }
            return Encoding.UTF8.GetBytes(strValue);
        }

        public static byte[] GetByteArrayForIPAddress(string strValue)
        {
            if (!string.IsNullOrWhiteSpace(strValue))
            {
                try
                {
                    // IPv4 text gives four bytes and IPv6 text gives sixteen.
                    var address = IPAddress.Parse(strValue);
                    var bytes = address.GetAddressBytes();
                    return bytes.ToLittleEndian();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(GetByteArrayForIPAddress), typeof(ByteArrayHelper).ToString());
                }
            }

            // Blank or unparsable input yields four zero bytes, which ReadIpFromByteArray reads
            // back as an empty string.
            return new byte[4];
        }

        public static string ReadIpFromByteArray(byte[] ipAddressBytes)
        {
            string ipAddress = string.Empty;
            try
            {
                // The IPAddress constructor throws for null input or for lengths other than 4 or
                // 16. The error is logged and the result stays empty.
                var ipAddressObject = new IPAddress(ipAddressBytes);
                var ipAddressString = ipAddressObject.ToString();
                // The all-zero address means "not set" and is shown as an empty string.
                ipAddress = ipAddressString == "0.0.0.0" ? string.Empty : ipAddressString;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ReadIpFromByteArray), typeof(ByteArrayHelper).ToString());
            }

            return ipAddress;
        }

        /// <summary>
        /// Converts an short integer into a byte array
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns>Byte Array</returns>
        public static byte[] GetByteArrayForU16Int(string strValue)
        {
            // These two zero bytes are kept when the input is blank or not a valid ushort, such as
            // "-1" or "70000". In that case 0 is encoded.
            byte[] bytes = new byte[2];

            if (!string.IsNullOrWhiteSpace(strValue))
            {
                try
                {
                    // BitConverter uses host byte order. On a little-endian host, "300" gives
                    // {0x2C, 0x01}.
                    bytes = BitConverter.GetBytes(ushort.Parse(strValue));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(GetByteArrayForU16Int), typeof(ByteArrayHelper).ToString());
                }
            }
            return bytes.ToLittleEndian();
        }
        /// <summary>
        /// Returns a number as a string from a byte array
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns>Number as string</returns>
        public static string UInt16StringFromBytes(byte[] bytes)
        {
            // Convert an array of bytes to a short
            string result;
            try
            {
                // This reads the first two bytes in host order and does not reverse them. Null
                // input or fewer than two bytes throws, and the result is then empty.
                UInt16 convertedValFromBytes = BitConverter.ToUInt16(bytes, 0);
                result = convertedValFromBytes.ToString();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(UInt16StringFromBytes), typeof(ByteArrayHelper).ToString());
                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Returns a string from a byte array
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns>String</returns>
        public static string StringFromBytes(byte[] bytes)
        {
            string result;
            try
            {
                if (bytes == null || bytes.Length == 0)
                {
                    result = string.Empty;
                }
                else
                {
                    // Only trailing NUL bytes are trimmed. A NUL in the middle stays in the
                    // string.
                    result = Encoding.UTF8.GetString(bytes).TrimEnd('\0');
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(StringFromBytes), typeof(ByteArrayHelper).ToString());
                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// This method sends back the bytes array in little endian if this computer is little endian, and if not
        /// it reverses the bytes in the array and returns it. This is used for sending integers into zones on the controller
        /// </summary>
        public static byte[] ToLittleEndian(this byte[] bytes)
        {
            // A little-endian host gets back the same array instance, and any other host gets a
            // reversed copy. Callers cannot rely on receiving a new array.
            return BitConverter.IsLittleEndian ? bytes : bytes.Reverse().ToArray();
        }
    }
}
