/*
 * Bit flags for CanMsg.MSGTYPE; each uses its own bit, so they combine with |.
 */
namespace ElteBex
{
    /// <summary>
    /// The bits of CanMsg.MSGTYPE.
    /// </summary>
    public static class MsgType
    {
        public const byte MSGTYPE_STANDARD = 0x01;
        public const byte MSGTYPE_EXTENDED = 0x02;
        public const byte MSGTYPE_RTR = 0x04;
        public const byte MSGTYPE_DATA = 0x08;
    }
}
