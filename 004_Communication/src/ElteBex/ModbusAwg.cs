/*
 * Collects constants for a Modbus gateway: a default port, a device distance, field indexes for a
 * record and a separate list of parameter numbers. The field indexes run from 0 to 73, and the
 * parameter numbers from 1 to 8. The two groups overlap in value, so the same number means
 * different things depending on which group a caller uses.
 */
using System;

namespace ElteBex
{
    public class ModbusAwg
    {
        /// <summary>
        /// 502 is the standard Modbus TCP port.
        /// </summary>
        public const UInt16 DEFAULT_PORT = 502;

        /// <summary>
        /// Exposed as a shared constant; no use appears among these files.
        /// </summary>
        public const int DEVICE_DISTANCE = 400;

        /*defines for ModbusTest of AGW/AWG recFieldAwg*/
        public const int LogicalServerMac   = 0;
        /// <summary>
        /// The field indexes rise by one, so each constant is its position in the record.
        /// </summary>
        public const int DeviceFlags        = 1;
        public const int Event_DB0          = 2;
        public const int Event_DB1          = 3;
        public const int Event_DB2          = 4;
        public const int Event_DB3          = 5;
        public const int Event_DB4          = 6;
        public const int Event_DB5          = 7;
        public const int Event_DB6          = 8;
        public const int Event_DB7          = 9;

        /// <summary>
        /// Each "s" event index is its event index plus 8, e.g. Event_DB3 is 5 and sEvent_DB3 is
        /// 13.
        /// </summary>
        public const int sEvent_DB0         = 10;
        public const int sEvent_DB1         = 11;
        public const int sEvent_DB2         = 12;
        public const int sEvent_DB3         = 13;
        public const int sEvent_DB4         = 14;
        public const int sEvent_DB5         = 15;
        public const int sEvent_DB6         = 16;
        public const int sEvent_DB7         = 17;

        public const int Status             = 18;
        public const int Target_Flags       = 19;
        public const int SmokeConcentration = 20;
        public const int Temperature        = 21;
        public const int Contamination      = 22;

        /// <summary>
        /// Sixteen entries with hex suffixes 0 to F, covering indexes 23 to 38.
        /// </summary>
        public const int Com_Mal_DB0        = 23;
        public const int Com_Mal_DB1        = 24;
        public const int Com_Mal_DB2        = 25;
        public const int Com_Mal_DB3        = 26;
        public const int Com_Mal_DB4        = 27;
        public const int Com_Mal_DB5        = 28;
        public const int Com_Mal_DB6        = 29;
        public const int Com_Mal_DB7        = 30;
        public const int Com_Mal_DB8        = 31;
        public const int Com_Mal_DB9        = 32;
        public const int Com_Mal_DBA        = 33;
        public const int Com_Mal_DBB        = 34;
        public const int Com_Mal_DBC        = 35;
        public const int Com_Mal_DBD        = 36;
        public const int Com_Mal_DBE        = 37;
        public const int Com_Mal_DBF        = 38;

        /// <summary>
        /// Each "s" entry is its Com_Mal entry plus 16, e.g. Com_Mal_DBA 33 becomes sCom_Mal_DBA
        /// 49.
        /// </summary>
        public const int sCom_Mal_DB0       = 39;
        public const int sCom_Mal_DB1       = 40;
        public const int sCom_Mal_DB2       = 41;
        public const int sCom_Mal_DB3       = 42;
        public const int sCom_Mal_DB4       = 43;
        public const int sCom_Mal_DB5       = 44;
        public const int sCom_Mal_DB6       = 45;
        public const int sCom_Mal_DB7       = 46;
        public const int sCom_Mal_DB8       = 47;
        public const int sCom_Mal_DB9       = 48;
        public const int sCom_Mal_DBA       = 49;
        public const int sCom_Mal_DBB       = 50;
        public const int sCom_Mal_DBC       = 51;
        public const int sCom_Mal_DBD       = 52;
        public const int sCom_Mal_DBE       = 53;
        public const int sCom_Mal_DBF       = 54;

        /// <summary>
        /// Three consecutive version entries, 55 to 57.
        /// </summary>
        public const int Version_DB0        = 55;
        public const int Version_DB1        = 56;
        public const int Version_DB2        = 57;

        public const int TempThresholdMin   = 58;       /* "TempThreshold1" maps to this address */
        public const int TempThresholdMax   = 59;       /* "TempThreshold2" maps to this address */

        /// <summary>
        /// Location_DW0 to Location_DW8 cover indexes 60 to 68.
        /// </summary>
        public const int Location_DW0       = 60;
        public const int Location_DW1       = 61;
        public const int Location_DW2       = 62;
        public const int Location_DW3       = 63;
        public const int Location_DW4       = 64;
        public const int Location_DW5       = 65;
        public const int Location_DW6       = 66;
        public const int Location_DW7       = 67;

        public const int Location_DW8       = 68;

        /// <summary>
        /// Index 69 has no constant; the short event entries start at 70.
        /// </summary>
        public const int ShortEvent_DW0     = 70;
        public const int ShortEvent_DW1     = 71;

        /// <summary>
        /// Each "s" short event index is its ShortEvent index plus 2.
        /// </summary>
        public const int sShortEvent_DW0    = 72;
        public const int sShortEvent_DW1    = 73;


        /* parameter list for AlarmWarningGateway or AlarmWarningGatewayExt*/
        public const int SmokeThreshold1    = 1;
        /// <summary>
        /// Parameter numbers start at 1, not 0, unlike the field indexes above.
        /// </summary>
        public const int SmokeThreshold2    = 2;
        public const int TempThreshold1     = 3;
        public const int TempThreshold2     = 4;
        public const int ContaThreshold1    = 5;
        public const int FilterAlgorithm    = 6;
        public const int Acknowledge        = 7;
        public const int Suppress           = 8;
    }
}
