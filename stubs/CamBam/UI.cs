// Plain stand-in for CamBam's plug-in API (namespace CamBam.UI): only the members that File Merge calls.
// The drawing view stands in for CamBam's renderer, which is not rebuilt: it lists the drawing as a tree.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CamBam.CAD;
using CamBam.CAM;

namespace CamBam.UI
{
    /// <summary>
    /// The main window: its menus and its drawing view.
    /// </summary>
    public class CamBamUI
    {
        private readonly CADView view = new CADView();

        public CamBamUI()
        {
            MenuStrip menuBar = new MenuStrip();
            menuBar.Items.Add(Menus.mnuPlugins);
            Form mainWindow = new Form { Text = "CamBam", ClientSize = new Size(640, 480), MainMenuStrip = menuBar };
            mainWindow.Controls.Add(view);
            mainWindow.Controls.Add(menuBar);
            ThisApplication.TopWindow = mainWindow;
            MainUI = this;
        }

        public static CamBamUI MainUI { get; private set; }

        /// <summary>
        /// Readers of other drawing formats: none in the stand-in.
        /// </summary>
        public static List<CADFileIO> CADFileHandlers { get; } = new List<CADFileIO>();

        public MainMenus Menus { get; } = new MainMenus();

        public ICADView ActiveView
        {
            get { return view; }
        }

        public CADView CADFileTree
        {
            get { return view; }
        }

        /// <summary>
        /// Loads the drawing file into the active view.
        /// </summary>
        public void OpenFile(string filename, bool option)
        {
            CADFile drawing = new CADFile();
            drawing.Open(filename);
            view.CADFile = drawing;
            view.RefreshView();
        }

        /// <summary>
        /// Saves the active drawing to its file; a drawing with no name yet is left alone.
        /// </summary>
        public void FileSave()
        {
            if (view.CADFile.Filename != null)
            {
                view.CADFile.Save(view.CADFile.Filename);
            }
        }

        /// <summary>
        /// Puts a new empty drawing in the active view.
        /// </summary>
        public void FileNew(bool option1, bool option2, bool option3)
        {
            view.CADFile = new CADFile();
            view.RefreshView();
        }
    }

    public class MainMenus
    {
        public ToolStripMenuItem mnuPlugins = new ToolStripMenuItem("Plugins");
    }

    public interface ICADView
    {
        CADFile CADFile { get; }

        void RefreshView();
    }

    /// <summary>
    /// The drawing view: the layers with their entity IDs, the parts with their ops and the IDs they use.
    /// </summary>
    public class CADView : TreeView, ICADView
    {
        public CADView()
        {
            Dock = DockStyle.Fill;
        }

        public CADFile CADFile { get; set; } = new CADFile();

        public void RefreshView()
        {
            Nodes.Clear();
            foreach (Layer layer in CADFile.Layers)
            {
                Nodes.Add("Layer " + layer.Name).Nodes.AddRange(layer.Entities.Select(entity => new TreeNode("Entity " + entity.ID)).ToArray());
            }
            foreach (CAMPart part in CADFile.Parts)
            {
                TreeNode node = Nodes.Add("Part " + part.Name + " PointListID=" + part.Nesting.PointListID);
                foreach (MachineOp op in part.MachineOps)
                {
                    MOPFromGeometry geometryOp = op as MOPFromGeometry;
                    MOP3DSurface surfaceOp = op as MOP3DSurface;
                    node.Nodes.Add(op.GetType().Name
                        + (geometryOp != null ? " PrimitiveIds=" + string.Join(" ", geometryOp.PrimitiveIds ?? new int[0]) : "")
                        + (surfaceOp != null ? " BoundaryShapeIds=" + string.Join(" ", surfaceOp.BoundaryShapeIds ?? new int[0]) : ""));
                }
            }
            ExpandAll();
        }
    }

    /// <summary>
    /// A window showing one control that fills it.
    /// </summary>
    public class ControlWrapper : Form
    {
        public ControlWrapper(Control control)
        {
            control.Dock = DockStyle.Fill;
            Controls.Add(control);
        }
    }
}
