/*
 * Encodes and decodes the multiplexed CAN frames of a device bus and routes received frames to a
 * decoder. messageReceived is the entry point. Under a per-instance lock it sorts each read result
 * by error code and message kind, maps heartbeat IDs to a MAC address, and otherwise parses the
 * two-byte mux header through getMuxId before handing an address and frame id to the
 * CommunicationDecoderInterface. The static buildMsgHeader and buildDPMsgHeader write headers into
 * outgoing messages, setMsgDataHeader moves a command ID into the PDO range, and the build*String
 * helpers render frames for logs. A block of local-managed helpers maps five malfunction kinds,
 * each with a suppressed variant, onto runs of three consecutive virtual mux ids.
 */
namespace ElteBex
{
    using System;

    /// <summary>
    /// This class encapsulates the ZENSANIA Can communication protocol.
    /// </summary>
    public class CommunicationHandler
    {
        /// <summary>
        /// Ten kinds in malfunction/suppressed pairs: each even value is a plain kind and the next
        /// odd value is its suppressed form. The value indexes localManagedEvent directly, and
        /// three times the value is the offset from VirtualCommunicationMalfunction0 used by
        /// getMuxId(LocalManagedRemoteEventTypes). NumberLocalManagedRemoteEvents (10) is a count,
        /// not a kind.
        /// </summary>
        public enum LocalManagedRemoteEventTypes : int
        {
            CommunicationMalfunction = 0,
            CommunicationMalfunctionSuppressed,
            RemoteMasterMalfunction,
            RemoteMasterMalfunctionSuppressed,
            VirtualUnknownDeviceMalfunction,
            VirtualUnknownDeviceMalfunctionSuppressed,
            VirtualInvalidSoftwareMalfunction,
            VirtualInvalidSoftwareMalfunctionSuppressed,
            VirtualUncontrolledDeviceMalfunction,
            VirtualUncontrolledDeviceMalfunctionSuppressed,
            NumberLocalManagedRemoteEvents
        }

        /// <summary>
        /// CAN ID bases. Received mux frames use 1920 (0x780) plus a MAC of 0..127, which spans
        /// 1920..2047. Outgoing commands use 1664 (0x680) plus the MAC, and DP frames use 256 plus
        /// the source MAC. setMsgDataHeader depends on the fixed gap of 256 between the command and
        /// PDO bases.
        /// </summary>
        public const UInt32 MUX_PDO_START_ID = 1920;
        public const UInt32 MUX_CMD_START_ID = 1664;
        public const UInt32 MUX_DP_START_ID = 256;

        public const UInt32 MUX_PDO_MAX_MAC = 127;
        public const UInt32 MUX_PDO_MAX_SENSOR_ID = 20;

        /// <summary>
        /// The mux header is the first two data bytes, read big-endian. Bits 12-15 hold the device
        /// id, bits 7-11 the sensor id (decoded only for RssDevId), and bits 0-5 the mux frame id.
        /// Bit 6 is covered by none of the masks. getMuxId and buildMsgHeader must use the same
        /// shift and mask pairs.
        /// </summary>
        public const byte MUX_HEADER_SIZE = 2;
        public const ushort MUX_HEADER_DEV_SHIFT = 12;
        public const ushort MUX_HEADER_DEV_MASK = 0xf000;
        public const ushort MUX_HEADER_RSS_SHIFT = 7;
        public const ushort MUX_HEADER_RSS_MASK = 0xf80;
        public const ushort MUX_HEADER_MUX_ID_MASK = 0x3F;

        /// <summary>
        /// Heartbeat IDs 1793..1919 (0x701..0x77F) map to MAC 1..127 in messageReceived.
        /// messageReceived tests this range before it calls getMuxId, so heartbeats never reach the
        /// mux parser.
        /// </summary>
        public const UInt32 HEART_BEAT_START_ID = 1793;
        public const UInt32 HEART_BEAT_END_ID = 1919;
        public const ushort HEART_BEAT_DEFAULT_TIMEOUT = 13;

        public const byte EventActionAcknowledge = 0;
        public const byte EventActionSuppress = 1;

        public const byte StateOutput2StateFlagActive = 1;
        public const byte StateOutput2StateFlagService = 0x10;
        public const byte StateOutput2StateFlagMaster = 0x20;

        /// <summary>
        /// These are inclusive bounds, and nothing in this class enforces them.
        /// </summary>
        public const byte SmokeThresholdMin = 00;
        public const byte SmokeThresholdMax = 99;

        public const byte ContaThresholdMin = 00;
        public const byte ContaThresholdMax = 99;

        public const byte FilterAlgorithmMax = 03;

        /// <summary>
        /// The Scan timeouts are 3,000,000, far larger than the defaults of 20 and 120.
        /// </summary>
        public const int DefaultLocationTimeout = 20;
        public const int DefaultHeartBeatTimeout = 120;
        public const int DefaultStateOutputTimeout = 20;
        public const int ScanLocationTimeout = 3000000;
        public const int ScanHeartBeatTimeout = 3000000;
        public const int ScanStateOutputTimeout = 3000000;

        #region message/property encoding

        /// <summary>
        /// RKS..PT100 take the values 0..5 from their declaration order, so inserting a member
        /// shifts every later value. UNKNOWN is fixed at 0xFE.
        /// </summary>
        public enum HardwareType : byte
        {
            RKS,
            AWG,
            RSS,
            SRV,
            TKS,
            PT100,
            UNKNOWN = 0xFE // used to indicate invalid hardware type
        }


        public enum RsDeviceType : byte
        {
            RsDeviceRsa         = 0,
            RsDeviceRss         = 1,
            RsDeviceRsThermo    = 2,
            RsDeviceRsSmoke     = 3,
        }

        /// <summary>
        /// This is the value of the four-bit device field in the mux header. getMuxId casts any
        /// value 0..15 that arrives, so 3..15 become unnamed members.
        /// </summary>
        public enum MuxDevId : int
        {
            VirtualDevId = 0,
            LocalDevId   = 1,
            RssDevId     = 2,
        }

        /// <summary>
        /// Mux frame ids share one number space, and their meaning depends on context.
        /// StateOutput0..HistoryData are 0..6, the Rss frames are 0x0a..0x10, the virtual slaves
        /// start at 0x14, and the thirty local-managed malfunction ids run 0x17..0x34, with
        /// VirtualMasterRequest at 0x35. VirtualHeartBeat lies outside the six-bit header field and
        /// is only assigned by messageReceived.
        /// </summary>
        public enum MuxPdoFrame : int
        {
            VirtualHeartBeat = 0x7FFFF000,
            StateOutput0 = 0x00,
            StateOutput1,
            StateOutput2,
            Location0,
            Location1,
            Location2,
            HistoryData,
            RssProcessData = 0x0a,
            RssThresholdData,
            RssConfigData2,
            RssConfigData3,
            RssThresholdData2,
            RssProcessData2,
            RssMaxData,
            /// <summary>
            /// These three have the same values as RssConfigData2, RssConfigData3 and
            /// RssThresholdData2, so buildMuxIdString labels them RsCo2, RsCo3 and RsTh2.
            /// </summary>
            RssSmokeThresholdData = 0x0c , // 0x0c is reserved by RKS. Data equal RssConfigData2
            RssTempThresholdData  = 0x0d , // 0x0d is reserved by RKS. Data equal RssConfigData3
            RssContaThresholdData = 0x0e , // 0x0e is reserved by RKS. Data equal RssThresholdData2

            /// <summary>
            /// These are aliases: on a virtual device, the values 0x0a and 0x0b are the boot-up and
            /// version frames, which buildMuxIdString shows as VBoot and VVers.
            /// </summary>
            VirtualBootUp = RssProcessData,
            VirtualVersion = RssThresholdData,
            /// <summary>
            /// The values 1, 2, 4 and 8 are separate bits, so they can be OR-ed together even
            /// though they share this enum with frame ids.
            /// </summary>
            VirtualVersionFlagAwg = 0x01,
            VirtualVersionFlagVdS = 0x02,
            VirtualVersionFlagTimeMaster = 0x04,
            VirtualVersionFlagTks = 0x08,
            /// <summary>
            /// From here each value is one more than the last. 0x14..0x16 are the slaves, then each
            /// malfunction kind gets six ids from 0x17 on (three plain, then three suppressed).
            /// isSuppressedLocalManagedEvent and getBaseLocalManagedMuxId rely on this layout, so
            /// reordering or inserting members here breaks them.
            /// </summary>
            VirtualSlave0 = 0x14,
            VirtualSlave1,
            VirtualSlave2,
            VirtualCommunicationMalfunction0,
            VirtualCommunicationMalfunction1,
            VirtualCommunicationMalfunction2,
            VirtualCommunicationMalfunctionSuppressed0,
            VirtualCommunicationMalfunctionSuppressed1,
            VirtualCommunicationMalfunctionSuppressed2,
            VirtualRemoteMasterMalfunction0,
            VirtualRemoteMasterMalfunction1,
            VirtualRemoteMasterMalfunction2,
            VirtualRemoteMasterMalfunctionSuppressed0,
            VirtualRemoteMasterMalfunctionSuppressed1,
            VirtualRemoteMasterMalfunctionSuppressed2,
            VirtualUnknownDeviceMalfunction0,
            VirtualUnknownDeviceMalfunction1,
            VirtualUnknownDeviceMalfunction2,
            VirtualUnknownDeviceMalfunctionSuppressed0,
            VirtualUnknownDeviceMalfunctionSuppressed1,
            VirtualUnknownDeviceMalfunctionSuppressed2,
            VirtualInvalidSoftwareMalfunction0,
            VirtualInvalidSoftwareMalfunction1,
            VirtualInvalidSoftwareMalfunction2,
            VirtualInvalidSoftwareMalfunctionSuppressed0,
            VirtualInvalidSoftwareMalfunctionSuppressed1,
            VirtualInvalidSoftwareMalfunctionSuppressed2,
            VirtualUncontrolledDeviceMalfunction0,
            VirtualUncontrolledDeviceMalfunction1,
            VirtualUncontrolledDeviceMalfunction2,
            VirtualUncontrolledDeviceMalfunctionSuppressed0,
            VirtualUncontrolledDeviceMalfunctionSuppressed1,
            VirtualUncontrolledDeviceMalfunctionSuppressed2,
            VirtualMasterRequest,

            /// <summary>
            /// Request and command codes restart at 0, so they have the same numbers as
            /// StateOutput0..HistoryData. A switch therefore can't list both kinds of member as
            /// cases.
            /// </summary>
            RequestAllData = 0,
            RequestStateOutput = 1,
            RequestProcessData = 2,
            RequestConfigData = 3,

            CmdEventAction = 4,
            CmdDeactivation = 5,
            CmdDiagnostic = 6,
            CmdDiagnosticReboot = 0x48,
        }

        // DP-Packet Types as per VdS 2536
        public enum DPFrame : int
        {
            PacketCmdMasterInitSlave = 0x3118,
            PacketClassAck           = 0x6000,
        }

        /// <summary>
        /// There are sixty-four event bits in eight groups of eight, one group per byte of
        /// EVENT_ARRAY_SIZE. Each numeric value is the bit index and also the index into eventText.
        /// NuberOfEvents (64) is the count.
        /// </summary>
        public enum eZENSANIAEvents : byte
        {
           EventAlert, // Event_DB0 			// alarm setting smoke or temperature prealarm of one rs-device
		   EventPreAlert, // ed_DB0_b1
		   EventRemoteAlert, // ed_DB0_b2 			// remote alarm
		   Event_DB_0_Reserved_1,                      // 3
           Event_DB_0_Reserved_2,                      // 4
           Event_DB_0_Reserved_3,                      // 5
           Event_DB_0_Reserved_4,                      // 6
           Event_DB_0_Reserved_5,                      // 7

           EventPowerSupplyVoltageMalfunction ,        // 8
           EventExternalPowerSupplyMalfunction,        // 9
           EventSQLConnectionError,                    // 10
           EventAdapterConnectionMalfunction,          // 11
           EventRsDeviceTimeoutMalfunction,            // 12
           EventCommunicationMalfunction,              // 13
           EventRsDeviceMalfunction,                   // 14
           EventOldEepromMalfunction,                  // 15
           EventRsDeviceUnknownMalfunction,            // 16
           EventBootupMalfunction,                     // 17
           EventRsDeviceNonstandartMalfunction,        // 18
           EventRemoteMasterMalfunction,               // 19
           EventRemoteDeviceUnknownMalfunction,        // 20
           EventRemoteDeviceInvalidSoftwareVers,       // 21
           EventNoAwgLicense,                          // 22
           EventUncontrolledDevice,                    // 23

           EventCriticalWarningSmoke ,                 // 24
           EventCriticalWarningTemperature,            // 25
           EventCriticalWarningContamination,          // 26
           Event_DB_3_Reserved_1,                      // 27
           EventCriticalWarningUserDefinedParameter1,  // 28
           EventCriticalWarningUserDefinedParameter2,  // 29
           EventCriticalWarningUserDefinedParameter3,  // 30
           EventCriticalWarningUserDefinedParameter4,  // 31

           EventWarningSmoke ,                         // 32
           EventWarningTemperature,                    // 33
           EventWarningContamination,                  // 34
           EventWarningDeactivation,                   // 35
           EventWarningRsDeviceLowBattery,             // 36
           EventWarningUserDefinedParameter1,          // 37
           EventWarningUserDefinedParameter2,          // 38
           EventWarningUserDefinedParameter3,          // 39

           EventUserDefinedMessage1,                   // 40
           EventUserDefinedMessage2,                   // 41
           EventUserDefinedMessage3,                   // 42
           EventUserDefinedMessage4,                   // 43
           EventUserDefinedMessage5,                   // 44
           EventUserDefinedMessage6,                   // 45
           EventUserDefinedMessage7,                   // 46
           EventUserDefinedMessage8,                   // 47

           EventUserDefinedSumRelay,					// 48	// External sum relay
           EventUserDefinedMessage10,                  // 49
           EventUserDefinedMessage11,                  // 50
           EventUserDefinedMessage12,                  // 51
           EventUserDefinedMessage13,                  // 52
           EventUserDefinedMessage14,                  // 53
           EventUserDefinedMessage15,                  // 54
           EventUserDefinedMessage16,                  // 55

		   EventServiceMode,                           // 56
           EventUserDefinedMessage18,                  // 57
           EventUserDefinedMessage19,                  // 58
           EventUserDefinedMessage20,                  // 59
           EventUserDefinedMessage21,                  // 60
           EventUserDefinedMessage22,                  // 61
           EventUserDefinedMessage23,                  // 62
           EventUserDefinedMessage24,                  // 63

           NuberOfEvents                               // 64
        }


        public const byte STATE_OUTPUT_LEN = 6;
        public const byte LOCATION_LEN = 6;
        public const byte VIRT_SLAVES_LEN = 6;
        public const byte RSS_PROCESS_DATA_LEN = 3;
        public const byte RSS_PROCESS2_DATA_LEN = 6;
        public const byte RSS_THRESHOLD_DATA_LEN = 6;
        public const byte RSS_CONFIG_DATA2_LEN = 6;
        public const byte RSS_CONFIG_DATA3_LEN = 6;
        public const byte RSS_CONFIG_DATA4_LEN = 6;
        public const byte RSS_MAX_DATA_LEN = 5;
        public const byte VIRT_VERSION_LEN = 6;
        public const byte HEARTBEAT_LEN = 4;

        /// <summary>
        /// Eight bytes of eight bits each cover event bits 0..63.
        /// </summary>
        public const int EVENT_ARRAY_SIZE = 8;

        /// <summary>
        /// Holds the display text for each event bit, in eZENSANIAEvents order. The table has 65
        /// entries, so index 64 (NuberOfEvents) is valid as well. The texts for smoke, temperature
        /// and contamination appear twice because the critical and plain warning groups share them.
        /// A new event needs its text at the matching position.
        /// </summary>
        private static string[] eventText = {
            "Rauchschalteralarm",
            "Voralarm",
            "Fernalarm",
            "nicht benutzt",
            "nicht benutzt",
            "nicht benutzt",
            "nicht benutzt",
            "nicht benutzt",
            "EV",
            "externe EV",
            "Keine SQL-Verbindung",
            "Keine Adapter-Verbindung",
            "Kom Rs-Bus",
            "Kom ZENSANIA-Bus",
            "Rss-Stoerung",
            "alte EEPROM Vers",
            "unbekanntes Geraet",
            "Bootup-Fehler",
            "Sonder-Storeung",
            "Remote Master",
            "unbekannter Slave",
            "falsche SW Version",
            "mehr AWG/RKS als Lizenzen, überschüssige ignoriert",
            "nicht überwachtes AWG/RKS",
            "Rauchkonzentration",
            "Temperatur",
            "Verschmutzung",
            "nicht benutzt",
            "ben.def. Param 1",
            "ben.def. Param 2",
            "ben.def. Param 3",
            "ben.def. Param 4",
            "Rauchkonzentration",
            "Temperatur",
            "Verschmutzung",
            "deaktiviert",
            "Batterie schwach",
            "ben.def. Param 1",
            "ben.def. Param 2",
            "ben.def. Param 3",
            "ben. Meldung 01",
            "ben. Meldung 02",
            "Eingang 3",
            "Eingang 4",
            "Eingang 5",
            "Eingang 6",
            "Eingang 7",
            "Eingang 8",
            "Sammelmeld. E3-E8",
            "ben. Meldung 10",
            "ben. Meldung 11",
            "ben. Meldung 12",
            "ben. Meldung 13",
            "ben. Meldung 14",
            "ben. Meldung 15",
            "ben. Meldung 16",
            "Service aktiv !!!",
            "ben. Meldung 18",
            "ben. Meldung 19",
            "ben. Meldung 20",
            "ben. Meldung 21",
            "ben. Meldung 22",
            "ben. Meldung 23",
            "ben. Meldung 24",
            "ben. Meldung 25",
        };

        /// <summary>
        /// Holds the event for each LocalManagedRemoteEventTypes index. Each event is listed twice,
        /// at its plain and at its suppressed index, so a lookup by event finds the plain index
        /// first.
        /// </summary>
        private static eZENSANIAEvents[] localManagedEvent = {
            eZENSANIAEvents.EventCommunicationMalfunction,
            eZENSANIAEvents.EventCommunicationMalfunction,
            eZENSANIAEvents.EventRemoteMasterMalfunction,
            eZENSANIAEvents.EventRemoteMasterMalfunction,
            eZENSANIAEvents.EventRemoteDeviceUnknownMalfunction,
            eZENSANIAEvents.EventRemoteDeviceUnknownMalfunction,
            eZENSANIAEvents.EventRemoteDeviceInvalidSoftwareVers,
            eZENSANIAEvents.EventRemoteDeviceInvalidSoftwareVers,
            eZENSANIAEvents.EventUncontrolledDevice,
            eZENSANIAEvents.EventUncontrolledDevice
        };

        public enum eZENSANIARsDeviceCustomerCode : byte
        {
            CUSTOMER_CODE_INVALID          = 0,
            CUSTOMER_CODE_MIDEREL         = 1,
            CUSTOMER_CODE_ZENSANIA              = 2,
            CUSTOMER_CODE_SENSOR_GATEWAY   = (byte)'O',
        }

        public enum eZENSANIARsDeviceHardwareCode : byte

        {
            /// <summary>
            /// The hardware codes run 0x80..0x92, and 0x8a..0x8c are unassigned.
            /// </summary>
            ORS_142               = 0x80,
            ORS_142_K             = 0x81,
            ORS_142_OE            = 0x82,
            ORS_142_S             = 0x83,	
            ORS_142_W             = 0x84,
            ORS_144_K             = 0x85,
            TDS_247               = 0x86,
            RZA_142               = 0x87,
            ORS_142_Ex            = 0x88,
            RSS_03                = 0x89,
            ORS_210               = 0x8d,
            ORS_220               = 0x8e,
            ORS_142_Rail_NC		  = 0x8f,	//ANSI
            ORS_142_Rail_NO		  = 0x90,	//ANSI
            ORS_142_Rail_NC_MC    = 0x91,	//ANSI
            ORS_142_Rail_NO_MC    = 0x92,	//ANSI
        }

        #endregion message/property encoding

        #region communication handling

        /// <summary>
        /// Serializes messageReceived, connectionEstablished and connectionProblem on one instance.
        /// The static helpers don't take this lock.
        /// </summary>
        private object handlerLock = new object();

        public CommunicationHandler()
        {
        }

        /// <summary>
        /// Handles one read result. ci is the interface to close on a connection error and may be
        /// null, while sender is passed only to decodeCmdMsg. All decoding runs while handlerLock
        /// is held, so a slow decoder blocks the other handlers on this instance.
        /// </summary>
        public void messageReceived(CanMsg canMsg,
                                    ComErrCodes rc,
                                    CommunicationInterface ci,
                                    CommunicationDecoderInterface cdi,
                                    CommunicationInterface sender)
        {
            lock (handlerLock)
            {
                switch (rc)
                {
                    case ComErrCodes.ComOk:
                        // History, command and class messages skip mux parsing and go to their own
                        // decoder methods. Only the remaining messages are treated as heartbeat or
                        // mux PDO frames.
                        if (canMsg.comType == ComType.ComHistoryMsg)
                            cdi.decodeHistoryMsg(canMsg);
                        else if (canMsg.comType == ComType.ComCmdMsg)
                            cdi.decodeCmdMsg(canMsg, sender);
						else if (canMsg.comType == ComType.ComClassMsg)
							cdi.decodeClassMsg(canMsg);
                        else
                        {
                            if (canMsg.ID >= HEART_BEAT_START_ID &&
                                canMsg.ID <= HEART_BEAT_END_ID)
                            {
                                // Example: ID 1793 gives MAC 1, and ID 1919 gives MAC 127.
                                // Heartbeats carry no mux header, so the address uses VirtualDevId
                                // with sensor 0, and the frame is tagged VirtualHeartBeat.
                                UInt32 macId = canMsg.ID - HEART_BEAT_START_ID + 1;

                                cdi.decodeMessage(new DeviceAddress(canMsg.adapterId, macId, MuxDevId.VirtualDevId, 0),
                                                  MuxPdoFrame.VirtualHeartBeat, canMsg, rc);
                            }
                            else
                            {
                                // getMuxId writes muxId only when it returns an address, so
                                // StateOutput0 here is just an initial value. A frame outside
                                // 1920..2047, shorter than two bytes, or with an extended ID
                                // yields null and is dropped without any log.
                                CommunicationHandler.MuxPdoFrame muxId = MuxPdoFrame.StateOutput0;
                                DeviceAddress devAddr = getMuxId(canMsg, ref muxId, MUX_PDO_START_ID);

                                if (devAddr != null)
                                    cdi.decodeMessage(devAddr, muxId, canMsg, rc);
                            }
                        }
                        break;
                    // On a connection failure the interface is closed first and the code is stored
                    // on the message. The decoder then receives the message with an unknown-device
                    // address and StateOutput0, so it must check rc or canMsg.err rather than the
                    // frame id.
                    case ComErrCodes.ComConnectionClosed:
                    case ComErrCodes.ComTimeout:
                    case ComErrCodes.ComOther:
                        if (ci != null)
                            ci.Close();
                        canMsg.err = rc;
                        cdi.decodeMessage(DeviceAddress.buildUnknownDeviceAddress(),
                                            MuxPdoFrame.StateOutput0, canMsg, rc);
                        break;
                    // The 1 ms sleep runs while handlerLock is held, so connectionProblem and
                    // connectionEstablished wait for it too.
                    case ComErrCodes.ComReceiverEmpty:
                        // don't do anything, this is ok as we read with a timeout
                        // and this is returned when the timeout expired without an error
                        System.Threading.Thread.Sleep(1);
                        break;
                    case ComErrCodes.ComBusLight:
                        // to be ignored
                        break;
                    // This code is only logged with a timestamp; the message itself is not
                    // decoded.
                    case ComErrCodes.ComBusHeavy:
                        Console.Out.WriteLine(DateTime.Now + " bus heavy received !!");
                        break;
                    // These are forwarded like the connection errors, with the error code and an
                    // unknown-device address, but ci is left open.
                    case ComErrCodes.ComInvalidVersion:
                    case ComErrCodes.ComNoLicense:
                        canMsg.err = rc;
                        cdi.decodeMessage(DeviceAddress.buildUnknownDeviceAddress(),
                                            MuxPdoFrame.StateOutput0, canMsg, rc);
                        break;
                    // Any code not listed above is only logged.
                    default:
                        Console.Out.WriteLine(DateTime.Now + " Invalid can read rc= " + rc + " received");
                        break;
                }
            }
        }

        #endregion communication handling

        #region message and property handling

        /// <summary>
        /// Returns the display text for an event bit. Bit 12 (EventRsDeviceTimeoutMalfunction)
        /// reads SQL Timeout for the local server address instead of its table text. devAddr is
        /// queried before the table, so it must not be null. An eventBit outside 0..64 throws
        /// IndexOutOfRangeException from the array.
        /// </summary>
        public static String getEventBitText(int eventBit,
                                             DeviceAddress devAddr)
        {
            if (devAddr.isLocalServerAddress() &&
                eventBit == (int) eZENSANIAEvents.EventRsDeviceTimeoutMalfunction)
                return "SQL Timeout";
            return eventText[eventBit];
        }

        /// <summary>
        /// Parses a mux frame. startMac is the ID base, and every call in this class passes
        /// MUX_PDO_START_ID; the offset of the ID from that base becomes the MAC. Example: ID 1925
        /// with DATA 0x21 0x8B gives header 0x218B, MAC 5, device 2 (RssDevId), sensor (0x218B
        /// &amp; 0xF80) &gt;&gt; 7 = 3, and mux 0x0B (RssThresholdData).
        /// </summary>
        public static DeviceAddress getMuxId(CanMsg canMsg,
                                             ref MuxPdoFrame muxId,
                                             UInt32 startMac)
        {
            // Rejects IDs outside startMac..startMac+127, frames too short to hold the two header
            // bytes, and extended-format IDs. On rejection muxId keeps the value the caller passed
            // in.
            if (canMsg.ID < startMac ||
                 canMsg.ID > startMac + MUX_PDO_MAX_MAC ||
                 canMsg.LEN < MUX_HEADER_SIZE ||
                 (canMsg.MSGTYPE & MsgType.MSGTYPE_EXTENDED) != 0)
                return null;

            ushort headerRaw = (ushort) ((canMsg.DATA[0] << 8) | canMsg.DATA[1]);
            UInt32 macId = canMsg.ID - startMac;

            CommunicationHandler.MuxDevId devId =
                (CommunicationHandler.MuxDevId)((headerRaw & MUX_HEADER_DEV_MASK) >> MUX_HEADER_DEV_SHIFT);
            // muxId is set for every device id, so the ref value is filled in even when the device
            // is not Rss.
            muxId = (CommunicationHandler.MuxPdoFrame)(headerRaw & MUX_HEADER_MUX_ID_MASK);

            int sensorId = 0;
            // Only Rss addresses carry a sensor index. For virtual and local devices, bits 7-11
            // are ignored and sensorId stays 0.
            if (devId == CommunicationHandler.MuxDevId.RssDevId)
            {
                sensorId = (headerRaw & MUX_HEADER_RSS_MASK) >> MUX_HEADER_RSS_SHIFT;
            }

            return new DeviceAddress(canMsg.adapterId, macId, devId, sensorId);
        }

        /// <summary>
        /// Returns only the frame id. A rejected frame yields StateOutput0, which looks the same as
        /// a genuine StateOutput0 frame; only getMuxDevAddr's null tells the two apart.
        /// </summary>
        public static CommunicationHandler.MuxPdoFrame getMuxId(CanMsg canMsg)
        {
            CommunicationHandler.MuxPdoFrame muxId = MuxPdoFrame.StateOutput0;
            getMuxId(canMsg, ref muxId, MUX_PDO_START_ID);
            return muxId;
        }

        /// <summary>
        /// Returns the parsed address, or null when getMuxId rejects the frame; the frame id is
        /// discarded.
        /// </summary>
        public static DeviceAddress getMuxDevAddr(CanMsg canMsg)
        {
            CommunicationHandler.MuxPdoFrame muxId = MuxPdoFrame.StateOutput0;
            DeviceAddress devAddr = getMuxId(canMsg, ref muxId, MUX_PDO_START_ID);
            return devAddr;
        }

        public static void buildMsgHeader(CanMsg canMsg,
                                          DeviceAddress devAddr,
                                          CommunicationHandler.MuxPdoFrame muxId)
        {
            buildMsgHeader(canMsg, devAddr.macId, devAddr.devId, devAddr.sensorId, muxId);
        }

        /// <summary>
        /// Writes the command ID and the two header bytes, and leaves LEN and the payload to the
        /// caller. It reverses getMuxId using the command base. Example: MAC 5, RssDevId, sensor 3
        /// and RssThresholdData give ID 1669 and DATA 0x21 0x8B. Nothing is masked, so sensorId
        /// must stay within 0..31 and muxId within 0..0x3F, or their bits spill into the
        /// neighbouring fields.
        /// </summary>
        public static void buildMsgHeader(CanMsg canMsg,
                                   UInt32 macId,
                                   CommunicationHandler.MuxDevId devId,
                                   int sensorId,
                                   CommunicationHandler.MuxPdoFrame muxId)
        {
            canMsg.ID = MUX_CMD_START_ID + macId;
            ushort headerRaw = (ushort) ((sensorId << MUX_HEADER_RSS_SHIFT) |
                                          ((int) devId << MUX_HEADER_DEV_SHIFT) |
                                          (ushort) muxId);
            canMsg.DATA[0] = (byte) ((headerRaw >> 8) & 0xff);
            canMsg.DATA[1] = (byte) ((headerRaw >> 0) & 0xff);
        }

        /// <summary>
        /// Builds a complete eight-byte DP frame. The ID is 256 plus the source MAC. The
        /// destination MAC goes in bytes 0 and 6, the source MAC in byte 4, and the packet type low
        /// byte first in bytes 2 and 3. Example: source 1, destination 5 and
        /// PacketCmdMasterInitSlave give ID 257 and DATA 05 86 18 31 01 00 05 00. MACs above 255
        /// lose their upper bits in the data bytes.
        /// </summary>
        public static void buildDPMsgHeader(CanMsg canMsg,
                                                  UInt32 srcMacId,
                                                  UInt32 dstMacId,
                                                  CommunicationHandler.DPFrame dpId)
        {
            canMsg.ID = MUX_DP_START_ID + srcMacId;
            canMsg.DATA[0] = (byte) (dstMacId & 0xff);
            canMsg.DATA[1] = 0x86;
            canMsg.DATA[2] = (byte) (((int) dpId) & 0xff);
            canMsg.DATA[3] = (byte) ((((int) dpId) >> 8) & 0xff);
            canMsg.DATA[4] = (byte) (srcMacId & 0xff);
            canMsg.DATA[5] = 0x00;
            canMsg.DATA[6] = (byte) (dstMacId & 0xff);
            canMsg.DATA[7] = 0x00;
            canMsg.LEN = 8;
        }

        /// <summary>
        /// Moves an ID from the command range to the PDO range by adding the difference of 256. For
        /// example, 1669 becomes 1925, an ID that getMuxId accepts with MUX_PDO_START_ID. Calling
        /// it twice shifts the ID twice.
        /// </summary>
        public static void setMsgDataHeader(CanMsg canMsg)
        {
            canMsg.ID = canMsg.ID - CommunicationHandler.MUX_CMD_START_ID + CommunicationHandler.MUX_PDO_START_ID;
        }

        public static void setSlaveAdapterId(CanMsg canMsg,
                                             byte slaveAdapterId)
        {
            canMsg.slaveAdapterId = slaveAdapterId;
        }

        /// <summary>
        /// Renders the ID in hex, right-aligned to four characters, then one two-digit hex byte per
        /// data byte, up to LEN but never past the end of the DATA array. Example: ID 1925, LEN 2
        /// and DATA 0x21 0x8B give " 785 21 8B".
        /// </summary>
        public static String buildCanDataString(CanMsg canMsg)
        {
            String test = String.Format("{0,4:X}", canMsg.ID);
            int maxi = canMsg.DATA.Length;

            if (canMsg.LEN < maxi)
                maxi = canMsg.LEN;

            for (int i = 0; i < maxi; ++i)
            {
                test += String.Format(" {0,2:X2}", canMsg.DATA[i]);
            }

            return test;
        }

        /// <summary>
        /// Builds a short label for logs. Frames 0..6 and the heartbeat get the same names on any
        /// device. Other ids depend on the device id, since Rss and virtual devices have their own
        /// tables. Anything unmatched, including every other frame of LocalDevId, falls back to
        /// unkno plus two hex digits.
        /// </summary>
        public static String buildMuxIdString(DeviceAddress devAddr,
                                               CommunicationHandler.MuxPdoFrame muxId)
        {
            switch (muxId)
            {
                case CommunicationHandler.MuxPdoFrame.VirtualHeartBeat: return "heart";

                case CommunicationHandler.MuxPdoFrame.StateOutput0: return "Stat0";
                case CommunicationHandler.MuxPdoFrame.StateOutput1: return "Stat1";
                case CommunicationHandler.MuxPdoFrame.StateOutput2: return "Stat2";
                case CommunicationHandler.MuxPdoFrame.Location0: return "Loca0";
                case CommunicationHandler.MuxPdoFrame.Location1: return "Loca1";
                case CommunicationHandler.MuxPdoFrame.Location2: return "Loca2";
                case CommunicationHandler.MuxPdoFrame.HistoryData: return "Histo";
            }

            switch (devAddr.devId)
            {
                case CommunicationHandler.MuxDevId.VirtualDevId:
                    switch (muxId)
                    {
                        // RssProcessData and RssThresholdData have the same values as
                        // VirtualBootUp and VirtualVersion, and these two labels name the virtual
                        // meaning.
                        case CommunicationHandler.MuxPdoFrame.RssProcessData: return "VBoot";
                        case CommunicationHandler.MuxPdoFrame.RssThresholdData: return "VVers";
                        case CommunicationHandler.MuxPdoFrame.VirtualSlave0: return "Slav0";
                        case CommunicationHandler.MuxPdoFrame.VirtualSlave1: return "Slav1";
                        case CommunicationHandler.MuxPdoFrame.VirtualSlave2: return "Slav2";
                        case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction0: return "ComM0";
                        case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction1: return "ComM1";
                        case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction2: return "ComM2";
                        case CommunicationHandler.MuxPdoFrame.VirtualMasterRequest: return "VMReq";
                        case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed0: return "ComS0";
                        case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed1: return "ComS1";
                        case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed2: return "ComS2";
                        // All the other malfunction kinds share one label; only the communication
                        // malfunctions get a label for each index.
                        case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction0:
                        case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction1:
                        case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction2:
                        case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed0:
                        case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed1:
                        case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed2:
                        case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction0:
                        case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction1:
                        case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction2:
                        case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed0:
                        case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed1:
                        case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed2:
                        case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction0:
                        case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction1:
                        case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction2:
                        case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed0:
                        case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed1:
                        case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed2:
                        case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction0:
                        case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction1:
                        case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction2:
                        case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed0:
                        case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed1:
                        case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed2:
                            return "VErro";
                    }
                    break;
                case CommunicationHandler.MuxDevId.RssDevId:
                    switch (muxId)
                    {
                        case CommunicationHandler.MuxPdoFrame.RssProcessData: return "RsPro";
                        case CommunicationHandler.MuxPdoFrame.RssProcessData2: return "RsPr2";
                        case CommunicationHandler.MuxPdoFrame.RssThresholdData: return "RsThr";
                        case CommunicationHandler.MuxPdoFrame.RssThresholdData2: return "RsTh2";
                        case CommunicationHandler.MuxPdoFrame.RssConfigData2: return "RsCo2";
                        case CommunicationHandler.MuxPdoFrame.RssConfigData3: return "RsCo3";
                        case CommunicationHandler.MuxPdoFrame.RssMaxData: return "RsMax";
                    }
                    break;
            }

            // Example: muxId 0x3F on any device gives unkno3F.
            return String.Format("unkno{0,2:X2}", (int) muxId);
        }

        public static String buildAddrCanString(DeviceAddress devAddr,
                                                         CanMsg canMsg)
        {
            return devAddr.ToString() + " " + buildCanDataString(canMsg);
        }

        public static String buildAddrMuxCanString(DeviceAddress devAddr,
                                               CommunicationHandler.MuxPdoFrame muxId,
                                               CanMsg canMsg)
        {
            // No space is added between the label and the data string. The four-character padding
            // of the ID supplies one for IDs below 0x1000.
            return devAddr.ToString() + " " + buildMuxIdString(devAddr, muxId) + buildCanDataString(canMsg);
        }

        /// <summary>
        /// Takes and releases handlerLock with nothing inside, so it returns only after any
        /// messageReceived in progress on this instance has finished.
        /// </summary>
        public void connectionEstablished(CommunicationInterface ci)
        {
            lock (handlerLock)
            {
            }
        }

        /// <summary>
        /// Closes ci under handlerLock, so the close can't interleave with decoding in
        /// messageReceived. Unlike messageReceived, this method does not check ci for null.
        /// </summary>
        public void connectionProblem(CommunicationInterface ci)
        {
            lock (handlerLock)
            {
                ci.Close();
            }
        }

        #region local managed event handling

        /// <summary>
        /// Returns the three consecutive ids of one malfunction kind, starting at 0x17 + 3 × value.
        /// Example: RemoteMasterMalfunction (2) gives 0x1D..0x1F, which are
        /// VirtualRemoteMasterMalfunction0..2, and RemoteMasterMalfunctionSuppressed (3) gives
        /// 0x20..0x22. The count NumberLocalManagedRemoteEvents (10) would start at 0x35, which is
        /// VirtualMasterRequest.
        /// </summary>
        public static MuxPdoFrame[] getMuxId(LocalManagedRemoteEventTypes lmret)
        {
            MuxPdoFrame[] muxIds = new MuxPdoFrame[3];

            for (int i = 0; i < muxIds.Length; ++i)
            {
                UInt32 diff = (UInt32)(3 * (int)lmret + i);
                muxIds[i] = (MuxPdoFrame) ((int) MuxPdoFrame.VirtualCommunicationMalfunction0 + diff);
            }

            return muxIds;
        }

        /// <summary>
        /// Returns muxId and the next two values; for example, VirtualSlave0 gives
        /// VirtualSlave0..2. There is no range check, so the last values may be unnamed members.
        /// </summary>
        public static MuxPdoFrame[] getMuxId(MuxPdoFrame muxId)
        {
            MuxPdoFrame[] muxIds = new MuxPdoFrame[3];

            for (int i = 0; i < muxIds.Length; ++i)
            {
                muxIds[i] = muxId + i;
            }

            return muxIds;
        }

        /// <summary>
        /// Has the same shape as getMuxId(MuxPdoFrame) but a single element, so the result is just
        /// muxId in a one-element array.
        /// </summary>
        public static MuxPdoFrame[] getSingleMuxId(MuxPdoFrame muxId)
        {
            MuxPdoFrame[] muxIds = new MuxPdoFrame[1];

            for (int i = 0; i < muxIds.Length; ++i)
            {
                muxIds[i] = muxId + i;
            }

            return muxIds;
        }

        /// <summary>
        /// Searches localManagedEvent linearly. Five distinct events match, each listed twice.
        /// </summary>
        public static bool isLocalManagedRemoteEvent(eZENSANIAEvents evt)
        {
            foreach (eZENSANIAEvents tmp in localManagedEvent)
            {
                if (evt == tmp)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true exactly for the thirty contiguous ids 0x17..0x34. VirtualSlave0..2 and
        /// VirtualMasterRequest sit right next to that range but return false.
        /// </summary>
        public static bool isLocalManagedEventMuxId(MuxPdoFrame muxId)
        {
            switch (muxId)
            {
                case MuxPdoFrame.VirtualCommunicationMalfunction0:
                case MuxPdoFrame.VirtualCommunicationMalfunction1:
                case MuxPdoFrame.VirtualCommunicationMalfunction2:
                case MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed0:
                case MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed1:
                case MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed2:
                case MuxPdoFrame.VirtualRemoteMasterMalfunction0:
                case MuxPdoFrame.VirtualRemoteMasterMalfunction1:
                case MuxPdoFrame.VirtualRemoteMasterMalfunction2:
                case MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed0:
                case MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed1:
                case MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed2:
                case MuxPdoFrame.VirtualUnknownDeviceMalfunction0:
                case MuxPdoFrame.VirtualUnknownDeviceMalfunction1:
                case MuxPdoFrame.VirtualUnknownDeviceMalfunction2:
                case MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed0:
                case MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed1:
                case MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed2:
                case MuxPdoFrame.VirtualInvalidSoftwareMalfunction0:
                case MuxPdoFrame.VirtualInvalidSoftwareMalfunction1:
                case MuxPdoFrame.VirtualInvalidSoftwareMalfunction2:
                case MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed0:
                case MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed1:
                case MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed2:
                case MuxPdoFrame.VirtualUncontrolledDeviceMalfunction0:
                case MuxPdoFrame.VirtualUncontrolledDeviceMalfunction1:
                case MuxPdoFrame.VirtualUncontrolledDeviceMalfunction2:
                case MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed0:
                case MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed1:
                case MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed2:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Within each group of six ids starting at 0x17, offsets 3..5 are the suppressed ids.
        /// Example: VirtualRemoteMasterMalfunctionSuppressed1 (0x21) has offset 10, and 10 % 6 = 4,
        /// so the result is true. Ids below 0x17 give a negative offset whose C# remainder is zero
        /// or negative, hence false. Ids above 0x34 are not rejected, so isLocalManagedEventMuxId
        /// must be checked first.
        /// </summary>
        public static bool isSuppressedLocalManagedEvent(MuxPdoFrame muxId)
        {
            int tmp = (int) muxId - (int) MuxPdoFrame.VirtualCommunicationMalfunction0;
            if ((tmp % 6) >= 3)
                return true;
            return false;
        }

        /// <summary>
        /// Rounds the offset down to a multiple of six, which gives the first plain id of the kind.
        /// Example: 0x21 has offset 10, 10 / 6 * 6 = 6, and the result is 0x1D,
        /// VirtualRemoteMasterMalfunction0. Integer division truncates toward zero, so ids
        /// 0x12..0x16 (offsets -5..-1) return 0x17.
        /// </summary>
        public static MuxPdoFrame getBaseLocalManagedMuxId(MuxPdoFrame muxId)
        {
            int tmp = (int) muxId - (int) MuxPdoFrame.VirtualCommunicationMalfunction0;
            tmp = (tmp / 6) * 6;
            return (MuxPdoFrame)((int)MuxPdoFrame.VirtualCommunicationMalfunction0 + tmp);
        }

        /// <summary>
        /// Indexes localManagedEvent directly. NumberLocalManagedRemoteEvents, or any other value
        /// outside 0..9, throws IndexOutOfRangeException.
        /// </summary>
        public static eZENSANIAEvents getEvent(LocalManagedRemoteEventTypes eventType)
        {
            return localManagedEvent[(int)eventType];
        }

        /// <summary>
        /// Reverses getEvent. Each event is stored at a plain and at a suppressed index, and the
        /// first match wins, so the plain type is always returned; for example,
        /// EventUncontrolledDevice gives VirtualUncontrolledDeviceMalfunction (8). An event other
        /// than the five listed throws InvalidOperationException.
        /// </summary>
        public static LocalManagedRemoteEventTypes getEventType(eZENSANIAEvents evt)
        {
            for (int i = 0; i < localManagedEvent.Length; ++i)
            {
                if (localManagedEvent[i] == evt)
                    return (LocalManagedRemoteEventTypes) i;
            }

            throw new System.InvalidOperationException("Invalid event "+evt);
        }
        #endregion local managed event handling

        #endregion message and property handling
    }
}
