/*
 * Bindable holder for a folder's name and id and a file's name and id, all strings. Each setter
 * stores the value and raises PropertyChanged only when the new value differs from the stored one,
 * and the raise reaches listeners later through BaseModel's dispatcher call.
 */
using System;
using Microsoft.Live;
using System.Windows;
using System.Windows.Controls;

namespace VoiceRecorder.Object
{
    public class SkyDriveObj : BaseModel
    {
        private string folderName;
        private string folderId;
        private string fileName;
        private string fileId;
        public string FolderName
        {
            get
            {
                return this.folderName;
            }
            set
            {
                // Strings compare by value here, so assigning equal text raises no notification.
                // The name passed to NotifyPropertyChanged must match the property name exactly,
                // or bindings will not refresh.
                if (value != this.folderName)
                {
                    this.folderName = value;
                    this.NotifyPropertyChanged("FolderName");
                }
            }
        }

        public string FolderId
        {
            get
            {
                return this.folderId;
            }
            set
            {
                if (value != this.folderId)
                {
                    this.folderId = value;
                    this.NotifyPropertyChanged("FolderId");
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

        public string FileId
        {
            get
            {
                return this.fileId;
            }
            set
            {
                if (value != this.fileId)
                {
                    this.fileId = value;
                    this.NotifyPropertyChanged("FileId");
                }
            }
        }
    }
}
