/*
 * Hooks the plugin into the host: at start-up it loads the settings, arranges for them to be
 * written when the main window closes if the host saves settings on exit, and adds a File Merge
 * menu entry. Each click opens a new modeless FileMergeUI bound to the active view and turns the
 * view background black until that window closes.
 */
using System;
using System.Windows.Forms;

using System.Drawing;

using CamBam;
using CamBam.UI;

namespace FileMerge
{
    
    

	public class FileMergePlugin
	{

		public static void InitPlugin(CamBamUI ui)
		{
			FileMergeConfig.ReadConfigFile();
            ThisApplication.TopWindow.FormClosing += new FormClosingEventHandler(TopWindow_FormClosing);
            ToolStripMenuItem fileMerge = new ToolStripMenuItem();
            fileMerge.Text = "File Merge";
            fileMerge.Click += new EventHandler(FileMerge_Click);
            ui.Menus.mnuPlugins.DropDownItems.Add(fileMerge);
            
		}

        public static void FileMerge_Click(object sender, EventArgs e)
        {
            
                FileMergeUI fileMergeUi = new FileMergeUI();
                fileMergeUi.Owner = ThisApplication.TopWindow;
                fileMergeUi.GeometryView = CamBamUI.MainUI.ActiveView;
                fileMergeUi.Show();
                // Captured before the override so the closed handler can put the earlier colour
                // back.
                Color viewBackgroundColor = CamBamConfig.Defaults.ViewBackgroundColor;
                CamBamConfig.Defaults.ViewBackgroundColor = Color.FromArgb(0, 0, 0);
                fileMergeUi.FormClosed += delegate
                {//give the colour back while it is still the black set here
                    if (CamBamConfig.Defaults.ViewBackgroundColor == Color.FromArgb(0, 0, 0))
                    {
                        CamBamConfig.Defaults.ViewBackgroundColor = viewBackgroundColor;
                    }
                };
            
        }

     


		private static void TopWindow_FormClosing(object sender, FormClosingEventArgs e)
		{
			if(CamBamConfig.Defaults.SaveSettingsOnExit)
			{
				FileMergeConfig.WriteConfigFile();
			}
		}
    }
}
