/*
 * Converts a serializable object into the payload of a CAN message and back, using
 * BinaryFormatter. buildClassMsg writes the serialized bytes into the inherited DATA and LEN and
 * sets ID to 0. buildObjectFromClassMsg reads DATA back through ProtocolBinder, which refuses
 * types outside an allowed set. Both methods map any failure to ComWrongAnswer, both in the return
 * value and in the inherited err field. The nested enums and [Serializable] classes are the
 * payloads carried this way: their field names and enum numbers form the serialized layout, so
 * renaming or reordering them breaks exchange between builds that differ.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

namespace ElteBex
{
	public class CanClassMsg : CanMsg {

		public CanClassMsg(byte adapterId) : base(adapterId) {
			comType = ComType.ComClassMsg;
		}

		/// <summary>
		/// Clears err and zeroes ID before serializing. On success DATA becomes a new array holding
		/// exactly the serialized bytes, and LEN equals its length: a 300-byte stream gives LEN
		/// 300. If Serialize throws, for example because a type in obj's graph lacks
		/// [Serializable], the exception is logged, err becomes ComWrongAnswer, and DATA and LEN
		/// keep their earlier values.
		/// </summary>
		public ComErrCodes buildClassMsg(object obj) {
			err = ComErrCodes.ComOk;
			ID = 0;
			try {				
				using (MemoryStream ms = new MemoryStream()) {
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize(ms, obj);
					DATA = ms.ToArray();
					LEN = DATA.Length;
				}
			}
			catch (Exception e) {
				Console.Out.WriteLine(DateTime.Now + " " + e);
				err = ComErrCodes.ComWrongAnswer;
			}
			return err;
		}

        /// <summary>
        /// Deserializes the whole DATA array, not just LEN bytes, so DATA must hold one serialized
        /// object as buildClassMsg produces it. obj stays null whenever the result is not ComOk.
        /// DATA must not be null, because the MemoryStream is created outside the try block.
        /// </summary>
        public ComErrCodes buildObjectFromClassMsg(out object obj)
        {
            err = ComErrCodes.ComOk;
            obj = null;
            using (MemoryStream ms = new MemoryStream(DATA))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // The binder has to be set before Deserialize, so that each type named in the
                // stream is checked before anything of that type is built.
                formatter.Binder = new ProtocolBinder();
                try
                {
                    obj = formatter.Deserialize(ms);
                }
                catch (Exception e)
                {
                    Console.WriteLine(DateTime.Now + " Error deserializing object " + ID + " maybe different versions of server and client");
                    Console.WriteLine(DateTime.Now + " " + e);
                    err = ComErrCodes.ComWrongAnswer;
                }
            }
            return err;
        }

        // a class message builds only the protocol's classes (this assembly) and the plain values and collections they hold
        private class ProtocolBinder : SerializationBinder
        {
            /// <summary>
            /// Loads the type from its assembly-qualified name and throws when it cannot be loaded
            /// or fails isProtocolType. That exception aborts Deserialize, and
            /// buildObjectFromClassMsg reports it as ComWrongAnswer.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !isProtocolType(type))
                    throw new SerializationException("Type not allowed in a class message: " + typeName);
                return type;
            }

            /// <summary>
            /// An array is judged by its element type, so int[][] passes through int. A generic
            /// type passes only when it comes from the core library, sits in
            /// System.Collections.Generic and has only permitted type arguments:
            /// Dictionary&lt;string, int[]&gt; passes. A generic declared in this assembly takes
            /// the generic branch and fails it. Anything else must be declared in this assembly or
            /// be a primitive, string or DateTime, so decimal and Guid are refused and enums pass
            /// only through the assembly test.
            /// </summary>
            private static bool isProtocolType(Type type)
            {
                if (type.IsArray)
                    return isProtocolType(type.GetElementType());
                if (type.IsGenericType)
                    return type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic"
                        && Array.TrueForAll(type.GetGenericArguments(), isProtocolType);
                return type.Assembly == typeof(CanClassMsg).Assembly || type.IsPrimitive || type == typeof(string) || type == typeof(DateTime);
            }
        }

        /// <summary>
        /// Members are numbered from 0 in declaration order, and that number is what a serialized
        /// StringCmd carries, so new members belong at the end.
        /// </summary>
        public enum StringCmdType
        {
            CmdAssemblyVersion,     // STRING CMD 0
            CmdStoreHistory,        // STRING CMD 1
            CmdUpdateLicense,       // STRING CMD 2
            CmdConnectionString,    // STRING CMD 3
            CmdStoreLogs,           // STRING CMD 4
        }

        [Serializable]
        public class StringCmd
        {
            public StringCmdType type;
            public string str;

            public StringCmd(StringCmdType type, string str)
            {
                this.type = type;
                this.str = str;
            }
        }

        /// <summary>
        /// Value 3 is left unused, and the members after the explicit 4 continue from 5 up to 15;
        /// changing that 4 renumbers all of them on the wire.
        /// </summary>
        public enum IntCmdType
        {
            CmdModbusBasePort,      // INT CMD 0
            CmdMMOServerBasePort,   // INT CMD 1
            CmdModbusActive,        // INT CMD 2
            CmdStoreDays = 4,       // INT CMD 4
            CmdModbusNrDefInit,     // INT CMD 5
            CmdTimeMaster,          // INT_CMD 6
            CmdEasBusTimeout,       // INT CMD 7
            CmdSuppressAWGRegister, // INT CMD 8
            CmdScanMethod,          // INT CMD 9
            CmdLogCanActive,        // INT CMD 10
            CmdRebootAwg,           // INT CMD 11
            CmdFlushLog,            // INT CMD 12
            CmdResetMaxValues,      // INT CMD 13
            CmdDBTimeout,           // INT CMD 14
            CmdDBDelTimeout,        // INT CMD 15
        }

        [Serializable]
        public class IntCmd
        {
            public IntCmdType type;
            public int val;

            public IntCmd(IntCmdType type, int val)
            {
                this.type = type;
                this.val = val;
            }
        }

        public enum CmdType
        {
            StartScan = 1,          // CMD 1
            OthersScanning = 2,     // CMD 2
        }

        [Serializable]
        public class Cmd
        {
            public CmdType cmdType;

            public Cmd(CmdType cmdType)
            {
                this.cmdType = cmdType;
            }
        }

        public enum DevAddrCmdType
        {
            ResetMaxValues = 1,     // DevAddr CMD 1
        }

        /// <summary>
        /// devAddr is serialized along with the command, so the DeviceAddress type must also pass
        /// ProtocolBinder for a DevAddrCmd to be read back.
        /// </summary>
        [Serializable]
        public class DevAddrCmd
        {
            public DevAddrCmdType cmdType;
            public DeviceAddress devAddr;

            public DevAddrCmd(DevAddrCmdType cmdType, DeviceAddress devAddr)
            {
                this.cmdType = cmdType;
                this.devAddr = devAddr;
            }
        }

        /// <summary>
        /// Has only the implicit parameterless constructor, and its serialized form is the three
        /// private fields, not the properties.
        /// </summary>
        [Serializable]
        public class AdapterProperties
        {
            private string ip;
            private byte adapterId;
            private string name;

            public string Ip
            {
                get { return ip; }
                set { ip = value; }
            }

            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            public byte AdapterId
            {
                get { return adapterId; }
                set { adapterId = value; }
            }
        }

        [Serializable]
        public class ClearDisplayCmd 
        {
            public ClearDisplayCmd() { }
        }

        [Serializable]
        public class InitValuesCmd
        {
            /// <summary>
            /// The empty constructor leaves both flags and strings at their defaults and
            /// dbDelTimeout at 0. The full constructor stores its sqlDelTimeout argument into
            /// dbDelTimeout.
            /// </summary>
            public InitValuesCmd() {}

            private Boolean isPlanPathLocal;
            private String planPath;
            private Boolean showCurve;
            private Boolean showOverview;
            private Boolean arrangeOverview;
            private Boolean valuesPlan;
            private String connectionString;
            private UInt16 dbDelTimeout;

            public InitValuesCmd(Boolean isPlanPathLocal, String planPath, Boolean showCurve, Boolean showOverview, Boolean arrangeOverview, Boolean valuesPlan, String connectionString, UInt16 sqlDelTimeout)
            {
                this.isPlanPathLocal = isPlanPathLocal;
                this.planPath = planPath;
                this.showCurve = showCurve;
                this.showOverview = showOverview;
                this.arrangeOverview = arrangeOverview;
                this.valuesPlan = valuesPlan;
                this.connectionString = connectionString;
                this.dbDelTimeout = sqlDelTimeout;
            }

            public bool IsPlanPathLocal
            {
                get { return isPlanPathLocal; }
		        set { isPlanPathLocal = value; }
            }
            public string PlanPath
            {
                get { return planPath; }
		        set { planPath = value; }
            }
            public bool ShowCurve
            {
                get { return showCurve; }
		        set { showCurve = value; }
            }
            public bool ShowOverview
            {
                get { return showOverview; }
		        set { showOverview = value; }
            }
            public bool ArrangeOverview
            {
                get { return arrangeOverview; }
		        set { arrangeOverview = value; }
            }
            public bool ValuesPlan
            {
                get { return valuesPlan; }
		        set { valuesPlan = value; }
            }
            public string ConnectionString
            {
                get { return connectionString; }
                set { connectionString = value; }
            }
            public UInt16 DbDelTimeout
            {
                get { return dbDelTimeout; }
                set { dbDelTimeout = value; }
            }
        }

        [Serializable]
        public class SlaveValuesCmd
        {
            private List<SlaveProps> slaveList;
            private List<SlavePositions> slavePosList;

            /// <summary>
            /// Keeps the caller's list references rather than copies, so changes made to those
            /// lists later still appear in this command until it is serialized.
            /// </summary>
            public SlaveValuesCmd(List<SlaveProps> slaveList, List<SlavePositions> slavePosList)
            {
                this.slaveList = slaveList;
                this.slavePosList = slavePosList;
            }

            public List<SlaveProps> SlaveList
            {
                get { return slaveList; }
                set { slaveList = value; }
            }

            public List<SlavePositions> SlavePosList
            {
                get { return slavePosList; }
                set { slavePosList = value; }
            }
        }
	}
}
