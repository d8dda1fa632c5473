/*
 * Builds an in-memory station and makes it the active project before any smart component is
 * loaded. The station has two controllers sharing one system folder, a robot with a paint gun on
 * its flange, the brush table as a station document, and a Conveyor component that contains a
 * Tracker. Four smart components are then loaded from XML definitions beside the executable, and
 * each is added to the station. Their code-behind handlers are called directly. Show wraps each
 * step, snapshotting the properties as text before the step and printing the ones that differ
 * afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace RobotStudioHost
{
    /// <summary>
    /// Plays RobotStudio: builds a small station, loads each smart component from its definition
    /// file, drives it and prints the properties that change.
    /// Usage: RobotStudioHost.exe brushTableFile controllerSystemFolder
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string brushTable = Path.GetFullPath(args[0]);
            string systemFolder = Path.GetFullPath(args[1]);
            string here = AppDomain.CurrentDomain.BaseDirectory;

            Station station = new Station();
            // The station becomes the active project first, so components loaded later can reach
            // it through Project.ActiveProject.
            Project.ActiveProject = station;
            // The unique id is new on every run. WorkobjectConnections receives this controller's
            // id later through its "Controller Id" property.
            RsIrc5Controller controller = new RsIrc5Controller { Name = "IRC5_1", UniqueId = Guid.NewGuid().ToString(), SystemPath = systemFolder };
            station.Irc5Controllers.Add(controller);
            station.Irc5Controllers.Add(new RsIrc5Controller { Name = "IRC5_2", UniqueId = Guid.NewGuid().ToString(), SystemPath = systemFolder });
            RsTask task = new RsTask { Parent = controller };
            // Describe prints this declaration as "PaintModule/wobjDoor".
            task.DataDeclarations.Add(new RsWorkObject { Name = "wobjDoor", ModuleName = "PaintModule" });
            controller.Tasks.Add(task);
            // Only brushes 1 and 2 get indicator colours here. The loop below also tries 0 and
            // 901, which are given none.
            controller.BrushIndicatorColors[1] = Color.Red;
            controller.BrushIndicatorColors[2] = Color.Blue;

            Mechanism robot = new Mechanism { Name = "Robot", MechanismType = MechanismType.Robot, Task = task };
            robot.Flanges.Add(new Flange(robot));
            Mechanism tool = new Mechanism { Name = "PaintGun", MechanismType = MechanismType.Tool };
            tool.ToolData.Add(new ToolDataInfo(tool, new Matrix4(new Vector3(0, 0, 0.2), new Vector3())));
            station.GraphicComponents.Add(robot);
            station.GraphicComponents.Add(tool);
            // The flange added above makes GetFlanges()[0] valid. The tool must be attached before
            // SC_SprayFan is pointed at it.
            robot.GetFlanges()[0].Attach(tool, true);
            // The document keeps the brush table's full path and bytes, while SC_SprayFan's
            // "SprayFan" property is given only the file name.
            station.Documents.Add(new StationDocument(brushTable, File.ReadAllBytes(brushTable)));
            Options.SetValue("RobotStudio", "Painting.Simulation.ShowSprayFan", true);

            SmartComponent conveyor = new SmartComponent { Name = "Conveyor" };
            conveyor.Properties.Add(new DynamicProperty("WorkObject", typeof(RsWorkObject).FullName));
            SmartComponent tracker = new SmartComponent { Name = "Tracker" };
            tracker.Properties.Add(new DynamicProperty("WorkObject", typeof(RsWorkObject).FullName));
            // Tracker sits inside Conveyor, and both carry a WorkObject property typed by
            // RsWorkObject's full name.
            conveyor.GraphicComponents.Add(tracker);
            station.GraphicComponents.Add(conveyor);

            SmartComponent ids = Load(station, here, "StationControllerUniqueId");
            Show("StationControllerUniqueId: OnLoad", ids, () => ids.CodeBehind.OnLoad(ids));

            SmartComponent camera = Load(station, here, "CameraToWobjUpdate");
            // These values are set before simulation start so that the start handler sees them.
            camera.Properties["TransX"].Value = 12.5;
            camera.Properties["Q1"].Value = 1.0;
            Show("CameraToWobjUpdate: simulation start and stop", camera, () =>
            {
                camera.CodeBehind.OnSimulationStart(camera);
                camera.CodeBehind.OnSimulationStop(camera);
            });

            SmartComponent fan = Load(station, here, "SC_SprayFan");
            fan.Properties["SprayFan"].Value = Path.GetFileName(brushTable);
            fan.Properties["Mechanism"].Value = tool;
            // The start is run outside Show; its effect is checked through the station's
            // attachments instead. The check looks for an attachment whose child is the fan and
            // whose parent's Parent is the tool.
            fan.CodeBehind.OnSimulationStart(fan);
            Console.WriteLine("SprayFan: simulation start, attached to the tool: {0}",
                station.Attachments.Any(a => a.AttachmentChild == fan && a.AttachmentParent.Parent == tool));
            foreach (string brush in new[] { "0", "1", "901", "2" })
            {
                Show("SprayFan: brush " + brush, fan, () => fan.IOSignals["Brush"].Value = brush);
                // Reads the first body of any part inside the fan. FirstOrDefault gives null when
                // there is no part or body, which prints "none".
                Body cone = fan.GraphicComponents.OfType<Part>().SelectMany(p => p.Bodies).FirstOrDefault();
                Console.WriteLine("  cone colour: {0}", cone == null ? "none" : cone.Color.Name);
            }
            // A single simulation step runs between the brush changes and the stop.
            fan.CodeBehind.OnSimulationStep(fan, 0.1, 0.0);
            Show("SprayFan: simulation stop", fan, () => fan.CodeBehind.OnSimulationStop(fan));
            // After the stop, this shows whether the fan is still attached and how many parts
            // remain inside it.
            Console.WriteLine("  attached: {0}, cone parts: {1}", station.Attachments.Any(a => a.AttachmentChild == fan), fan.GraphicComponents.OfType<Part>().Count());

            SmartComponent connections = Load(station, here, "WorkobjectConnections");
            connections.Properties["Controller Id"].Value = controller.UniqueId;
            foreach (string program in new[] { "1", "-1", "7" })
            {
                // Show watches Conveyor, not the connections component. The next line reads
                // Tracker's value separately, since Show lists only Conveyor's own properties.
                Show("WorkobjectConnections: Program Number " + program, conveyor, () => connections.Properties["Program Number"].Value = program);
                Console.WriteLine("  Conveyor/Tracker WorkObject = {0}", Describe(tracker.Properties["WorkObject"].Value));
            }
        }

        static SmartComponent Load(Station station, string folder, string name)
        {
            // The definition is expected at folder/name.xml. The component joins the station
            // before any handler is called.
            SmartComponent component = SmartComponent.Load(Path.Combine(folder, name + ".xml"));
            station.GraphicComponents.Add(component);
            return component;
        }

        /// <summary>
        /// Runs the step and prints each property of the component whose value it changed.
        /// </summary>
        static void Show(string step, SmartComponent component, Action action)
        {
            // ToDictionary throws ArgumentException if two properties share a name.
            var before = component.Properties.ToDictionary(p => p.Name, p => Describe(p.Value));
            action();
            Console.WriteLine(step);
            foreach (DynamicProperty property in component.Properties)
            {
                string old;
                // A property added by the step has no snapshot entry and prints "(new)". A
                // property the step removed is not reported, because only the current properties
                // are walked.
                if (!before.TryGetValue(property.Name, out old) || old != Describe(property.Value))
                    Console.WriteLine("  {0}: {1} -> {2}", property.Name, old ?? "(new)", Describe(property.Value));
            }
        }

        static string Describe(object value)
        {
            RsDataDeclaration data = value as RsDataDeclaration;
            // Declarations print as ModuleName/Name and null as "null". Other values use the
            // invariant culture, so 12.5 prints "12.5" in every locale.
            return value == null ? "null" : data != null ? data.ModuleName + "/" + data.Name : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
