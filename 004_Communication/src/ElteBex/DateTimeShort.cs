/*
 * Converts between DateTime and seven bytes: a two-byte big-endian year, then month, day, hour,
 * minute and second. The bytes go at a given offset or at the time position of a packet.
 */
using System;

namespace ElteBex
{
    /// <summary>
    /// The 7-byte time of a packet or history entry: year (high, low), month, day, hour, minute, second.
    /// </summary>
    public static class DateTimeShort
    {
        public const int SIZE = 7;

        public static DateTime toDateTime(byte[] buf)
        {
            return toDateTime(buf, (int)CommunicationSocket.PacketPositions.timeStart);
        }

        public static DateTime toDateTime(byte[] buf, int offset)
        {
            try
            {
                // Bytes 0x01, 0x00 give year 256. An impossible date such as month 13 gives
                // DateTime.MinValue instead of an exception, but a buffer too short still throws
                // IndexOutOfRangeException.
                return new DateTime(buf[offset] << 8 | buf[offset + 1], buf[offset + 2], buf[offset + 3],
                                    buf[offset + 4], buf[offset + 5], buf[offset + 6]);
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        public static void insertByteArray(byte[] buf, DateTime dateTime)
        {
            insertByteArray(buf, (int)CommunicationSocket.PacketPositions.timeStart, dateTime);
        }

        public static void insertByteArray(byte[] buf, int offset, DateTime dateTime)
        {
            // Only whole seconds are stored; milliseconds are dropped.
            buf[offset] = (byte)(dateTime.Year >> 8);
            buf[offset + 1] = (byte)dateTime.Year;
            buf[offset + 2] = (byte)dateTime.Month;
            buf[offset + 3] = (byte)dateTime.Day;
            buf[offset + 4] = (byte)dateTime.Hour;
            buf[offset + 5] = (byte)dateTime.Minute;
            buf[offset + 6] = (byte)dateTime.Second;
        }
    }
}
