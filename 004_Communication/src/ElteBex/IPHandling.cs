using System;

namespace ElteBex
{
    /// <summary>
    /// Static helpers that treat an IP string as four dot-separated decimal numbers, each 0 to 255.
    /// </summary>
    public class IPHandling
    {
        /// <summary>
        ///  This method returns the 4 pieces of an IP number string. If the string does not have
        /// this format or an error occurs, the string array will contain the elements "", "", "", "".
        /// </summary>
        /// <param name="ipStr"></param>
        /// <returns></returns>
        private static String[] getPieces(String ipStr)
        {
            //  split it..
            try
            {

                String[] stringArray = new String[4];
                // A limit of 4 keeps any extra dots in the last piece, so "1.2.3.4.5" yields "4.5"
                // and later fails to parse.
                stringArray = ipStr.ToString().Split(".".ToCharArray(), 4);

                return stringArray;
            }
            catch (Exception)
            {
                // A null input throws here, so callers get four empty pieces, which never parse as
                // numbers.
                String[] stringArray = new String[4];
                stringArray[0]="";
                stringArray[1]="";
                stringArray[2]="";
                stringArray[3]="";

                return stringArray;
            }
        }



        /// <summary>
        /// This method returns a boolean value indicating wether the given IP string 
        /// has a correct format. This means, the string must consist of four numbers
        /// separated by dots, each number between 0 and 255.
        /// <br>
        /// Examples: <i>192.168.2.1, 255.255.255.0</i> are valid IP strings.
        /// </br>
        /// </summary>
        /// <param name="ipStr"></param>
        /// <returns></returns>
        public static bool IsValidIpString(String ipStr)
        {
            //  split it..
            String[] stringArray = getPieces(ipStr);

            // now check..
            try
            {
                // Fewer than four pieces makes an index throw, which the catch below turns into
                // false.
                int val = Int32.Parse(stringArray[0]);
                if (val < 0 || val > 255)
                    return false;

                val = Int32.Parse(stringArray[1]);
                if (val < 0 || val > 255)
                    return false;

                val = Int32.Parse(stringArray[2]);
                if (val < 0 || val > 255)
                    return false;

                val = Int32.Parse(stringArray[3]);
                if (val < 0 || val > 255)
                    return false;

                // everything OK
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This method returns a boolean value indicating wether the given IP string 
        /// has a correct format (see {@link #isValidIpString(String)}).
        /// <br>
        /// In addition, all four numbers of this IP string must be 0 (zero).
        /// </br>
        /// </summary>
        /// <param name="ipStr"></param>
        /// <returns></returns>
        public static bool IsZeroIpString(String ipStr)
        {
            // Checking validity first ensures the parses below cannot throw.
            if (!IsValidIpString(ipStr))
                return false;

            String[] stringArray = getPieces(ipStr);
            return (Int32.Parse(stringArray[0]) == 0 && Int32.Parse(stringArray[1]) == 0 &&
                        Int32.Parse(stringArray[2]) == 0 && Int32.Parse(stringArray[3]) == 0);
        }


        /// <summary>
        /// This method converts the given string (which contains an IP 
        /// string) into a byte array (having 4 bytes). If the string does 
        /// not contain a valid IP string (according to the description
        /// for method {@link #isValidIpString(String)), null will be returned.
        /// 
        /// @param ipStr	the IP string
        /// @return A byte array containing the converted IP string
        /// </summary>
        /// <param name="ipStr"></param>
        /// <returns></returns>
        public static byte[] GetIpBytes(String ipStr)
        {
            //  check whether the string contains a valid IP string...
            if (!IsValidIpString(ipStr))
                return null;

            byte[] toRet = new byte[4];
            //  split it..
            String[] stringArray = getPieces(ipStr);
            //  ...now write things..
            for (int i = 0; i < 4; i++)
            {
                // The byte cast cannot overflow because each piece was already checked to be
                // within 0 to 255.
                toRet[i] = (byte)Byte.Parse(stringArray[i]);
            }
            return toRet;
        }


        public static bool equals(String ipStr1, String ipStr2)
        {
            byte[] b1 = GetIpBytes(ipStr1);
            byte[] b2 = GetIpBytes(ipStr2);

            // An invalid string never equals anything, not even an identical invalid string.
            if (b1 == null || b2 == null)
                return false;

            for (int i = 0; i < b1.Length; i++)
            {
                if(b1[i] != b2[i])
                    return false;
            }

            return true;
        }

    }
}
