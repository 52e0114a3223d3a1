using System;
using System.Windows.Forms;

namespace Kassa
{
    /// <summary>
    /// Folder picker on the Windows Forms FolderBrowserDialog: Title is shown above the tree,
    /// InitialDirectory is preselected, FileName holds the chosen folder.
    /// </summary>
    public class SelectFolder
    {
        public string Title = "";
        public string InitialDirectory = "";
        public string FileName = "";

        /// <summary>
        /// Shows the dialog in front of the window with the given handle; true when a folder was chosen.
        /// </summary>
        public bool Show(IntPtr owner)
        {
            using (var dlg = new FolderBrowserDialog())
            {
                dlg.Description = Title;
                dlg.SelectedPath = InitialDirectory ?? "";
                if (dlg.ShowDialog(Control.FromHandle(owner)) != DialogResult.OK || string.IsNullOrEmpty(dlg.SelectedPath)) return false;
                FileName = dlg.SelectedPath;
                return true;
            }
        }
    }
}
