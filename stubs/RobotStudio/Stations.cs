// Stand-in for the RobotStudio station model (DRAVEVIO.Robotics.RobotStudio.Stations): stations,
// controllers, mechanisms, attachments, graphic components and smart components with their dynamic
// properties and IO signals. Smart components are created from a small definition file, the part
// of a component library that the host would read.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public class Station : Project
    {
        public static Station ActiveStation
        {
            get { return ActiveProject as Station; }
        }

        public List<RsIrc5Controller> Irc5Controllers { get; } = new List<RsIrc5Controller>();
        public GraphicComponentCollection GraphicComponents { get; } = new GraphicComponentCollection(null);
        public List<Attachment> Attachments { get; } = new List<Attachment>();
        public List<StationDocument> Documents { get; } = new List<StationDocument>();
    }

    /// <summary>
    /// A file stored in the station.
    /// </summary>
    public class StationDocument
    {
        readonly byte[] _data;

        public StationDocument(string name, byte[] data)
        {
            Name = name;
            _data = data;
        }

        public string Name { get; }

        public byte[] GetData()
        {
            return _data;
        }
    }

    public class RsIrc5Controller
    {
        public string Name { get; set; }
        public string UniqueId { get; set; }
        public string SystemPath { get; set; }
        public List<RsTask> Tasks { get; } = new List<RsTask>();
        public BrushColorCollection BrushIndicatorColors { get; } = new BrushColorCollection();
    }

    public class RsTask
    {
        public object Parent { get; set; }
        public List<RsDataDeclaration> DataDeclarations { get; } = new List<RsDataDeclaration>();

        public RsDataDeclaration[] FindDataDeclarationsByType(Type type)
        {
            return DataDeclarations.Where(type.IsInstanceOfType).ToArray();
        }
    }

    public class RsDataDeclaration
    {
        public string Name { get; set; }
        public string ModuleName { get; set; }
    }

    public class RsWorkObject : RsDataDeclaration
    {
    }

    /// <summary>
    /// Brush indicator colours of a controller, by brush number.
    /// </summary>
    public class BrushColorCollection
    {
        readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();

        public Color this[int brush]
        {
            get { return _colors[brush]; }
            set { _colors[brush] = value; }
        }
    }

    public interface IAttachableChild
    {
    }

    public interface IAttachableParent
    {
        object Parent { get; }
    }

    public class Attachment
    {
        public IAttachableParent AttachmentParent { get; set; }
        public IAttachableChild AttachmentChild { get; set; }
    }

    /// <summary>
    /// Attaching records the attachment in the active station; mounting also moves the child to the
    /// parent's frame.
    /// </summary>
    static class Attacher
    {
        internal static void Attach(IAttachableParent parent, Matrix4 frame, GraphicComponent child, bool mount)
        {
            if (mount)
                child.Transform.GlobalMatrix = frame;
            Station.ActiveStation.Attachments.Add(new Attachment { AttachmentParent = parent, AttachmentChild = child });
        }

        internal static void Detach(IAttachableParent parent, GraphicComponent child)
        {
            Station.ActiveStation.Attachments.RemoveAll(a => Equals(a.AttachmentParent, parent) && a.AttachmentChild == child);
        }
    }

    public class Flange : IAttachableParent
    {
        readonly Mechanism _mechanism;

        public Flange(Mechanism mechanism)
        {
            _mechanism = mechanism;
        }

        public object Parent
        {
            get { return _mechanism; }
        }

        public void Attach(GraphicComponent child, bool mount)
        {
            Attacher.Attach(this, _mechanism.Transform.GlobalMatrix, child, mount);
        }

        public void Detach(GraphicComponent child)
        {
            Attacher.Detach(this, child);
        }
    }

    /// <summary>
    /// Tool data of a tool: the tool component and its tool frame relative to it.
    /// </summary>
    public struct ToolDataInfo : IAttachableParent
    {
        public ToolDataInfo(GraphicComponent toolComponent, Matrix4 toolFrame)
        {
            ToolComponent = toolComponent;
            ToolFrame = toolFrame;
        }

        public GraphicComponent ToolComponent { get; }
        public Matrix4 ToolFrame { get; }

        public object Parent
        {
            get { return ToolComponent; }
        }

        public void Attach(GraphicComponent child, bool mount)
        {
            Attacher.Attach(this, ToolComponent.Transform.GlobalMatrix * ToolFrame, child, mount);
        }

        public void Detach(GraphicComponent child)
        {
            Attacher.Detach(this, child);
        }
    }

    public enum MechanismType
    {
        Robot,
        Tool
    }

    public class Mechanism : GraphicComponent
    {
        public MechanismType MechanismType { get; set; }
        public RsTask Task { get; set; }
        public List<Flange> Flanges { get; } = new List<Flange>();
        public List<ToolDataInfo> ToolData { get; } = new List<ToolDataInfo>();

        public Flange[] GetFlanges()
        {
            return Flanges.ToArray();
        }

        public ToolDataInfo[] GetToolDataInfo()
        {
            return ToolData.ToArray();
        }
    }

    /// <summary>
    /// Matrix is relative to the owner's parent component; GlobalMatrix is in station coordinates.
    /// </summary>
    public class Transform
    {
        readonly GraphicComponent _owner;

        internal Transform(GraphicComponent owner)
        {
            _owner = owner;
            Matrix = Matrix4.Identity;
        }

        public Matrix4 Matrix { get; set; }

        public Matrix4 GlobalMatrix
        {
            get { return _owner.Parent == null ? Matrix : _owner.Parent.Transform.GlobalMatrix * Matrix; }
            set
            {
                if (_owner.Parent == null)
                {
                    Matrix = value;
                    return;
                }
                Matrix4 parent = _owner.Parent.Transform.GlobalMatrix;
                parent.InvertRigid();
                Matrix = parent * value;
            }
        }
    }

    public class GraphicComponent : IAttachableChild
    {
        public GraphicComponent()
        {
            Transform = new Transform(this);
        }

        public string Name { get; set; }
        public Transform Transform { get; }
        public GraphicComponent Parent { get; internal set; }

        public virtual IEnumerable<GraphicComponent> ChildInstances
        {
            get { return Enumerable.Empty<GraphicComponent>(); }
        }
    }

    public class GraphicComponentCollection : Collection<GraphicComponent>
    {
        readonly GraphicComponent _owner;

        internal GraphicComponentCollection(GraphicComponent owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, GraphicComponent item)
        {
            item.Parent = _owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }

    public class Body
    {
        public string Name { get; set; }
        public Color Color { get; set; }

        /// <summary>
        /// The host draws nothing, so the cone's geometry is not kept.
        /// </summary>
        public static Body CreateSolidCone(Matrix4 frame, double radiusX, double radiusY, double height)
        {
            return new Body();
        }
    }

    public class Part : GraphicComponent
    {
        public Part(bool visible)
        {
        }

        public List<Body> Bodies { get; } = new List<Body>();
    }

    /// <summary>
    /// A named property or signal of a smart component; its owner hears of its changes.
    /// </summary>
    public abstract class ComponentItem
    {
        protected ComponentItem(string name)
        {
            Name = name;
        }

        public string Name { get; }
        internal SmartComponent Owner { get; set; }
    }

    public class ComponentItemCollection<T> : KeyedCollection<string, T> where T : ComponentItem
    {
        readonly SmartComponent _owner;

        internal ComponentItemCollection(SmartComponent owner)
        {
            _owner = owner;
        }

        protected override string GetKeyForItem(T item)
        {
            return item.Name;
        }

        protected override void InsertItem(int index, T item)
        {
            item.Owner = _owner;
            base.InsertItem(index, item);
        }
    }

    public class DynamicProperty : ComponentItem
    {
        object _value;

        public DynamicProperty(string name, string valueType) : base(name)
        {
            ValueType = valueType;
        }

        public string ValueType { get; }

        /// <summary>
        /// A change is passed to the owner's code-behind.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set
            {
                object oldValue = _value;
                _value = value;
                if (Owner != null && Owner.CodeBehind != null && !Equals(oldValue, value))
                    Owner.CodeBehind.OnPropertyValueChanged(Owner, this, oldValue);
            }
        }
    }

    public class IOSignal : ComponentItem
    {
        object _value;

        public IOSignal(string name) : base(name)
        {
            _value = 0;
        }

        /// <summary>
        /// A change is passed to the owner's code-behind.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set
            {
                bool changed = !Equals(_value, value);
                _value = value;
                if (changed && Owner != null && Owner.CodeBehind != null)
                    Owner.CodeBehind.OnIOSignalValueChanged(Owner, this);
            }
        }
    }

    public class SmartComponent : GraphicComponent
    {
        public SmartComponent()
        {
            UniqueId = Guid.NewGuid().ToString();
            Properties = new ComponentItemCollection<DynamicProperty>(this);
            IOSignals = new ComponentItemCollection<IOSignal>(this);
            GraphicComponents = new GraphicComponentCollection(this);
        }

        public string UniqueId { get; }
        public ComponentItemCollection<DynamicProperty> Properties { get; }
        public ComponentItemCollection<IOSignal> IOSignals { get; }
        public GraphicComponentCollection GraphicComponents { get; }
        public SmartComponentCodeBehind CodeBehind { get; set; }

        public override IEnumerable<GraphicComponent> ChildInstances
        {
            get { return GraphicComponents; }
        }

        /// <summary>
        /// Creates a component from its definition file: the root element names the code-behind
        /// class and its assembly (beside the file, or already loaded), and holds one DynamicProperty
        /// element (Name, Type, optional Value) or IOSignal element (Name) for each one.
        /// </summary>
        public static SmartComponent Load(string definitionFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(definitionFile);
            XmlElement root = doc.DocumentElement;
            SmartComponent component = new SmartComponent { Name = root.GetAttribute("Name") };
            foreach (XmlElement node in root.SelectNodes("DynamicProperty"))
            {
                DynamicProperty property = new DynamicProperty(node.GetAttribute("Name"), node.GetAttribute("Type"));
                if (node.HasAttribute("Value"))
                    property.Value = Convert.ChangeType(node.GetAttribute("Value"), Type.GetType(property.ValueType), System.Globalization.CultureInfo.InvariantCulture);
                component.Properties.Add(property);
            }
            foreach (XmlElement node in root.SelectNodes("IOSignal"))
            {
                component.IOSignals.Add(new IOSignal(node.GetAttribute("Name")));
            }
            string assemblyFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(definitionFile)), root.GetAttribute("Assembly"));
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == Path.GetFileNameWithoutExtension(assemblyFile))
                ?? Assembly.LoadFrom(assemblyFile);
            component.CodeBehind = (SmartComponentCodeBehind)Activator.CreateInstance(assembly.GetType(root.GetAttribute("CodeBehind"), true));
            return component;
        }
    }

    /// <summary>
    /// The host calls these as the component is loaded, changed and simulated.
    /// </summary>
    public abstract class SmartComponentCodeBehind
    {
        public virtual void OnLoad(SmartComponent component)
        {
        }

        public virtual void OnPropertyValueChanged(SmartComponent component, DynamicProperty changedProperty, object oldValue)
        {
        }

        public virtual void OnIOSignalValueChanged(SmartComponent component, IOSignal changedSignal)
        {
        }

        public virtual void OnSimulationStart(SmartComponent component)
        {
        }

        public virtual void OnSimulationStep(SmartComponent component, double simulationTime, double previousTime)
        {
        }

        public virtual void OnSimulationStop(SmartComponent component)
        {
        }
    }
}
