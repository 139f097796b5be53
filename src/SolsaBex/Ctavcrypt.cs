/*
 * Scrambles printable text with a shared key and turns it back. tcrypt picks two random
 * characters, puts them in front of m_sKey, and shifts each message character by the key character
 * at the same position modulo the key length plus a running value: the previous output character
 * modulo 24. Shifted values are wrapped to stay in 32 to 126. The result starts with a
 * 10-character marker and the two random characters. tdecrypt takes those two characters back from
 * positions 10 and 11, rebuilds the same key, and undoes the shift from position 12 onwards.
 */
using System;

namespace SolsaBex
{
    internal class Ctavcrypt
    {
        /// <summary>
        /// Both methods must use the same value, or tdecrypt returns different text.
        /// </summary>
        public string m_sKey = "ENCRYPTION_KEY";
        public string tcrypt(string sMsg)
        {
            string sEMsg = "";
            int iR1 = 0;
            int iR2 = 0;
            string strKey = "";
            string strKChar = "";
            char cKeyChar = ' ';
            char cMsgChar = ' ';
            int iMsgAsc = 0;
            int iLastCSum = 0;
            int iMsgSize = 0;
            int iKeySize = 0;
            Random oRnd = new Random();
            // Next(0, 58) returns 0 to 57, so each random character has a code from 65 to 122.
            iR1 = oRnd.Next(0, 58) + 65;
            iR2 = oRnd.Next(0, 58) + 65;
            strKey = "" +(char)iR1 + (char)iR2 + m_sKey;
            iMsgSize = sMsg.Length;
            iKeySize = strKey.Length;
            for (int i = 0; i < iMsgSize; i ++)
            {
                strKChar = strKey.Substring(i % iKeySize, 1);
                cMsgChar = char.Parse(sMsg.Substring(i, 1));
                iMsgAsc = cMsgChar;
                cKeyChar = char.Parse(strKChar);
                // Example: 'A' (65) plus key 'B' (66) with a running value of 0 gives 131;
                // wrapped, that is 36, '$', and the next running value is 36 % 24 = 12.
                iMsgAsc += cKeyChar + iLastCSum;
                // wrapping by 95 keeps the 95 characters from space to '~' apart
                if (iMsgAsc > 126)
                {
                    iMsgAsc -= 95;
                    // A second subtraction is needed for sums above 221, which the key and running
                    // value can reach together.
                    if (iMsgAsc > 126)
                        iMsgAsc -= 95;
                }
                sEMsg += (char)iMsgAsc;
                iLastCSum = iMsgAsc % 24;
                
            }
            // Marker plus the two random characters makes 12 characters, which is where tdecrypt
            // starts.
            sEMsg = "@@@@880001" + (char)iR1 + (char)iR2 + sEMsg;

            Console.WriteLine("sEMsg=" + sEMsg);
            return sEMsg;
        }
        
        public string tdecrypt(string sMsg)
        {
            string sUEMsg = "";
            string strKey2add = "";
            string strKChar = "";
            char cKeyChar = ' ';
            int iKeyAsc = 0;
            int iLKeyAsc = 0;
            char cMsgChar = ' ';
            int iMsgAsc = 0;
            int iLastCSum = 0;
            int iStart = 12;
            int iMsgSize = 0;
            int iKeySize = 0;

            //get 2 chars from msg, add tKey
            try
            {
                // A text shorter than 12 characters yields an empty string.
                strKey2add = sMsg.Substring(10, 2);
            }
            catch (ArgumentOutOfRangeException)
            {
                return sUEMsg;
            }

            strKey2add += m_sKey;
            // "880000" marks the older text, which wrapped by 94 and so gave a space as '~'
            int iWrap = sMsg.StartsWith("@@@@880000") ? 94 : 95;

            iMsgSize = sMsg.Length;
            iKeySize = strKey2add.Length;
            iLastCSum = 0;
            for (int i = iStart; i < iMsgSize; i ++)
            {
                strKChar = strKey2add.Substring((i - iStart) % iKeySize, 1);
                cKeyChar = char.Parse(strKChar);
                iKeyAsc = cKeyChar;

                cMsgChar = char.Parse(sMsg.Substring(i, 1));
                iMsgAsc = cMsgChar;
                // The encrypted character is kept, because tcrypt took its running value from the
                // output character.
                iLKeyAsc = iMsgAsc;

                iMsgAsc -= iLastCSum;
                iMsgAsc -= iKeyAsc;
                // Example: '$' (36) minus 0 minus 'B' (66) is -30, below 32, so adding 95 gives
                // 65, 'A'.
                if (iMsgAsc < 127 - iWrap)
                {
                    iMsgAsc += iWrap;
                    if (iMsgAsc < 127 - iWrap)
                        iMsgAsc += iWrap;
                }
                sUEMsg += (char)iMsgAsc;
                iLastCSum = iLKeyAsc % 24;
            }
            Console.WriteLine("sUEMsg=" + sUEMsg);
            return sUEMsg;
        }
    }
}
