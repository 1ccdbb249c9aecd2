/*
 * Lets the user combine several drawings into one open document. The user chooses Import or Merge,
 * an optional library or template .cb file and any number of source files. btnMerge_Click builds
 * an ordered list whose first entry is the master. OpenFiles re-saves each source through the host
 * as a temporary .cb. MergeFiles opens the master and copies into it, file by file, the layers and
 * entities (MergeLayers), then the parts (MergeParts) and their ops (MergeMops). A Hashtable per
 * source maps old entity IDs to the copies' IDs, so copied parts and ops point at copied geometry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using CamBam;
using CamBam.CAD;
using CamBam.CAM;
using CamBam.UI;
using CamBam.Util;




namespace FileMerge
{

  
    public class FileMergeUI : Form
    {

        private MainMenu mainMenu1;
        private MenuItem mnuFile;
        private MenuItem mnuFileOpen;
         private System.ComponentModel.IContainer components;
        private MenuItem menuItem1;
        private MenuItem mnuToolsFileMerge;
        public ICADView GeometryView;
        private MenuItem mnuToolsOptions;
        private List<string> mergeFiles;
        private string libTemplateFile;
        private string currentFile;
        private Button btnSelFiles;
        private Button btnLibTemp;
        private TextBox tbLibTemp;
        private Button btnMerge;
        private Button btnConfig;
        private RadioButton rbImport;
        private RadioButton rbMerge;
        private Label label1;        
        private string defaultPath;
        private Mode mode;
        private TextBox tbFiles;
        private Button btnDone;


        private string TemplatePath
        {
            get
            {
                return FileUtils.GetFullPath(CamBamConfig.Defaults.SystemPath) + "templates";
            }
        }

        private string LibraryPath
        {
            get
            {
                return FileUtils.GetFullPath(CamBamConfig.Defaults.SystemPath, "library");
            }
        }

        
        /// <summary>
        /// Builds an OpenFileDialog filter of description|pattern pairs: CamBam first, then each
        /// registered handler's FileFilter, then DXF, OBJ and All Files. With one handler whose
        /// filter is "X (*.x)|*.x" the result is "CamBam (*.cb)|*.cb|X (*.x)|*.x|DXF
        /// (*.dxf)|*.dxf|OBJ (*.obj)|*.obj|All Files (*.*)|*.*".
        /// </summary>
        private string Filter
        {
            get
            {
                string fltr = @"CamBam (*.cb)|*.cb|";
                List<CADFileIO> fileIO = CamBamUI.CADFileHandlers;
                foreach (CADFileIO file in fileIO)
                {
                    fltr += file.FileFilter + "|";
                }
                fltr += "DXF (*.dxf)|*.dxf|OBJ (*.obj)|*.obj";
                fltr += "|All Files (*.*)|*.*";
                return fltr;
            }
        }

        public FileMergeUI()
        {
         
            InitializeComponent();
            if (FileMergeConfig.Defaults == null)
            {
                FileMergeConfig.ReadConfigFile();
            }
         
            // Must exist before rbImport.Checked is set, because that raises
            // radioButtons_CheckedChanged, which clears this list.
            mergeFiles = new List<string>();
            rbImport.Checked = true;
            libTemplateFile = "";
            LoadDefaults();

        }

        /// <summary>
        /// Selecting rbMerge here raises radioButtons_CheckedChanged, which also sets mode; the
        /// direct assignment covers Import, where rbImport is already checked and no event fires.
        /// </summary>
        private void LoadDefaults()
        {
            defaultPath = FileMergeConfig.Defaults.DoDefaultPath;            
            mode = FileMergeConfig.Defaults.DoMode;
            if (mode == Mode.Import)
            {
                rbImport.Checked = true;
            }
            else
            {
                rbMerge.Checked = true;
            }
        }


        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainMenu1 = new MainMenu(this.components);
            this.mnuFile = new MenuItem();
            this.mnuFileOpen = new MenuItem();
            this.menuItem1 = new MenuItem();
            this.mnuToolsFileMerge = new MenuItem();
            this.mnuToolsOptions = new MenuItem();
            this.btnSelFiles = new Button();
            this.btnLibTemp = new Button();
            this.tbLibTemp = new TextBox();
            this.btnMerge = new Button();
            this.btnConfig = new Button();
            this.rbImport = new RadioButton();
            this.rbMerge = new RadioButton();
            this.label1 = new Label();
            this.tbFiles = new TextBox();
            this.btnDone = new Button();
            this.SuspendLayout();
            // 
            // mnuFile
            // 
            this.mnuFile.Index = -1;
            this.mnuFile.Text = "";
            // 
            // mnuFileOpen
            // 
            this.mnuFileOpen.Index = -1;
            this.mnuFileOpen.Text = "";
            // 
            // menuItem1
            // 
            this.menuItem1.Index = -1;
            this.menuItem1.Text = "";
            // 
            // mnuToolsFileMerge
            // 
            this.mnuToolsFileMerge.Index = -1;
            this.mnuToolsFileMerge.Text = "";
            // 
            // mnuToolsOptions
            // 
            this.mnuToolsOptions.Index = -1;
            this.mnuToolsOptions.Text = "";
            // 
            // btnSelFiles
            // 
            this.btnSelFiles.Location = new Point(10, 151);
            this.btnSelFiles.Name = "btnSelFiles";
            this.btnSelFiles.Size = new Size(84, 31);
            this.btnSelFiles.TabIndex = 3;
            this.btnSelFiles.Text = "Select Files";
            this.btnSelFiles.UseVisualStyleBackColor = true;
            this.btnSelFiles.Click += new EventHandler(this.btnSelFiles_Click);
            // 
            // btnLibTemp
            // 
            this.btnLibTemp.Location = new Point(10, 114);
            this.btnLibTemp.Name = "btnLibTemp";
            this.btnLibTemp.Size = new Size(84, 28);
            this.btnLibTemp.TabIndex = 5;
            this.btnLibTemp.Text = "Template";
            this.btnLibTemp.UseVisualStyleBackColor = true;
            this.btnLibTemp.Click += new EventHandler(this.btnLibTemp_Click);
            // 
            // tbLibTemp
            // 
            this.tbLibTemp.Location = new Point(99, 118);
            this.tbLibTemp.Name = "tbLibTemp";
            this.tbLibTemp.Size = new Size(263, 20);
            this.tbLibTemp.TabIndex = 6;
            // 
            // btnMerge
            // 
            this.btnMerge.Location = new Point(12, 187);
            this.btnMerge.Name = "btnMerge";
            this.btnMerge.Size = new Size(350, 31);
            this.btnMerge.TabIndex = 8;
            this.btnMerge.Text = "Merge";
            this.btnMerge.UseVisualStyleBackColor = true;
            this.btnMerge.Click += new EventHandler(this.btnMerge_Click);
            // 
            // btnConfig
            // 
            this.btnConfig.Location = new Point(277, 10);
            this.btnConfig.Name = "btnConfig";
            this.btnConfig.Size = new Size(85, 29);
            this.btnConfig.TabIndex = 9;
            this.btnConfig.Text = "Config";
            this.btnConfig.UseVisualStyleBackColor = true;
            this.btnConfig.Click += new EventHandler(this.btnConfig_Click);
            // 
            // rbImport
            // 
            this.rbImport.AutoSize = true;
            this.rbImport.Location = new Point(10, 33);
            this.rbImport.Name = "rbImport";
            this.rbImport.Size = new Size(54, 17);
            this.rbImport.TabIndex = 11;
            this.rbImport.TabStop = true;
            this.rbImport.Text = "Import";
            this.rbImport.UseVisualStyleBackColor = true;
            this.rbImport.CheckedChanged += new EventHandler(this.radioButtons_CheckedChanged);
            // 
            // rbMerge
            // 
            this.rbMerge.AutoSize = true;
            this.rbMerge.Location = new Point(10, 56);
            this.rbMerge.Name = "rbMerge";
            this.rbMerge.Size = new Size(55, 17);
            this.rbMerge.TabIndex = 12;
            this.rbMerge.TabStop = true;
            this.rbMerge.Text = "Merge";
            this.rbMerge.UseVisualStyleBackColor = true;
            this.rbMerge.CheckedChanged += new EventHandler(this.radioButtons_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(10, 8);
            this.label1.Name = "label1";
            this.label1.Size = new Size(34, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "Mode";
            // 
            // tbFiles
            // 
            this.tbFiles.Location = new Point(99, 157);
            this.tbFiles.Name = "tbFiles";
            this.tbFiles.Size = new Size(263, 20);
            this.tbFiles.TabIndex = 15;
            // 
            // btnDone
            // 
            this.btnDone.Location = new Point(277, 56);
            this.btnDone.Name = "btnDone";
            this.btnDone.Size = new Size(85, 29);
            this.btnDone.TabIndex = 16;
            this.btnDone.Text = "Done";
            this.btnDone.UseVisualStyleBackColor = true;
            this.btnDone.Click += new EventHandler(this.btnDone_Click);
            // 
            // FileMergeUI
            // 
            this.AutoScaleBaseSize = new Size(5, 13);
            this.AutoScroll = true;
            this.ClientSize = new Size(446, 264);
            this.Controls.Add(this.btnDone);
            this.Controls.Add(this.tbFiles);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.rbMerge);
            this.Controls.Add(this.rbImport);
            this.Controls.Add(this.btnConfig);
            this.Controls.Add(this.btnMerge);
            this.Controls.Add(this.tbLibTemp);
            this.Controls.Add(this.btnLibTemp);
            this.Controls.Add(this.btnSelFiles);
            this.Menu = this.mainMenu1;
            this.Name = "FileMergeUI";
            this.Text = "File Merge 1.5";
            this.FormClosing += new FormClosingEventHandler(this.FileMergeUI_FormClosing);
            this.Load += new EventHandler(this.FileMergeUI_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        /// <summary>
        /// Picks one .cb file that btnMerge_Click places ahead of the source files; the dialog
        /// starts in the library folder in Import mode and in the templates folder in Merge mode.
        /// </summary>
        private void btnLibTemp_Click(object sender, System.EventArgs e)
        {

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = @"CamBam (*.cb)|*.cb";
            ofd.DefaultExt = "*.cb";
            ofd.Multiselect = false;            
            ofd.InitialDirectory = rbImport.Checked ? LibraryPath : TemplatePath;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                libTemplateFile = ofd.FileName;
                tbLibTemp.Text = libTemplateFile;
            }
        }

        /// <summary>
        /// Replaces any earlier selection; the start folder is the configured default path only
        /// when it exists, and tbFiles merely displays the names joined by "; ", so edits to it are
        /// never read back.
        /// </summary>
        private void btnSelFiles_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            if (Directory.Exists(defaultPath))
            {
                ofd.InitialDirectory = defaultPath;
            }
            ofd.Filter = Filter;
            ofd.DefaultExt = "cb";
            ofd.Multiselect = true;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                mergeFiles = new List<string>(ofd.FileNames);
                tbFiles.Text = "";
                foreach (string file in mergeFiles)
                {
                    tbFiles.Text += file + "; ";
                }
            }

        }

        /// <summary>
        /// Stores the window's size and position in the host's settings so FileMergeUI_Load can
        /// restore them for the next window, looked up by the form's Name.
        /// </summary>
        private void FileMergeUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (CamBamConfig.Defaults.SaveSettingsOnExit)
            {
                CamBamConfig.Defaults.FormMetricList.Add(new FormMetrics(this));
            }
        }

        private void FileMergeUI_Load(object sender, EventArgs e)
        {
            if (CamBamConfig.Defaults.FormMetricList.ContainsKey(Name))
            {
                CamBamConfig.Defaults.FormMetricList[Name].ApplyWindowState(this);
            }
            
        }

        /// <summary>
        /// The order of the list decides the result: MergeFiles opens its first entry as the master
        /// and copies every later entry into it. Import with library L and sources A, B gives
        /// [current file, L, tempA, tempB]; Merge with template T gives [file saved after FileNew,
        /// T, tempA, tempB]; Merge without a template gives [tempA, tempB], so tempA becomes the
        /// master.
        /// </summary>
        private void btnMerge_Click(object sender, EventArgs e)
        {
            currentFile = null;
            if (mode == Mode.Merge && libTemplateFile.Length>0)
            {//open template for merge to act as master
                CamBamUI.MainUI.FileNew(true, false, true);
            }

            // The active file name is read here, before OpenFiles opens the sources in the host
            // and changes the active document; it is inserted at the front afterwards so it stays
            // the master.
            if ((mode == Mode.Import) || (mode == Mode.Merge && libTemplateFile.Length>0))
            {//open current file and save						
                CamBamUI.MainUI.FileSave();                
                if (CamBamUI.MainUI.ActiveView.CADFile.Filename != null)
                {
                    currentFile = CamBamUI.MainUI.ActiveView.CADFile.Filename;
                }
            }
            List<string> mergeFilesTemp = new List<string>();
            if (libTemplateFile.Length > 0)
            {
                mergeFilesTemp.Add(libTemplateFile);
            }
            if (mergeFiles.Count > 0)
            {//open open cb's they will be passed to mergefiles opened and saved as temp files.
                mergeFilesTemp.AddRange(OpenFiles(mergeFiles));
            }

            if (currentFile != null)
            {
                mergeFilesTemp.Insert(0, currentFile);
            }
            MergeFiles(mergeFilesTemp);
            GeometryView.RefreshView();

        }

        /// <summary>
        /// Runs for both buttons on each switch, once for the button cleared and once for the one
        /// checked; both runs clear every selection and take mode from rbImport, so the outcome is
        /// the same.
        /// </summary>
        private void radioButtons_CheckedChanged(object sender, EventArgs e)
        {
            tbLibTemp.Text = "";
            tbFiles.Text = "";
            libTemplateFile = "";
            mergeFiles.Clear();
            if (rbImport.Checked)
            {
                btnLibTemp.Text = "Library";
                mode = Mode.Import;                
            }
            else
            {
         
                btnLibTemp.Text = "Template";
                mode = Mode.Merge;
            }                
        }

        private void btnDone_Click(object sender, EventArgs e)
        {
            Close();
        }




        /// <summary>
        /// Opens the merge files.
        /// </summary>
        /// <param name="cbFiles">The cb files.</param>
        /// <returns></returns>
        private List<string> OpenFiles(List<string> cbFiles)
        {
            // Each source is opened in the host, so any format the host can open is accepted, and
            // is then saved as .cb under the temp file's base name plus the last dot segment of
            // the source's base name. For "parts.top.dxf" and temp file "tmpAB12.tmp" the copy is
            // "tmpAB12.top.cb"; "a.dxf" gives "tmpAB12.a.cb". The name carries no folder, so the
            // copy is written to the process's current directory.
            List<string> cbTempFile = new List<string>();
            foreach (string f in cbFiles)
            {//open merge files  
                string[] nameParts = Path.GetFileNameWithoutExtension(f).Split('.');
                string lType = nameParts[nameParts.Length - 1];
                CamBamUI.MainUI.OpenFile(f, true);
                string tempFile = Path.GetTempFileName();
                tempFile = Path.GetFileNameWithoutExtension(tempFile);
                tempFile = tempFile + "." + lType + ".cb";
                CamBamUI.MainUI.ActiveView.CADFile.Save(tempFile);
                cbTempFile.Add(tempFile);
            }
            return cbTempFile;
        }
        /// <summary>
        /// Merges the files.
        /// </summary>
        /// <param name="cbfiles">The cbfiles.</param>
        private void MergeFiles(List<string> cbfiles)
        {            
            // An empty list does nothing. Otherwise the first entry is removed from the caller's
            // list and opened in the host as the target, and every remaining file is read into a
            // separate CADFile that is never shown.
            if (cbfiles.Count == 0)
                return;
            string masterFile = cbfiles[0];
            cbfiles.RemoveAt(0);
            CamBamUI.MainUI.OpenFile(masterFile,true);
            CADFile cbMaster = CamBamUI.MainUI.CADFileTree.CADFile;
            foreach (string file in cbfiles)
            {//open the files to merge
                // A fresh table per file, since entity IDs only mean something inside their own
                // source; layers go first because parts and ops look up the IDs recorded there.
                Hashtable idmap = new Hashtable();                
                CADFile cbMerge = new CADFile();
                cbMerge.Open(file);
                MergeLayers(cbMerge, cbMaster, idmap);
                MergeParts(cbMerge, cbMaster, idmap);
            }
        }

        /// <summary>
        /// Merges the layers.
        /// </summary>
        /// <param name="cb">The cb.</param>
        /// <param name="doc">The doc.</param>
        /// <param name="idmap">The idmap.</param>
        private void MergeLayers(CADFile cb, CADFile doc, Hashtable idmap)
        {
            //get existing layers
            List<string> docLayers = new List<string>();
            // Names are collected once before any layer is added, so layers created in this call
            // are never chosen as merge targets.
            foreach (Layer layer in doc.Layers)
            {
                docLayers.Add(layer.Name);
            }
            //merge cb layers
            foreach (Layer laycb in cb.Layers)
            {
                string lName = "";
                // The value is the same for every layer of the file: the second-to-last dot
                // segment of its name, which for a copy such as "tmpAB12.top.cb" is "top".
                string[] nameParts = cb.Filename.Split('.');
                if (nameParts.Length > 1)
                {
                    lName = nameParts[nameParts.Length - 2];
                }
                Layer lay;
                // With a template set in Merge mode, a source copied as "tmpAB12.top.cb" sends the
                // entities of every one of its layers into an existing layer "top"; without such a
                // layer each source layer is copied as a new one.
                if (rbMerge.Checked && tbLibTemp.Text.Length > 0 && docLayers.Exists(delegate(string element) { return element == lName; }))
                {//merge entities into existing layer in doc only if it has a layer of the same sufix
                    lay = doc.Layers[lName];
                }
                else
                {//add new layer but give a unique id
                    lay = laycb.Clone();
                    lay.Entities.Clear();   
                    lay.Parent = null;   //remove reference to original doc (cb file)
                    // Trailing digits are stripped and a counter appended until the name is free;
                    // an unused original name is kept. With "Layer2" and "Layer1" present,
                    // "Layer2" tries "Layer1", then "Layer2", and ends as "Layer3".
                    int layNumNoClash = 1;
                    while (doc.HasLayer(lay.Name)) lay.Name = laycb.Name.TrimEnd(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' }) + layNumNoClash++;
                    doc.Layers.Add(lay);
                }

                //add primitives
                foreach (Entity entity in laycb.Entities)
                {
                    Entity newEntity = entity.Clone();
                    lay.Entities.Add(newEntity);
                    // Keys are entity IDs in the source file, values the IDs of the copies read
                    // after they were added; MergeParts and MergeMops translate references through
                    // this table.
                    idmap[entity.ID] = newEntity.ID; //for mops later                    
                }
            }
        }
        /// <summary>
        /// Merges the parts.
        /// </summary>
        /// <param name="cb">The cb.</param>
        /// <param name="doc">The doc.</param>
        /// <param name="idmap">The idmap.</param>
        private void MergeParts(CADFile cb, CADFile doc, Hashtable idmap)
        {
            // Each part is cloned, emptied of ops, detached from its source file, renamed with the
            // same digit-stripping counter as layers, and added before its ops are copied.
            foreach (CAMPart part in cb.Parts)
            {//for each part
                CAMPart newpart = part.Clone();
                newpart.MachineOps.Clear();
                newpart.CADFile = null;

                int partNumNoClash = 1;
                while (doc.HasPart(newpart.Name)) newpart.Name = part.Name.TrimEnd(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' }) + partNumNoClash++;
                
                // The point list ID is stored as text: it is parsed to an int, mapped to the
                // copied entity's ID and written back as text, so the referenced entity must have
                // been copied by MergeLayers.
                if (!String.IsNullOrEmpty(newpart.Nesting.PointListID))
                    newpart.Nesting.PointListID = idmap[int.Parse(newpart.Nesting.PointListID)].ToString();
                doc.Parts.Add(newpart);
                MergeMops(cb, part, newpart, idmap);
            }
        }

        /// <summary>
        /// Merges the mops.
        /// </summary>
        /// <param name="part">The part.</param>
        /// <param name="newpart">The newpart.</param>
        /// <param name="idmap">The idmap.</param>
        private void MergeMops(CADFile cb, CAMPart part, CAMPart newpart, Hashtable idmap)
        {
            // Ops are cloned in order. Geometry-based ops have each referenced ID swapped through
            // idmap, e.g. [5, 7] with 5→112 and 7→113 becomes [112, 113]. 3D surface ops also swap
            // their boundary shape IDs when present. Every referenced ID must be in idmap for the
            // int cast to succeed; other op types are copied unchanged.
            foreach (MachineOp op in part.MachineOps)
            {//for each op - need to update the primitive ids though
                MachineOp newop = op.Clone();
                if (op is MOPFromGeometry)
                {
                    List<int> ids = new List<int>();
                    int[] primids = ((MOPFromGeometry)op).PrimitiveIds;
                    foreach (int primId in primids)
                    {
                        ids.Add((int)idmap[primId]);
                    }
                    ((MOPFromGeometry)newop).PrimitiveIds = ids.ToArray();                    
                    if (op is MOP3DSurface && ((MOP3DSurface)op).BoundaryShapeIds != null)
                    {//also mops that have boundary features                        
                        List<int> bids = new List<int>();
                        int[] bIds = ((MOP3DSurface)op).BoundaryShapeIds;
                        foreach (int bid in bIds)
                        {
                            bids.Add((int)idmap[bid]);
                        }
                        ((MOP3DSurface)newop).BoundaryShapeIds = bids.ToArray();
                    }
                }
                newpart.MachineOps.Add(newop);//add op
            }//end foreach			        
        }
        



        /// <summary>
        /// Handles the Click event of the btnConfig control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnConfig_Click(object sender, EventArgs e)
        {
            // Edits the shared Defaults in place in a modal property grid; this form keeps the
            // mode and default path it read at construction, and the file is only written by the
            // plugin's main-window closing handler.
            if (FileMergeConfig.Defaults == null)
            {
                FileMergeConfig.ReadConfigFile();
            }
            PropertyGrid pg = new PropertyGrid();
            pg.SelectedObject = FileMergeConfig.Defaults;
            ControlWrapper cw = new ControlWrapper(pg);
            cw.Text = "File Merge Options";
            cw.ShowDialog(ThisApplication.TopWindow);
        }

	}
}
