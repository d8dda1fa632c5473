/*
 * Tests smart-component code-behind and XmlHelper against the host object model. Before each test,
 * BuildStation creates a fresh station and sets it as the active project. That station has one
 * controller with a unique id and a temporary system path, a task declaring wobjDoor, blue for
 * brush 2, and a robot whose flange carries a tool. Load reads a component from its XML file in
 * the test folder. Tests then call OnLoad or OnSimulationStart and OnSimulationStop, or set
 * properties and signals, and assert the resulting properties, graphics and attachments. The last
 * test writes a document with XmlHelper, parses it back from text, and checks the values read and
 * the defaults used.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using WorkobjectConnections;

namespace SmartComponentsTest
{
    /// <summary>
    /// Each test builds its own station in the host stand-in and loads the component from its
    /// definition file, as the host does.
    /// </summary>
    [TestClass]
    public class SmartComponentsTest
    {
        /// <summary>
        /// Rebuilt before each test; Project.ActiveProject and the spray-fan option are global, so
        /// each test sets them again instead of relying on order.
        /// </summary>
        Station _station;
        RsIrc5Controller _controller;
        Mechanism _robot;
        Mechanism _tool;

        [TestInitialize]
        public void BuildStation()
        {
            _station = new Station();
            // Components find the station through the active project; one test clears it, and the
            // next BuildStation restores it.
            Project.ActiveProject = _station;
            // A new temporary folder for each test keeps the mapping file written in one test away
            // from the others.
            _controller = new RsIrc5Controller { Name = "IRC5_1", UniqueId = "uid-1", SystemPath = Path.Combine(Path.GetTempPath(), "sc-" + Guid.NewGuid()) };
            _station.Irc5Controllers.Add(_controller);
            RsTask task = new RsTask { Parent = _controller };
            // Declared as wobjDoor in PaintModule, while the mapping file names WOBJDOOR in
            // paintmodule, so the match is expected to ignore case.
            task.DataDeclarations.Add(new RsWorkObject { Name = "wobjDoor", ModuleName = "PaintModule" });
            _controller.Tasks.Add(task);
            // Brush 2's colour, checked on the cone when brush 2 is signalled.
            _controller.BrushIndicatorColors[2] = Color.Blue;
            _robot = new Mechanism { Name = "Robot", MechanismType = MechanismType.Robot, Task = task };
            _robot.Flanges.Add(new Flange(_robot));
            _tool = new Mechanism { Name = "Gun", MechanismType = MechanismType.Tool };
            // The tool hangs on the robot's first flange; without tool data the fan is expected to
            // attach to that robot flange.
            _robot.GetFlanges()[0].Attach(_tool, true);
        }

        static SmartComponent Load(string name)
        {
            return SmartComponent.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".xml"));
        }

        [TestMethod]
        public void StationControllerUniqueId_OnLoad_AddsOneIdPropertyPerController()
        {
            // With two controllers, OnLoad adds one property for each, in station order, named by
            // controller with the unique id as its value.
            _station.Irc5Controllers.Add(new RsIrc5Controller { Name = "IRC5_2", UniqueId = "uid-2" });
            SmartComponent component = Load("StationControllerUniqueId");
            component.CodeBehind.OnLoad(component);
            CollectionAssert.AreEqual(new[] { "IRC5_1=uid-1", "IRC5_2=uid-2" }, component.Properties.Select(p => p.Name + "=" + p.Value).ToArray());

            // The component is loaded again because the first one already holds properties; with
            // no active project, OnLoad adds none.
            Project.ActiveProject = null;
            component = Load("StationControllerUniqueId");
            component.CodeBehind.OnLoad(component);
            Assert.AreEqual(0, component.Properties.Count);
        }

        [TestMethod]
        public void CameraToWobjUpdate_SimulationStop_ClearsThePose()
        {
            SmartComponent component = Load("CameraToWobjUpdate");
            foreach (DynamicProperty property in component.Properties)
                property.Value = 5.0;
            component.CodeBehind.OnSimulationStop(component);
            // Stop must reset every property from 5.0 to 0; the message lists the values that
            // remain.
            Assert.IsTrue(component.Properties.All(p => Convert.ToDouble(p.Value) == 0), string.Join(",", component.Properties.Select(p => p.Value)));
        }

        SmartComponent StartSprayFan(bool withToolData)
        {
            // With tool data, the fan attaches to something owned by the tool; without it, to the
            // robot.
            if (withToolData)
                _tool.ToolData.Add(new ToolDataInfo(_tool, Matrix4.Identity));
            // The brush table document, which the SprayFan property names by file name.
            _station.Documents.Add(new StationDocument(Path.Combine("station", "Table1.bt"), Encoding.ASCII.GetBytes("300,400,250\r\n500,600,200\r\n")));
            // Set on every start because the option is global and one test switches it off.
            Options.SetValue("RobotStudio", "Painting.Simulation.ShowSprayFan", true);
            SmartComponent fan = Load("SC_SprayFan");
            // The properties are set before OnSimulationStart, which reads them to attach and
            // build the cone.
            fan.Properties["SprayFan"].Value = "Table1.bt";
            fan.Properties["Mechanism"].Value = _tool;
            fan.CodeBehind.OnSimulationStart(fan);
            return fan;
        }

        static string Size(SmartComponent fan)
        {
            // Width, length and spray distance joined as numbers; 1 1 1 is the size after a reset.
            return string.Join(" ", new[] { "Width", "Length", "Spray Distance" }.Select(n => Convert.ToDouble(fan.Properties[n].Value)));
        }

        [TestMethod]
        public void SprayFan_BrushSignals_SizeAndColourTheCone_UntilStop()
        {
            SmartComponent fan = StartSprayFan(true);
            Assert.AreSame(_tool, _station.Attachments.Single(a => a.AttachmentChild == fan).AttachmentParent.Parent);

            fan.IOSignals["Brush"].Value = "2";
            Assert.AreEqual("250 300 200", Size(fan));
            Assert.AreEqual(Color.Blue, fan.GraphicComponents.OfType<Part>().Single().Bodies[0].Color);
            // Brush 901 leaves the size from brush 2 unchanged.
            fan.IOSignals["Brush"].Value = "901";
            Assert.AreEqual("250 300 200", Size(fan));
            // Brush 0 resets the size to 1 1 1 and the colour to light gray.
            fan.IOSignals["Brush"].Value = "0";
            Assert.AreEqual("1 1 1", Size(fan));
            Assert.AreEqual(Color.LightGray, fan.GraphicComponents.OfType<Part>().Single().Bodies[0].Color);

            fan.IOSignals["Brush"].Value = "1";
            // Stopping while brush 1 is active still resets the size, removes the cone and
            // detaches the fan.
            fan.CodeBehind.OnSimulationStop(fan);
            Assert.AreEqual("1 1 1", Size(fan));
            Assert.AreEqual(0, fan.GraphicComponents.Count);
            Assert.IsFalse(_station.Attachments.Any(a => a.AttachmentChild == fan));
        }

        [TestMethod]
        public void SprayFan_ToolWithoutToolData_AttachesToTheRobotFlange()
        {
            SmartComponent fan = StartSprayFan(false);
            Assert.AreSame(_robot, _station.Attachments.Single(a => a.AttachmentChild == fan).AttachmentParent.Parent);
            fan.CodeBehind.OnSimulationStop(fan);
            Assert.IsFalse(_station.Attachments.Any(a => a.AttachmentChild == fan));
        }

        [TestMethod]
        public void SprayFan_OptionOff_IgnoresBrushSignals()
        {
            SmartComponent fan = StartSprayFan(true);
            fan.CodeBehind.OnSimulationStop(fan);
            Options.SetValue("RobotStudio", "Painting.Simulation.ShowSprayFan", false);
            // Restarted with the option off, the fan neither attaches nor reacts to the brush
            // signal.
            fan.CodeBehind.OnSimulationStart(fan);
            fan.IOSignals["Brush"].Value = "2";
            Assert.AreEqual("1 1 1", Size(fan));
            Assert.IsFalse(_station.Attachments.Any(a => a.AttachmentChild == fan));
        }

        [TestMethod]
        public void WorkobjectConnections_ProgramNumber_SetsAndClearsMappedProperties()
        {
            string folder = Path.Combine(_controller.SystemPath, "HOME", "Paint");
            Directory.CreateDirectory(folder);
            // A component missing from the station is skipped, and the entries after it still count.
            File.WriteAllText(Path.Combine(folder, "SC_Workobject_Mapping.xml"),
                "<Programs><Program Name='Door' Number='1'><WorkObject Name='WOBJDOOR' Module='paintmodule'><SmartComponent Name='Missing' Property='Wobj'/>" +
                "<SmartComponent Name='Conveyor' Property='Wobj'/><SmartComponent Name='Conveyor/Tracker' Property='Wobj'/></WorkObject></Program>" +
                "<Program Name='Clear' Number='-1'><WorkObject Name='x' Module='y'><SmartComponent Name='Missing' Property='Wobj'/>" +
                "<SmartComponent Name='Conveyor/Tracker' Property='Wobj'/></WorkObject></Program></Programs>");
            // Tracker is nested in Conveyor, so the mapping reaches it by the path
            // Conveyor/Tracker; both expose a Wobj property typed as a work object.
            SmartComponent conveyor = new SmartComponent { Name = "Conveyor" };
            SmartComponent tracker = new SmartComponent { Name = "Tracker" };
            foreach (SmartComponent target in new[] { conveyor, tracker })
                target.Properties.Add(new DynamicProperty("Wobj", typeof(RsWorkObject).FullName));
            conveyor.GraphicComponents.Add(tracker);
            _station.GraphicComponents.Add(conveyor);
            SmartComponent component = Load("WorkobjectConnections");

            // An unknown controller id leaves every mapped property unset.
            component.Properties["Controller Id"].Value = "unknown";
            component.Properties["Program Number"].Value = "1";
            Assert.IsNull(tracker.Properties["Wobj"].Value);

            component.Properties["Controller Id"].Value = "uid-1";
            // Program 7 is not in the mapping, so nothing is set.
            component.Properties["Program Number"].Value = "7";
            Assert.IsNull(tracker.Properties["Wobj"].Value);
            // Program 1 sets both targets to the declaration object itself, not to a copy.
            component.Properties["Program Number"].Value = "1";
            RsDataDeclaration wobj = _controller.Tasks[0].DataDeclarations[0];
            Assert.AreSame(wobj, conveyor.Properties["Wobj"].Value);
            Assert.AreSame(wobj, tracker.Properties["Wobj"].Value);

            // Program -1 clears only Tracker, which is listed under it; Conveyor is not listed and
            // keeps its work object.
            component.Properties["Program Number"].Value = "-1";
            Assert.AreSame(wobj, conveyor.Properties["Wobj"].Value);
            Assert.IsNull(tracker.Properties["Wobj"].Value);
        }

        [TestMethod]
        public void XmlHelper_WrittenValuesReadBack_AndDefaultsCoverMissingOrBadText()
        {
            XmlDocument dom = new XmlDocument();
            XmlHelper.WriteDeclaration(dom);
            XmlElement root = XmlHelper.AddElement(dom, null, "Root");
            XmlHelper.AddAttribute(dom, root, "flag", true);
            XmlHelper.AddAttribute(dom, root, "count", 42);
            XmlHelper.AddAttribute(dom, root, "ratio", 0.25);
            XmlHelper.AddAttribute(dom, root, "bad", "abc");
            XmlHelper.AddElement(dom, root, "Speed", 1.5);
            XmlHelper.AddElement(dom, root, "Empty");
            Matrix4 matrix = new Matrix4(new Vector3(1, -2, 3.5), new Vector3(0.1, -0.2, 0.3));
            XmlHelper.AddAttributeMatrix4(dom, XmlHelper.AddElement(dom, root, "Frame"), matrix);

            XmlDocument read = new XmlDocument();
            // The document is parsed back from its text, so every read below goes through string
            // parsing.
            read.LoadXml(dom.OuterXml);
            XmlNode node = read.DocumentElement;
            Assert.IsTrue(XmlHelper.ReadAttributeBool(node, "flag"));
            Assert.AreEqual(42, XmlHelper.ReadAttributeInt(node, "count"));
            Assert.AreEqual(0.25, XmlHelper.ReadAttributeDouble(node, "ratio"));
            Assert.AreEqual(1.5, XmlHelper.ReadChildDouble(node, "Speed"));
            Assert.AreEqual(1.5, XmlHelper.ReadElementDouble(XmlHelper.FindChildNode(node, "Speed")));

            Assert.AreEqual(7, XmlHelper.ReadAttributeInt(node, "missing", 7));
            // Text that cannot be parsed falls back to the given default, as a missing attribute
            // does.
            Assert.AreEqual(7, XmlHelper.ReadAttributeInt(node, "bad", 7));
            Assert.AreEqual(8u, XmlHelper.ReadChildUint(node, "Missing", 8u));
            // Empty has no text, so the default is returned.
            Assert.AreEqual("none", XmlHelper.ReadChildString(node, "Empty", "none"));
            Assert.AreEqual(2.5, XmlHelper.ReadElementDouble(XmlHelper.FindChildNode(node, "Empty"), 2.5));
            // With no default, a missing attribute throws exactly Exception; ThrowsException would
            // fail on any subclass.
            Assert.ThrowsException<Exception>(() => XmlHelper.ReadAttributeString(node, "missing"));

            Matrix4 back = XmlHelper.ReadAttributeMatrix4((XmlElement)XmlHelper.FindChildNode(node, "Frame"));
            Vector3 t = back.Translation, r = back.EulerZYX;
            // Values are rounded to 12 decimals so floating-point error from the Euler ZYX round
            // trip does not fail the comparison.
            CollectionAssert.AreEqual(new[] { 1, -2, 3.5, 0.1, -0.2, 0.3 }, new[] { t.x, t.y, t.z, r.x, r.y, r.z }.Select(v => Math.Round(v, 12)).ToArray());
        }
    }
}
