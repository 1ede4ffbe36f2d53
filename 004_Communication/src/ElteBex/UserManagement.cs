/*
 * Keeps the login level, the operator and service passwords, the session time span and the
 * use-passwords flag, and distributes changes as command CAN messages. On the server side,
 * settings are loaded at construction from user.bin under the given path, and defaults are written
 * when the file is missing or invalid. There, every change is saved back and pushed to each
 * SocketInterface in clientSender. Incoming command messages reach decodeCmdMsg, which applies
 * them through the same setters the form methods use. Static helpers cover directory creation,
 * log-file rotation and little-endian byte conversion.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace ElteBex
{
    public class UserManagement : CommunicationDecoderInterface
    {
        /// <summary>
        /// Command codes carried in DATA[1] of command messages; DATA[2] onward holds the value.
        /// </summary>
        public const byte CMD_PASSWORD = 0;
        public const byte CMD_TIME_SPAN = 1;
        public const byte CMD_USE_PASSWORDS = 2;

        public const int MAX_PASSWORD_LENGTH = 9;
        /// <summary>
        /// Added to each password character before sending and subtracted on receipt; for example,
        /// '1' (49) travels as 68.
        /// </summary>
        private const byte additionalPwdByte = 19;

        public enum UserLevel
        {
            UserGuest = 0,
            UserOperator = 1,
            UserService = 2
        }

        public enum Useage
        {
            ServerSide = 0,
            ClientSide = 1
        }

        /// <summary>
        /// Current login level; it starts as UserGuest and is raised only by loginUser.
        /// </summary>
        private UserLevel userLevel;
       
        /// <summary>
        /// Time of the last successful check or login; isUserLoggedIn compares it against
        /// timeSpanMinutes.
        /// </summary>
        private DateTime loginTime = DateTime.Now;

        /// <summary>
        /// Indexed by UserLevel; slot 0 for the guest stays empty, and only slots 1 and 2 are
        /// stored, sent and checked at login.
        /// </summary>
        private string[] userPasswords = new string[3];

        
        private Useage useage;

        private string filename;

        private byte timeSpanMinutes;

        private bool usePasswords;

        /// <summary>
        /// Serializes loading and storing of the password file.
        /// </summary>
        private object userLock = new object();

        /// <summary>
        /// Reference on the individual client sender objects, needed to notify
        /// all remote clients of changes. To object are SocketSender objects.
        /// </summary>
        private List<SocketInterface> clientSender;


        /// <summary>
        /// The path is joined directly with user.bin, so it needs a trailing separator. On the
        /// client side nothing is loaded: passwords stay empty, timeSpanMinutes stays 0 and
        /// usePasswords stays false, so isUserLoggedIn returns true until settings arrive.
        /// Exceptions from loading the file are not caught here.
        /// </summary>
        public UserManagement(Useage useage, List<SocketInterface> clientSender, String path)
        {
            this.useage = useage;
            this.clientSender = clientSender;

            checkOrCreateDirectory(path);  //to make sure the directory exists
            filename = path + "user.bin";

            // initialize passwords
            for (int i = 0; i < userPasswords.Length; i++)
            {
                userPasswords[i] = "";
            }

            if (useage == Useage.ServerSide)
            {
                if (!loadPwdFile(filename))
                {
                    setDefaultSettings();
                    storePwdFile(filename);
                }
            }
        }


        /// <summary>
        /// Operator 123, service 456, 10 minutes, passwords on; loadPwdFile applies these first, so
        /// values absent from the file keep them.
        /// </summary>
        private void setDefaultSettings()
        {
            // set default 
            userPasswords[(int)UserLevel.UserOperator] = "123";
            userPasswords[(int)UserLevel.UserService] = "456";
            timeSpanMinutes = 10;
            usePasswords = true;
        }

        // ------------------- static methods ------------------------------

        /// <summary>
        /// this method checks wether a path exists, if not, it will create the path
        /// </summary>
        /// <param name="path"></param>
        public static void checkOrCreateDirectory(String path)
        {
            // A null path is ignored; creation errors are only logged.
            if (path == null) return;

            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine(System.DateTime.Now + " " + ex);
            }
        }


        /// <summary>
        /// Builds logsPath + baseName + _date_time.txt, replacing '/' and ':' with '-' so they
        /// cannot act as path or drive separators in the name. When at least maxLogfiles files
        /// start with baseName, the one with the oldest LastWriteTime is deleted; only one file is
        /// removed per call. Errors are logged and the name is still returned.
        /// </summary>
        public static string getLogFileName(String logsPath, String baseName, int maxLogfiles)
        {
            DateTime dateTime = DateTime.Now;
            String dataFileName = logsPath + baseName + "_" + dateTime.ToShortDateString().Replace('/', '-') + "_" + dateTime.ToLongTimeString().Replace(':','-') + ".txt";

            try
            {
                //check wether we have to many log files
                DirectoryInfo dirInfo = new DirectoryInfo(logsPath);
                FileInfo[] fileInfos = dirInfo.GetFiles(baseName+"*");
                if (fileInfos.Length >= maxLogfiles)
                {
                    DateTime earliestDateTime = fileInfos[0].LastWriteTime;
                    int earliestIndex = 0;
                    for (int i = 1; i < fileInfos.Length; i++)
                    {
                        if (fileInfos[i].LastWriteTime < earliestDateTime)
                        {
                            earliestDateTime = fileInfos[i].LastWriteTime;
                            earliestIndex = i;
                        }
                    }
                    //removing earliest file
                    fileInfos[earliestIndex].Delete();
                }
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine(System.DateTime.Now + " " + ex);
            }

            return dataFileName;
        }


        // ****** Byte-Handling methods *******
        /// <summary>
        /// These helper functions convert basic types into byte arrays for better 
        /// network transmission.
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static byte[] byteToByteArray(byte b)
        {
            byte[] netByte = new byte[1];
            netByte[0] = b;
            return netByte;
        }

        /// <summary>
        /// Each reader returns the value at idx and moves idx past it, so calls can be chained over
        /// one buffer.
        /// </summary>
        public static byte byteToByte(byte[] array, ref int idx)
        {
            return array[idx++];
        }

        public static byte boolToByte(bool b)
        {
            if (b) return 1;
            else return 0;
        }

        public static bool byteToBool(byte[] array, ref int idx)
        {
            if (array[idx++] != 0) return true;
            else return false;
        }

        /// <summary>
        /// Little-endian: 0x01020304 gives the bytes 04 03 02 01, and bytesToInt reads the same
        /// order back and advances idx by 4.
        /// </summary>
        public static byte[] intToBytes(int val)
        {
            byte[] bytearray = new byte[4];
            bytearray[0] = (byte)val;
            bytearray[1] = (byte)(val >> 8);
            bytearray[2] = (byte)(val >> 16);
            bytearray[3] = (byte)(val >> 24);
            return bytearray;
        }

        public static int bytesToInt(byte[] array, ref int idx)
        {
            int val = array[idx] | (array[idx + 1] << 8) | (array[idx + 2] << 16) | (array[idx + 3] << 24);
            idx += 4;
            return val;
        }

        /// <summary>
        /// Low byte first: 0x1234 gives 34 12, and bytesToUShort advances idx by 2.
        /// </summary>
        public static byte[] uShortToBytes(ushort val)
        {
            byte[] bytearray = new byte[2];
            bytearray[0] = (byte)val;
            bytearray[1] = (byte)(val >> 8);
            return bytearray;
        }

        public static ushort bytesToUShort(byte[] array, ref int idx)
        {
            ushort val = (ushort)(array[idx] | (array[idx + 1] << 8));
            idx += 2;
            return val;
        }



        // password methods

         
        /// <summary>
        /// This method initializes the password of the passed control.
        /// </summary>
        /// <param name="ctrl"></param>
        public void initPwdOperator(Control ctrl)
        {
            ctrl.Text = userPasswords[(int)UserLevel.UserOperator];
        }

        /// <summary>
        /// This method initializes the password of the passed control.
        /// </summary>
        /// <param name="ctrl"></param>
        public void initPwdService(Control ctrl)
        {
            ctrl.Text = userPasswords[(int)UserLevel.UserService];
        }

        public void initTimeSpan(ComboBox cb)
        {
            cb.SelectedItem = "" +timeSpanMinutes;
        }

        public void initUsePasswords(CheckBox cb)
        {
            cb.Checked = usePasswords;
        }


        /// <summary>
        /// Accepts 1 to MAX_PASSWORD_LENGTH characters.
        /// </summary>
        public static bool checkPasswordLength(String pwd)
        {
            if (pwd.Length == 0 || pwd.Length > MAX_PASSWORD_LENGTH)
                return false;
            
            return true;
        }

        /// <summary>
        /// Besides the length check, each character must be a digit, an ASCII letter or a comma;
        /// for example, ab,12 passes and a b fails on the space.
        /// </summary>
        public static bool checkPassword(String pwd)
        {
            if (!checkPasswordLength(pwd)) return false;

            char[] pwdChars = pwd.ToCharArray();

            for (int i = 0; i < pwd.Length; i++)
            {
                if (pwdChars[i] < '0' || pwdChars[i] > '9')
                {
                    if (pwdChars[i] < 'A' || pwdChars[i] > 'Z')
                    {
                        if (pwdChars[i] < 'a' || pwdChars[i] > 'z')
                        {
                            if (pwdChars[i] != ',')
                                return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only the operator and service levels can be set. On the server the file is rewritten and
        /// the full cached set is sent to every client, meaning both passwords, the time span and
        /// the flag rather than only the changed password.
        /// </summary>
        public bool setUserPassword(UserLevel userLevel, String pwd)
        {
            if (userLevel <= UserLevel.UserGuest || userLevel > UserLevel.UserService)
                return false;

            if (!checkPassword(pwd)) return false;

            userPasswords[(int)userLevel] = pwd;

            if (useage == Useage.ServerSide)
            {
                storePwdFile(filename);

                foreach (SocketInterface ss in clientSender)
                {
                    sendCachedMessagesAll(null, ss);
                }
            }
            return true;
        }

        /// <summary>
        /// Passes the unchanged message to every client socket.
        /// </summary>
        private void sendCanMsg(CanMsg canMsg)
        {
            foreach (SocketInterface ss in clientSender)
            {
                ss.CanMsgReceived(canMsg, 0,null);
            }
        }

        /// <summary>
        /// To be used by the graical User Interface, when a setup button is clicked.
        /// </summary>
        /// <param name="comboTimeSpan"></param>
        /// <param name="checkUsePasswords"></param>
        /// <param name="operatorCtrl"></param>
        /// <param name="serviceCtrl"></param>
        /// <returns></returns>
        public bool setPasswords(ComboBox comboTimeSpan, CheckBox checkUsePasswords, Control operatorCtrl, Control serviceCtrl)
        {
            // The time span and flag change in memory before the passwords are validated, so they
            // stay changed when this returns false. They skip the 1 to 30 range check, and they
            // reach the file only through the storing done by setUserPassword.
            timeSpanMinutes = Convert.ToByte(comboTimeSpan.SelectedItem);
            usePasswords = checkUsePasswords.Checked;

            // Both passwords are checked before either is set, so an invalid service password
            // leaves the operator password unchanged.
            if (!checkPassword(operatorCtrl.Text))
                return false;
            if (!checkPassword(serviceCtrl.Text))
                return false;

            if (!setUserPassword(UserLevel.UserOperator, operatorCtrl.Text))
                return false;
            if (!setUserPassword(UserLevel.UserService, serviceCtrl.Text))
                return false;

            return true;
        }

        /// <summary>
        /// This method should be used by the user interface in order to login the user.
        /// </summary>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public bool loginUser(String pwd)
        {
            // Starts at index 1, so the empty guest slot never matches. Operator is tested before
            // service, so equal passwords log in as operator, and a wrong password logs out any
            // current user.
            for (int i = 1; i < userPasswords.Length; i++)
            {
                if (userPasswords[i].Equals(pwd))
                {
                    userLevel = (UserLevel)i;
                    actualizeLoginTime();
                    return true;
                }
            }

            logoutUser();
            return false;
        }

        /// <summary>
        /// This method should be used by the user interface in order to logout the user.
        /// </summary>
        public void logoutUser()
        {
            userLevel = UserLevel.UserGuest;
        }


        public bool setTimeSpanMinutes(byte timeSpanMinutes)
        {
            // Range 1 to 30 minutes; a rejected value leaves the setting and the file unchanged.
            if (timeSpanMinutes < 1 || timeSpanMinutes > 30)
                return false;
            
            this.timeSpanMinutes = timeSpanMinutes;

            if (useage == Useage.ServerSide)
                storePwdFile(filename);

            return true;
        }

        private void actualizeLoginTime()
        {
            loginTime = DateTime.Now;
        }

        /// <summary>
        /// This method indicates wether the user is logged in
        /// </summary>
        /// <returns></returns>
        public bool isUserLoggedIn()
        {
            // Same as asking for at least operator level.
            return isUserLoggedIn(UserLevel.UserOperator);
        }


        /// <summary>
        /// This method indicates wether the user is logged in with at least
        /// the given least level.
        /// </summary>
        /// <param name="leastLevel"></param>
        /// <returns></returns>
        public bool isUserLoggedIn(UserManagement.UserLevel leastLevel)
        {
            // With passwords disabled every level counts as logged in, and the session clock is
            // not touched.
            if (!usePasswords)
                return true;

            if (userLevel == UserLevel.UserGuest)
                return false;
            
            if (userLevel == UserLevel.UserOperator && leastLevel == UserLevel.UserService)
                return false;

            // Sliding timeout: each successful check restarts the clock. With 10 minutes, a check
            // 9 minutes after the last one succeeds and resets loginTime, while one after 11
            // minutes logs the user out.
            if ((DateTime.Now - loginTime) > TimeSpan.FromMinutes(timeSpanMinutes))
            {
                logoutUser();
                return false;
            }

            actualizeLoginTime();
            return true;
        }


        private bool loadPwdFile(String fileName)
        {
            lock (userLock)
            {
                // OpenOrCreate creates an empty file when none exists; 0 bytes are then read, the
                // check below fails, and the constructor writes the defaults.
                using (FileStream stream = File.Open(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    // Room for 2 settings bytes plus 36 bytes of passwords; longer files are read
                    // only up to this size.
                    byte[] pwdLine = new byte[2 + 9*4];
                    // read time span and use password
                    int readBytes = stream.Read(pwdLine, 0, pwdLine.Length);
                    // Requiring the last byte read to be 0 guarantees that every inner scan below
                    // stops at a terminator inside the buffer.
                    if (readBytes < 3 || pwdLine[readBytes-1] != 0)
                    {
                        Console.Out.WriteLine(System.DateTime.Now + " Invalid user file content, read " + readBytes);
                        return false;
                    }
                    
                    setDefaultSettings();

                    int idx = 0;
                    // Layout: byte 0 is the time span, byte 1 the flag, then zero-terminated
                    // passwords for operator and then service. For example,
                    // 10,1,'1','2','3',0,'4','5','6',0 yields 10 minutes, passwords on, operator
                    // 123 and service 456.
                    timeSpanMinutes = byteToByte(pwdLine, ref idx);
                    usePasswords = byteToBool(pwdLine, ref idx);
                    char[] pwd = new char[readBytes];

                    int currentPwdLevel = (int)UserLevel.UserOperator;
                    int startIdx = 2;
                    int length = 0;
                    // Stops after the service slot; any further content is ignored.
                    while (idx < readBytes && (currentPwdLevel < 3))
                    {
                        while (pwdLine[idx] != 0)
                        {
                            // pwd is indexed like pwdLine, so each password is cut out from
                            // startIdx with the counted length.
                            pwd[idx] = (char)pwdLine[idx];
                            length++;
                            idx++;
                        }
                        idx++;
                        userPasswords[currentPwdLevel] = new string(pwd, startIdx, length);
                        currentPwdLevel++;
                        startIdx = idx;
                        length = 0;
                    }
                    
                    stream.Close();
                    return true;
                }
            }
        }

        /// <summary>
        /// This method is only to be called, in case of username or password modifications.
        /// </summary>
        /// <param name="fileName"></param>
        private void storePwdFile(String fileName)
        {
            // Writes the time span byte, the flag byte, then slots 1 and 2 converted by
            // MuxDevice.getZeroedBytesFromString, in the order loadPwdFile reads them. Errors are
            // logged and rethrown to the caller.
            lock (userLock)
            {
                try
                {
                    using (FileStream stream = File.Open(fileName, FileMode.Create, FileAccess.Write))
                    {
                        byte[] minimum = new byte[2];
                        minimum[0] = timeSpanMinutes;
                        minimum[1] = (usePasswords) ? (byte)1 : (byte)0;
                        stream.Write(minimum, 0, minimum.Length);

                        for (int i = 1; i < userPasswords.Length; i++)
                        {
                            byte[] bufLine = MuxDevice.getZeroedBytesFromString(userPasswords[i]);
                            stream.Write(bufLine, 0, bufLine.Length);
                        }

                        stream.Close();
                    }
                }
                catch (Exception ex)
                {
                    Console.Out.WriteLine(System.DateTime.Now + " " + ex);
                    throw ex;
                }
            }
        }
        
        /// <summary>
        /// Uses adapter id 0xff, puts the user level in ID, 1 in DATA[0] and CMD_PASSWORD in
        /// DATA[1], then the shifted characters. When LEN exceeds 8, DATA is replaced by an array
        /// of exactly LEN bytes; a 9-character password gives LEN 11.
        /// </summary>
        private CanMsg buildPasswordCmd(UserLevel userLevel, String pwd)
        {
            CanMsg canmsg = new CanMsg(0xff);
            canmsg.comType = ComType.ComCmdMsg;
            char[] valueChars = pwd.ToCharArray();
            canmsg.LEN = (byte)(2 +valueChars.Length);

            if (canmsg.LEN > 8)
            {
                canmsg.DATA = new byte[canmsg.LEN];
            }

            canmsg.DATA[0] = 1;
            canmsg.DATA[1] = CMD_PASSWORD;

            canmsg.ID = (UInt32)userLevel;
            for (int i = 0; i < valueChars.Length; i++)
            {
                canmsg.DATA[i + 2] = (byte)(valueChars[i] + additionalPwdByte);
            }
            
            return canmsg;
        }

        /// <summary>
        /// Same header as the password command, with the single value byte in DATA[2] and LEN 3.
        /// </summary>
        private CanMsg buildTimeSpanCmd(byte timeSpanMinutes)
        {
            CanMsg canmsg = new CanMsg(0xff);
            canmsg.comType = ComType.ComCmdMsg;
            canmsg.LEN = (byte)3;
            canmsg.DATA[0] = 1;
            canmsg.DATA[1] = CMD_TIME_SPAN;
            canmsg.DATA[2] = timeSpanMinutes;
            return canmsg;
        }

        /// <summary>
        /// Same layout; the flag travels as 1 or 0 in DATA[2].
        /// </summary>
        private CanMsg buildUsePasswordCmd(bool usePasswords)
        {
            CanMsg canmsg = new CanMsg(0xff);
            canmsg.comType = ComType.ComCmdMsg;
            canmsg.LEN = (byte)3;
            canmsg.DATA[0] = 1;
            canmsg.DATA[1] = CMD_USE_PASSWORDS;
            canmsg.DATA[2] = (usePasswords)? (byte)1 : (byte)0;
            return canmsg;
        }


        /// <summary>
        /// Writes to ci and hands the message to si, each only when non-null. The result reflects
        /// only the ci write and is ComOk when ci is null.
        /// </summary>
        public ComErrCodes sendMsg(CanMsg canMsg, CommunicationInterface ci, SocketInterface si)
        {
            ComErrCodes rc = ComErrCodes.ComOk;
            if (ci != null)
            {
                rc = ci.Write(canMsg);
            }
            if (si != null)
            {
                si.CanMsgReceived(canMsg, 0, null);
            }
            return rc;
        }

        /// <summary>
        /// Sends the operator and service passwords, then the time span, then the flag. A failed
        /// password write stops further passwords, but the time span and flag are still sent.
        /// </summary>
        private void sendCachedMessagesAll(CommunicationInterface ci, SocketInterface si)
        {
            // send passwords
            String[] userPwd = { "", userPasswords[1], userPasswords[2] };
            byte timeSpan = timeSpanMinutes;
            bool usePwd = usePasswords;

            for (int i = 1; i < userPwd.Length; i++)
            {
                CanMsg canmsg = buildPasswordCmd((UserLevel)i, userPwd[i]);
                ComErrCodes rc = sendMsg(canmsg, ci, si);
                if (rc != ComErrCodes.ComOk)
                    break;
            }

            CanMsg canmsg2 = buildTimeSpanCmd(timeSpan);
            sendMsg(canmsg2, ci, si);

            CanMsg canmsg3 = buildUsePasswordCmd(usePwd);
            sendMsg(canmsg3, ci, si);
        }

        /// <summary>
        /// Sends the full settings set to the adapter interface only.
        /// </summary>
        public void sendCachedMessages(CommunicationInterface ci)
        {
            sendCachedMessagesAll(ci, null);
        }






        /// <summary>
        /// Default receive handler for received CAN messages. This overrides handlers
        /// in specified devices. This method should be only used in a remote client context.
        /// The implementation must be fast and reftain from blocking operations.
        /// </summary>
        /// <param name="devAddr"></param>
        /// <param name="muxId"></param>
        /// <param name="canMsg"></param>
        /// <param name="rc"></param>
        public bool decodeMessage(DeviceAddress devAddr, CommunicationHandler.MuxPdoFrame muxId, CanMsg canMsg, ComErrCodes rc)
        {
            // Always reports the message as handled.
            return true;
        }

        public void decodeHistoryMsg(CanMsg canMsg)
        {
            // not used with user management device
        }

        public void decodeCurveMsg(CanMsg canMsg)
        {
            // not used with user management device
        }

        public void decodeClassMsg(CanMsg canMsg)
        {
            // not used with user management device
        }
        
        /// <summary>
        /// Messages with LEN of 2 or less carry no value and are ignored, as are unknown command
        /// codes.
        /// </summary>
        public void decodeCmdMsg(CanMsg canMsg, CommunicationInterface ci)
        {
            // default handler
            if (canMsg.LEN > 2)
            {
                byte cmd = CommunicationUtil.getCanByte(canMsg, 1);
                switch (cmd)
                {
                    case CMD_PASSWORD:  // set password
                    {
                        // Reverses the shift applied in buildPasswordCmd, and the level comes from
                        // the message ID. setUserPassword rejects invalid levels or passwords
                        // without a signal, yet the server still forwards the message and the
                        // current user is logged out.
                        char[] pwdChars = new char[canMsg.LEN - 2];
                        for (int i = 0; i < pwdChars.Length; i++)
                        {
                            pwdChars[i] = (char)(CommunicationUtil.getCanByte(canMsg, 2 + i) - additionalPwdByte);
                        }
                        String pwd = new String(pwdChars);
                        setUserPassword((UserLevel)canMsg.ID, pwd);
                        if (useage == Useage.ServerSide)
                        {
                            sendCanMsg(canMsg);
                        }
                        logoutUser();
                        break;
                    }
                    case CMD_TIME_SPAN:  // set time span
                    {
                        // Forwarded to clients only when the value was accepted, which on the
                        // server also means it was stored.
                        if (setTimeSpanMinutes(CommunicationUtil.getCanByte(canMsg, 2)) && useage == Useage.ServerSide)
                        {
                            sendCanMsg(canMsg);
                        }
                        break;
                    }
                    case CMD_USE_PASSWORDS:  // use passwords
                    {
                        // Any nonzero value enables passwords; on the server it is stored and
                        // forwarded.
                        usePasswords = (CommunicationUtil.getCanByte(canMsg, 2) != 0);
                        if (useage == Useage.ServerSide)
                        {
                            storePwdFile(filename);
                            sendCanMsg(canMsg);
                        }
                        break;
                    }
                }
            }
        }
    }
    
}
