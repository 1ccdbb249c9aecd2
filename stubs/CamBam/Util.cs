// Plain stand-in for CamBam's plug-in API (namespace CamBam.Util): only the members that File Merge calls.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CamBam.Util
{
    /// <summary>
    /// A window's name, place, size and state, to put it back as it was.
    /// </summary>
    public class FormMetrics
    {
        public FormMetrics(Form form)
        {
            Name = form.Name;
            Bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            WindowState = form.WindowState;
        }

        public string Name { get; }

        public Rectangle Bounds { get; }

        public FormWindowState WindowState { get; }

        public void ApplyWindowState(Form form)
        {
            form.StartPosition = FormStartPosition.Manual;
            form.Bounds = Bounds;
            form.WindowState = WindowState;
        }
    }

    /// <summary>
    /// Window metrics kept by window name.
    /// </summary>
    public class FormMetricList : Dictionary<string, FormMetrics>
    {
        /// <summary>
        /// Stores the metrics, replacing those kept under the same name.
        /// </summary>
        public void Add(FormMetrics metrics)
        {
            this[metrics.Name] = metrics;
        }
    }
}
