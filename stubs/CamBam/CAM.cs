// Plain stand-in for CamBam's plug-in API (namespace CamBam.CAM): only the members that File Merge calls.
using System.Collections.Generic;
using System.Xml.Serialization;
using CamBam.CAD;

namespace CamBam.CAM
{
    /// <summary>
    /// A machining part: its machining ops and its nesting.
    /// </summary>
    public class CAMPart
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// The drawing that the part belongs to.
        /// </summary>
        [XmlIgnore]
        public CADFile CADFile { get; set; }

        public Nesting Nesting { get; set; } = new Nesting();

        [XmlArrayItem(typeof(MachineOp)), XmlArrayItem(typeof(MOPFromGeometry)), XmlArrayItem(typeof(MOP3DSurface))]
        public List<MachineOp> MachineOps { get; set; } = new List<MachineOp>();

        /// <summary>
        /// A copy of the part, with its own nesting and its own list of the ops.
        /// </summary>
        public CAMPart Clone()
        {
            CAMPart copy = (CAMPart)MemberwiseClone();
            copy.Nesting = new Nesting { PointListID = Nesting.PointListID };
            copy.MachineOps = new List<MachineOp>(MachineOps);
            return copy;
        }
    }

    public class Nesting
    {
        /// <summary>
        /// The ID of the entity that places the part, as text, or empty.
        /// </summary>
        [XmlAttribute]
        public string PointListID { get; set; } = "";
    }

    public class MachineOp
    {
        public MachineOp Clone()
        {
            return (MachineOp)MemberwiseClone();
        }
    }

    /// <summary>
    /// A machining op on the drawing's entities of the given IDs.
    /// </summary>
    public class MOPFromGeometry : MachineOp
    {
        [XmlAttribute]
        public int[] PrimitiveIds { get; set; }
    }

    public class MOP3DSurface : MOPFromGeometry
    {
        /// <summary>
        /// The IDs of the entities that bound the surface, or null.
        /// </summary>
        [XmlAttribute]
        public int[] BoundaryShapeIds { get; set; }
    }
}
