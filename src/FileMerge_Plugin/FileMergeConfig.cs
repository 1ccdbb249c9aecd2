/*
 * Keeps the plugin's default mode and default project folder in one shared static instance and
 * stores it as XML in FileMerge.config under the host's system path. ReadConfigFile fills Defaults
 * from that file or with a fresh instance, and WriteConfigFile serializes Defaults back, so a read
 * must have happened before a write can succeed.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Xml.Serialization;

using CamBam;


namespace FileMerge
{
    public enum Mode { Import, Merge }

    public class FileMergeConfig
	{
		/// <summary>
		/// Null until ReadConfigFile runs; after that call it is never null, because a missing,
		/// unreadable or empty file yields a new instance instead.
		/// </summary>
		public static FileMergeConfig Defaults;


        [Category("FileMerge"),
        DefaultValue(typeof(Mode), "Import"),
        Description("Default merge mode"),
        DisplayName("Mode")]
        public Mode DoMode { get; set; } 

 
		[Category("FileMerge"),
		DefaultValue(""),
		Description("Default CamBam project path"),
		DisplayName("CamBam path")]
		public string DoDefaultPath { get; set; } 
        

        public static string UserConfigFilename
        {
            get
            {
                return FileUtils.GetFullPath(
                    CamBamConfig.Defaults.SystemPath,
                    "FileMerge.config");
            }
        }


		public static bool WriteConfigFile()
		{
			if(Defaults == null)
			{
				return false;
			}
			try
			{
				FileInfo fi = new FileInfo(UserConfigFilename);
				if(!fi.Directory.Exists)
				{
                     fi.Directory.Create();
				}
				XmlSerializer xs = new XmlSerializer(Defaults.GetType());
				// The false argument truncates any existing file instead of appending to it.
				using(TextWriter tw = new StreamWriter(UserConfigFilename, false))
				{
                    xs.Serialize(tw,Defaults);
					tw.Close();
				}
			}
			catch(Exception e)
			{
				// Errors are passed to the host and reported as false instead of being thrown into
				// the main window's closing handler.
				ThisApplication.HandleException(e);
				return false;
			}
			return true;
		}


		public static void ReadConfigFile()
		{
			FileMergeConfig uc = null;
			try
			{
				if(System.IO.File.Exists(UserConfigFilename))
				{
					XmlSerializer xs = new XmlSerializer(typeof(FileMergeConfig));
					using(TextReader tr = new StreamReader(UserConfigFilename))
					{
                        uc = (FileMergeConfig)(xs.Deserialize(tr));
						tr.Close();
					}
				}
			}
			catch(Exception e)
			{
                ThisApplication.MsgBox(string.Format("Error reading config file : {0}\r\n{1}", UserConfigFilename, e.Message));
			}
			if(uc == null)
			{
				uc = new FileMergeConfig();
			}
			Defaults = uc;
        }
    }
}
