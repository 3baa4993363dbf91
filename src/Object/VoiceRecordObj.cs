/*
 * Bindable record of one recording: full name, display name, time, date, length in two forms, type
 * and font colour, all kept as strings. Every field starts as an empty string rather than null.
 * Every setter stores the value and raises PropertyChanged only when it changes, and BaseModel
 * delivers that notification on the UI dispatcher.
 */
using System;

namespace VoiceRecorder.Object
{
    public class VoiceRecordObj : BaseModel
    {
        /// <summary>
        /// Starting as an empty string means bound text and string checks see "" until a caller
        /// assigns a value.
        /// </summary>
        private string fileFullName = string.Empty;
        private string fileName = string.Empty;
        private string fileTime = string.Empty;
        private string fileDate = string.Empty;
        private string fileTimeLength = string.Empty;
        private string fileLength = string.Empty;
        private string fileType = string.Empty;
        private string fontColor = string.Empty;

        public string FileFullName
        {
            get
            {
                return this.fileFullName;
            }
            set
            {
                // Assigning the current value again raises nothing, so repeated refreshes with the
                // same data do not make bound controls update.
                if (value != this.fileFullName)
                {
                    this.fileFullName = value;
                    // The string passed here must match the property name exactly, because
                    // bindings look up changes by that name; renaming the property alone would
                    // stop its bound controls from updating.
                    this.NotifyPropertyChanged("FileFullName");
                }
            }
        }

        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                if (value != this.fileName)
                {
                    this.fileName = value;
                    this.NotifyPropertyChanged("FileName");
                }
            }
        }

        public string FileTime
        {
            get
            {
                return this.fileTime;
            }
            set
            {
                if (value != this.fileTime)
                {
                    this.fileTime = value;
                    this.NotifyPropertyChanged("FileTime");
                }
            }
        }

        public string FileDate
        {
            get
            {
                return this.fileDate;
            }
            set
            {
                if (value != this.fileDate)
                {
                    this.fileDate = value;
                    this.NotifyPropertyChanged("FileDate");
                }
            }
        }

        public string FileTimeLength
        {
            get
            {
                return this.fileTimeLength;
            }
            set
            {
                if (value != this.fileTimeLength)
                {
                    this.fileTimeLength = value;
                    this.NotifyPropertyChanged("FileTimeLength");
                }
            }
        }

        public string FileLength
        {
            get
            {
                return this.fileLength;
            }
            set
            {
                if (value != this.fileLength)
                {
                    this.fileLength = value;
                    this.NotifyPropertyChanged("FileLength");
                }
            }
        }

        public string FileType
        {
            get
            {
                return this.fileType;
            }
            set
            {
                if (value != this.fileType)
                {
                    this.fileType = value;
                    this.NotifyPropertyChanged("FileType");
                }
            }
        }

        public string FontColor
        {
            get
            {
                return this.fontColor;
            }
            set
            {
                if (value != this.fontColor)
                {
                    this.fontColor = value;
                    this.NotifyPropertyChanged("FontColor");
                }
            }
        }
    }
}
