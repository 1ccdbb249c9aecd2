// Plain stand-in for CamBam's plug-in API (namespace CamBam.CAD): only the members that File Merge calls.
// A drawing is kept in the stand-in's own plain XML (XmlSerializer), not in CamBam's file format.
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace CamBam.CAD
{
    /// <summary>
    /// A drawing: its layers of entities and its machining parts.
    /// </summary>
    public class CADFile
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(CADFile));

        public CADFile()
        {
            Layers = new LayerList(this);
            Parts = new PartList(this);
        }

        [XmlIgnore]
        public string Filename { get; set; }

        public LayerList Layers { get; }

        public PartList Parts { get; }

        public bool HasLayer(string name)
        {
            return Layers[name] != null;
        }

        public bool HasPart(string name)
        {
            return Parts.Any(part => part.Name == name);
        }

        /// <summary>
        /// Reads the drawing in file into this one, keeping the entity IDs as written.
        /// </summary>
        public void Open(string file)
        {
            CADFile read;
            using (StreamReader reader = new StreamReader(file))
            {
                read = (CADFile)serializer.Deserialize(reader);
            }
            Layers.Clear();
            Parts.Clear();
            foreach (Layer layer in read.Layers)
            {
                Layers.Add(layer);
            }
            foreach (CAM.CAMPart part in read.Parts)
            {
                Parts.Add(part);
            }
            Filename = file;
        }

        public void Save(string file)
        {
            using (StreamWriter writer = new StreamWriter(file))
            {
                serializer.Serialize(writer, this);
            }
        }

        /// <summary>
        /// The next entity ID not yet used in this drawing.
        /// </summary>
        internal int NextID()
        {
            return Layers.SelectMany(layer => layer.Entities).Select(entity => entity.ID).DefaultIfEmpty(0).Max() + 1;
        }
    }

    /// <summary>
    /// A drawing's layers: a layer added belongs to the drawing.
    /// </summary>
    public class LayerList : Collection<Layer>
    {
        private readonly CADFile drawing;

        public LayerList(CADFile drawing)
        {
            this.drawing = drawing;
        }

        public Layer this[string name]
        {
            get { return this.FirstOrDefault(layer => layer.Name == name); }
        }

        protected override void InsertItem(int index, Layer item)
        {
            item.Parent = drawing;
            base.InsertItem(index, item);
        }
    }

    public class Layer
    {
        public Layer()
        {
            Entities = new EntityList(this);
        }

        [XmlAttribute]
        public string Name { get; set; }

        public EntityList Entities { get; }

        /// <summary>
        /// The drawing that the layer belongs to.
        /// </summary>
        [XmlIgnore]
        public CADFile Parent { get; set; }

        /// <summary>
        /// A copy of the layer, with its own list of copies of the entities.
        /// </summary>
        public Layer Clone()
        {
            Layer copy = new Layer { Name = Name };
            foreach (Entity entity in Entities)
            {
                copy.Entities.Add(entity.Clone());
            }
            copy.Parent = Parent;
            return copy;
        }
    }

    /// <summary>
    /// A layer's entities: one added to a layer of a drawing gets the next ID not yet used in the drawing.
    /// </summary>
    public class EntityList : Collection<Entity>
    {
        private readonly Layer layer;

        public EntityList(Layer layer)
        {
            this.layer = layer;
        }

        protected override void InsertItem(int index, Entity item)
        {
            if (layer.Parent != null)
            {
                item.ID = layer.Parent.NextID();
            }
            base.InsertItem(index, item);
        }
    }

    public class Entity
    {
        [XmlAttribute]
        public int ID { get; set; }

        public Entity Clone()
        {
            return (Entity)MemberwiseClone();
        }
    }

    /// <summary>
    /// A reader of another drawing format.
    /// </summary>
    public class CADFileIO
    {
        public string FileFilter { get; set; }
    }

    /// <summary>
    /// A drawing's parts: a part added belongs to the drawing.
    /// </summary>
    public class PartList : Collection<CAM.CAMPart>
    {
        private readonly CADFile drawing;

        public PartList(CADFile drawing)
        {
            this.drawing = drawing;
        }

        protected override void InsertItem(int index, CAM.CAMPart item)
        {
            item.CADFile = drawing;
            base.InsertItem(index, item);
        }
    }
}
