/*
 * Groups the serializable settings and command types that travel as class messages, plus
 * buildClassMsg, which wraps any object into a CanClassMsg with adapter id 254. buildClassMsg
 * drops the code it gets back, so a failed serialization shows only in the message's err field.
 * Options bundles the full configuration, including a MailCmd and an array of Connection entries.
 * CommunicationIXXATCanNet reads the ip of a Connection. Field names and enum numbers make up the
 * serialized form, so changing them breaks exchange between builds that differ.
 */
using System;
using System.Collections.Generic;

namespace ElteBex {
    public class MuxServerCmd {
        public const int MAX_STORE_DAYS = 60;

        public static CanMsg buildClassMsg(object obj) {
            CanClassMsg msg = new CanClassMsg(254);
            msg.buildClassMsg(obj);
            return msg;
        }

        public enum ScanType {
            ActiveConfig,
            NewScan,
            StoreScan,
            NoStoreScan
        }

        [Serializable]
        public class ScanResult {
            public ScanType scanType;
            public string serverName;
            public List<SlaveProps> slaveList;

            /// <summary>
            /// Keeps the caller's slave list by reference, not a copy.
            /// </summary>
            public ScanResult(ScanType scanType, string serverName, List<SlaveProps> slaveList) {
                this.scanType = scanType;
                this.serverName = serverName;
                this.slaveList = slaveList;
            }
        }

        [Serializable]
        public class Connection {
            public ConnectionType type;
            public string ip;
            public bool initialized;
            public bool termination;
            public bool highSpeed;

            /// <summary>
            /// Both constructors set ConnectionVsCom and initialized false, and termination and
            /// highSpeed stay false. CommunicationIXXATCanNet passes ip to IPAddress.Parse and
            /// connects over IPv4, so a string that does not parse makes its Open return
            /// ComDriverErr.
            /// </summary>
            public Connection() {
                type = ConnectionType.ConnectionVsCom;
                ip = "0.0.0.0";
                initialized = false;
            }

            public Connection(string ip) {
                type = ConnectionType.ConnectionVsCom;
                this.ip = ip;
                initialized = false;
            }
        }

        [Serializable]
        public class ConnectionState {
            public int nr;
            public bool isOk;

            public ConnectionState(int nr, bool isOk) {
                this.nr = nr;
                this.isOk = isOk;
            }
        }

        public enum PlanPathType {
            Local,
            Assigned
        }

        [Serializable]
        public class PlanPathCmd {
            public PlanPathType type;
            public string str;
            public bool arrangeOverview;
            public bool valuesPlan;

            public PlanPathCmd(PlanPathType type, string str, bool arrangeOverview, bool valuesPlan) {
                this.type = type;
                this.str = str;
                this.arrangeOverview = arrangeOverview;
                this.valuesPlan = valuesPlan;
            }
        }

        [Serializable]
        public class MailCmd {
            public bool mailActive;
            public string ownMail;
            public string smtpServer;
            public string serverUserName;
            public string serverPassword;
            public bool sslMail;
            public bool sendAttachment;
            public string receiverMail;

            public MailCmd(bool mailActive, string ownMail, string smtpServer, string serverUserName, string serverPassword, bool sslMail, bool sendAttachment, string receiverMail) {
                this.mailActive = mailActive;
                this.ownMail = ownMail;
                this.smtpServer = smtpServer;
                this.serverUserName = serverUserName;
                this.serverPassword = serverPassword;
                this.sslMail = sslMail;
                this.sendAttachment = sendAttachment;
                this.receiverMail = receiverMail;
            }

            /// <summary>
            /// Compares field by field, strings by value, and returns at the first difference.
            /// serverPassword is not compared, so settings that differ only in password count as
            /// equal. mail must not be null.
            /// </summary>
            public bool equals(MailCmd mail) {
                if (mailActive != mail.mailActive) { return false; }
                if (ownMail != mail.ownMail) { return false; }
                if (smtpServer != mail.smtpServer) { return false; }
                if (serverUserName != mail.serverUserName) { return false; }
                if (sslMail != mail.sslMail) { return false; }
                if (sendAttachment != mail.sendAttachment) { return false; }
                if (receiverMail != mail.receiverMail) { return false; }

                return true;
            }
        }
        
        [Serializable]
		public class LoginCmd {
			public UserManagement.UserLevel userLevel;
			
			public LoginCmd(UserManagement.UserLevel userLevel) {
				this.userLevel = userLevel;
			}
        }

        /// <summary>
        /// Has no explicit constructor, so the numbers start at 0, the flags at false and date at
        /// DateTime.MinValue until they are set.
        /// </summary>
        [Serializable]
		public class License {
			public bool licenseAvailable;
			public int featureMap;
			public int maxClientInstances;
			public int maxAdapterInstances;
			public int maxAwgInstances;
			public string customerDesc = "";
			public bool showCurve;
			public bool storeCurveData;
			public bool allowModbus;
			public bool onlyLocalClients;
			public DateTime date;
            public bool showOverview;
		}
		        
		[Serializable]
		public class Options {
			public		bool logCanActive = false;
			public		bool timeMaster = false;
			public		bool suppressAWGRegister = false;
            public      bool arrangeOverview;
			public		int modbusNrDefInit = 0;
			public		int scanDuration = 30;
            public      PlanPathType planPathType = PlanPathType.Local;
			public		string planPath = "";
            public      bool valuesPlan;
			public		string historyPath = "";
			public		byte dpSrcMacId = 126;
			public		ushort easBusTimeout = 0;
			public		int storeDays = 7;
			public		byte dbTimeout = 5;
            public      ushort dbDelTimeout = 300;
			public		byte scanMethod = 0;
			public		string connectionString = "";
			public		ushort modbusBasePort;
			public		ushort mmoServerBasePort;
			/// <summary>
			/// Each Options gets its own inactive MailCmd, so mail is not null after construction.
			/// </summary>
			public		MailCmd mail = new MailCmd(false, "", "", "", "", false, false, "");
			public		Connection[] connections;
			
			/// <summary>
			/// Creates nrConnections separate Connection objects, so the entries can be changed
			/// independently. A count of 0 gives an empty array, and a negative count throws
			/// OverflowException.
			/// </summary>
			public Options(int nrConnections)
			{
				connections = new Connection[nrConnections];
				for (int i = 0; i < nrConnections; i++) {
					connections[i] = new Connection();
				}
			}
		}
		
		[Serializable]
		public class ConnectionCmd {
			public Connection connection;
			public byte idx;

			/// <summary>
			/// Keeps the Connection it is given by reference; idx is a byte, so it ranges from 0 to
			/// 255.
			/// </summary>
			public ConnectionCmd(Connection connection, byte idx) {
				this.connection = connection;
				this.idx = idx;
			}
		}
                                           
        /// <summary>
        /// Byte-based, with values 0 through 4 in declaration order, so a value fits the byte field
        /// Options.scanMethod.
        /// </summary>
        public enum ScanMethod : Byte {
            Normal,
            NormalLong,
            Single,
            SingleLong,
            CombiLong
        }
	}
}
