/*
 * Builds a recording file name from the current local time and a length string, in the layout
 * yyyy-MM-dd_HH-mm-ss_HH-mm_length_vc.wav, with hour-minute repeated as its own part.
 */
using System;
using System.Windows;

namespace VoiceRecorder.Object
{
    public class FileCreater
    {
        public static string creatFileName(string fileTimeLength)
        {
            DateTime today = DateTime.Now;
            string date = today.ToString("yyyy-MM-dd");
            string time = today.ToString("HH-mm-ss");
            string hourMin = today.ToString("HH-mm");
            string fileName = date + "_" + time + "_" + hourMin + "_" + fileTimeLength + "_vc.wav";
            return fileName;
        }
    }
}
