// Plain stand-in for CamBam's plug-in API (namespace CamBam): only the members that File Merge calls.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CamBam.Util;

namespace CamBam
{
    /// <summary>
    /// The running application: its main window and its messages.
    /// </summary>
    public static class ThisApplication
    {
        /// <summary>
        /// The main window, built by CamBamUI.
        /// </summary>
        public static Form TopWindow { get; set; }

        public static void HandleException(Exception e)
        {
            MsgBox(e.Message);
        }

        public static void MsgBox(string message)
        {
            MessageBox.Show(message, "CamBam");
        }
    }

    /// <summary>
    /// The application's settings.
    /// </summary>
    public class CamBamConfig
    {
        public static CamBamConfig Defaults = new CamBamConfig();

        public string SystemPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CamBam");

        public bool SaveSettingsOnExit { get; set; } = true;

        public Color ViewBackgroundColor { get; set; }

        public FormMetricList FormMetricList { get; } = new FormMetricList();
    }

    public static class FileUtils
    {
        /// <summary>
        /// The folder's full path, ending in the directory separator.
        /// </summary>
        public static string GetFullPath(string path)
        {
            string full = Path.GetFullPath(path);
            return full.EndsWith(Path.DirectorySeparatorChar.ToString()) ? full : full + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The full path of file in the folder path.
        /// </summary>
        public static string GetFullPath(string path, string file)
        {
            return Path.Combine(GetFullPath(path), file);
        }
    }
}
