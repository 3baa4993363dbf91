/*
 * Static string helpers for recording names and lengths: one turns a tick count into readable
 * hours, minutes and seconds, one pulls the custom name out of a stored file name, and one
 * shortens names for display.
 */
using System;
using System.Text.RegularExpressions;

namespace VoiceRecorder.Object
{
    public class UtilObj
    {
        /// <summary>
        /// The input is a TimeSpan tick count, and long.Parse throws on non-numeric text. For
        /// example, 1250000000 ticks is 125 seconds, so Hours is 0 and Minutes is 2, giving "2 分 5
        /// 秒".
        /// </summary>
        public static string formatFileTime(string timeLength)
        {
            long value = long.Parse(timeLength);
            TimeSpan ts = new TimeSpan(value);
            string length = string.Empty;
            if (ts.Hours > 0)
            {
                length = ts.Hours + " 小时 " + ts.Minutes + " 分 " + ts.Seconds + " 秒";
            }
            else if (ts.Minutes > 0)
            {
                length = ts.Minutes + " 分 " + ts.Seconds + " 秒";
            }
            else
            {
                length = ts.Seconds + " 秒";
            }
            return length;
        }

        /// <summary>
        /// Takes the text after the first "vc" minus the last four characters (".wav"), so
        /// "a_b_14-05_c_vcMeeting.wav" gives "Meeting". With nothing after "vc" it falls back to
        /// the third underscore part, here "14-05". An empty input gives an empty string.
        /// </summary>
        public static string getFileCustomName(string fileName)
        {
            string customName = string.Empty;
            if (fileName.Length > 0)
            {
                int index = fileName.IndexOf("vc") + 2;
                int length = fileName.Length - index - 4;
                if (fileName.Length != (index + 4))
                    customName = fileName.Substring(index, length);
                else
                    customName = fileName.Split(new char[] { '_' })[2];
            }
            return customName;
        }

        /// <summary>
        /// A name whose first character is a CJK ideograph is cut when longer than 10 characters,
        /// otherwise when longer than 18, to that many characters with "..." as the last three.
        /// </summary>
        public static string formatFileName(string fileName)
        {
            string name = string.Empty;
            Regex reg = new Regex(@"^[\u4e00-\u9fa5]");
            int maxLength = (reg.IsMatch(fileName, 0)) ? 10 : 18 ;
            if (fileName.Length > maxLength)
            {
                name = fileName.Substring(0, maxLength - 3) + "...";
            }
            else
            {
                name = fileName;
            }
            return name;

        }

    }
}
