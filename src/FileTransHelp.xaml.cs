/*
 * Code-behind for a page that only loads its markup.
 */
using System.Windows;

namespace VoiceRecorder
{
    public partial class FileTransHelp : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        public FileTransHelp()
        {
            InitializeComponent();
        }
    }
}
