// Example host: does CamBam's part in loading the File Merge plug-in, with the CamBam stand-in in stubs/.
using System;
using System.Windows.Forms;
using CamBam;
using CamBam.UI;

namespace FileMerge
{
    static class Program
    {
        /// <summary>
        /// Builds the main window, starts the plug-in, opens the drawing named on the command line and runs the window.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            CamBamUI ui = new CamBamUI();
            // The plug-in gets the CamBamUI before any drawing is opened or the window runs, the
            // same order the tests' Start keeps.
            FileMergePlugin.InitPlugin(ui);
            if (args.Length > 0)
            {
                ui.OpenFile(args[0], true);
            }
            Application.Run(ThisApplication.TopWindow);
        }
    }
}
