/*
 * During simulation, a spray fan is shown as a cone on a robot tool, sized by an IO signal. Start,
 * or the first step that finds no registered data, reads the painting option and loads
 * comma-separated brush rows from a station document named by the SprayFan property. It then
 * attaches the component to the tool's first tool data or to the robot's first flange and stores a
 * SprayFanData in the shared SprayFanManager. Each signal change picks one row, and RebuildCone
 * swaps the component's Part graphics for a new cone. Stop restores the frame, detaches the
 * component, removes the parts and unregisters the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Drawing;

using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.Math;

using RWS = DRAVEVIO.Robotics.RobotStudio.Stations;

namespace SC_SprayFan
{
    public class SprayFan : SmartComponentCodeBehind
    {
        /// <summary>
        /// This is set only when registration runs. While it is false, signal changes draw nothing
        /// and registration stops before storing any data.
        /// </summary>
        bool showSprayFan = false;
        public override void OnPropertyValueChanged(SmartComponent component, DynamicProperty changedProperty, object oldValue)
        {
        }

        public override void OnIOSignalValueChanged(SmartComponent component, IOSignal changedSignal)
        {
            if (showSprayFan)
            {
                double radX = 1.0;
                double radY = 1.0;
                double height = 1.0;
                Color clr = Color.LightGray;

                // A signal value of 901 returns before any lookup and leaves the current cone
                // unchanged.
                if (changedSignal.Value.ToString().Equals("901"))
                    return;

                SprayFanData data = SprayFanManager.Instance.GetSprayFanData(component.UniqueId);
                if (data == null)
                    return;

                try
                {
                    // Zero sizes are raised to 1 by RebuildCone, so value 0 yields the smallest
                    // cone rather than no cone.
                    if (changedSignal.Value.ToString().Equals("0"))
                    {
                        height = radX = radY = 0.0;
                    }
                    else
                    {
                        if (data.BrushValues != null)
                        {
                            // Skip(n - 1) followed by the break reads only row n, counting from 1:
                            // value 3 skips two rows and uses the third. If fewer rows exist, the
                            // body never runs and the defaults 1, 1, 1 with light gray are used.
                            foreach (var element in data.BrushValues.Skip(Convert.ToInt32(changedSignal.Value) - 1))
                            {
                                // A row with more than one field is read as width, length, height;
                                // the third field has any trailing carriage return cut off. A row
                                // with exactly two fields keeps the default height.
                                if (element.Count > 1)
                                {
                                    //takes half of the value
                                    radX = Convert.ToDouble(element[0]) / 2;
                                    // For example, the row 400,200,300 gives radX 200, radY 100
                                    // and height 300.
                                    radY = Convert.ToDouble(element[1]) / 2;
                                    if (element.Count > 2)
                                        height = Convert.ToDouble(element[2].Split('\r')[0]);
                                    // The colour is indexed by the raw signal value, not by the
                                    // row's position.
                                    clr = data.ColorCollection[Convert.ToInt32(changedSignal.Value)];
                                }
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {

                }

                // A failed conversion is swallowed, so the cone is still rebuilt with whatever was
                // set before the failure, such as radX from a valid first field with the default
                // radY.
                RebuildCone(radX, radY, height, clr, component,data);
            }
            
        }
       
        /// <summary>
        /// If start did not register the component, this retries on every step for as long as the
        /// option is off or no tool or robot can be found.
        /// </summary>
        public override void OnSimulationStep(SmartComponent component, double simulationTime, double previousTime)
        {
            SprayFanData data = SprayFanManager.Instance.GetSprayFanData(component.UniqueId);
            if (data == null)
            {
                CreateSprayFanInfoData(component);
            }
        }
        
        /// <summary>
        /// Sizes are in the units of the Width, Length and Spray Distance properties and are
        /// divided by 1000 before reaching geometry and offsets. Any value not above zero, NaN
        /// included, becomes 1.
        /// </summary>
        protected void RebuildCone(double radiusX, double radiusY, double height, Color color,SmartComponent component, SprayFanData data)
        {
            if (data == null)
                return;
            if (!(radiusX > 0.0))
                radiusX = 1.0;
            if (!(radiusY > 0.0))
                radiusY = 1.0;
            if (!(height > 0.0))
                height = 1.0;

            double sprayDistance = Convert.ToDouble( component.Properties["Spray Distance"].Value);
            // The offset used here is the height the previous rebuild stored in Spray Distance,
            // the same offset its final ApplyLocal applied.
            SprayFanManager.Instance.ApplyLocal(component, new Vector3(0.0, 0.0, sprayDistance / 1000.0), new Vector3(Math.PI, 0.0, 0.0));
          
            Body cone = Body.CreateSolidCone(Matrix4.Identity, radiusX / 1000.0, radiusY / 1000.0, height / 1000.0);
            cone.Name = "Cone Body";
            Part part = new Part(true) { Name = "Cone" };
            cone.Color = color;
            part.Bodies.Add(cone);
            List <Part> conePartCollection = new List<Part>(2);
            // The parts are collected first so the collection is not changed while it is being
            // enumerated. Every Part is removed, not only an earlier cone.
            foreach (var graphObj in component.GraphicComponents)
            {
                if (!(graphObj is Part))
                {
                    continue;
                }
                conePartCollection.Add(graphObj as Part);
            }
            for (int i = 0; i < conePartCollection.Count; i++)
            {
                component.GraphicComponents.Remove(conePartCollection[i]);
            }
            
            // The next rebuild's first ApplyLocal reads this stored height back.
            component.Properties["Spray Distance"].Value = height;
            component.Properties["Width"].Value = radiusX;
            component.Properties["Length"].Value = radiusY;
            component.GraphicComponents.Add(part);
            // ApplyLocal keeps child graphics at their world pose, so the cone added just above
            // stays where it is while the component frame moves.
            SprayFanManager.Instance.ApplyLocal(component, new Vector3(0.0, 0.0, height / 1000.0), new Vector3(Math.PI, 0.0, 0.0));
            
            // The component is reattached to the same target chosen at registration: the tool data
            // if it was used then, otherwise the robot's first flange.
            if (data.AttachedToToolDataInfo)
            {
                ToolDataInfo toolDataInfo = SprayFanManager.Instance.GetSelectedToolDataInfo(data.ToolMechanism);
                if (toolDataInfo.ToolComponent != null)
                {
                    toolDataInfo.Detach(component);
                    toolDataInfo.Attach(component, true);
                    data.AttachedToToolDataInfo = true;
                }
            }
            else
            {
                if (data.RobotMechanism == null)
                    return;
                data.RobotMechanism.GetFlanges()[0].Detach(component);
                data.RobotMechanism.GetFlanges()[0].Attach(component, true);
                data.AttachedToToolDataInfo = false;
            }
        }
        public override void OnSimulationStart(SmartComponent component)
        {
            CreateSprayFanInfoData(component);
        }

        /// <summary>
        /// This registers the component for the current simulation. It returns without storing
        /// anything when the option is off or no tool component or robot is found.
        /// </summary>
        private void CreateSprayFanInfoData(SmartComponent component)
        {
            var showSprayFanObj = DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Painting.Simulation.ShowSprayFan");
            
            // If the option is missing, the previous value of the field is kept.
            if(showSprayFanObj!=null)
            {
                showSprayFan = (bool)showSprayFanObj;
            
            }
            
            if (!showSprayFan)
                return;
            SprayFanManager.Instance.Initialize();
            var brushValues = default(IEnumerable<List<string>>);
            var tempPath = Path.GetTempPath();
            var sprayFan = component.Properties["SprayFan"].Value.ToString();
            if (!string.IsNullOrEmpty(sprayFan))
            {

                // The document is matched by file name only, compared case-sensitively with the
                // property value.
                var sprayFanDoc = DRAVEVIO.Robotics.RobotStudio.Stations.Station.ActiveStation.Documents.FirstOrDefault(projectDoc =>
                {
                    string fileName = Path.GetFileName(projectDoc.Name);
                    return fileName != null && fileName.Equals(sprayFan);
                });

                if (sprayFanDoc != null)
                {
                    // A fresh name in the temp folder, so no file already there is read or deleted.
                    string path = Path.Combine(tempPath,Path.GetRandomFileName());
                    if(!File.Exists(path))
                    File.WriteAllBytes(path, sprayFanDoc.GetData());
                    // All lines are read before the file is deleted. The deferred Select runs over
                    // this array and never touches the file, but it re-splits the rows on each
                    // enumeration.
                    string[] lines = File.ReadAllText(path).Split('\n');

                    brushValues = lines.Select(line => line.Split(',').ToList());
                    File.Delete(path);
                }
            }
            Mechanism toolMechanism = component.Properties["Mechanism"].Value as Mechanism;
            Mechanism robotMechanism = SprayFanManager.Instance.GetRobotMechanism(toolMechanism);
            // Without a robot on an IRC5 controller the colour collection is null.
            var robotSystem = robotMechanism?.Task.Parent as RsIrc5Controller;
            var colorCollection = robotSystem?.BrushIndicatorColors;
            // A zero offset with a pi rotation flips the component frame. Stop applies the same
            // call.
            SprayFanManager.Instance.ApplyLocal(component, new Vector3(0.0, 0.0, 0.0), new Vector3(Math.PI, 0.0, 0.0));
           
            var toolDataInfo = SprayFanManager.Instance.GetSelectedToolDataInfo(toolMechanism);
            bool attached;
            // A tool component from the first tool data takes precedence over the flange. The flag
            // records which target was used so rebuild and stop use the same one.
            if (toolDataInfo.ToolComponent != null)
            {
                toolDataInfo.Attach(component, true);
                attached = true;
            }
            else
            {
                if (robotMechanism == null)
                    return;
                robotMechanism.GetFlanges()[0].Attach(component, true);
                attached = false;
            }
            
            SprayFanData sprayFanInfo = new SprayFanData()
            {
                AttachedToToolDataInfo=attached,
                ToolMechanism=toolMechanism,
                BrushValues = brushValues,
                ColorCollection=colorCollection,
                ComponentId=component.UniqueId,
                RobotMechanism=robotMechanism
            };

            SprayFanManager.Instance.SprayFanInfo.Add(sprayFanInfo);
           
        }        


        /// <summary>
        /// The state is undone in reverse order. If there is no tool component and no robot, this
        /// returns early and the data stays registered.
        /// </summary>
        public override void OnSimulationStop(SmartComponent component)
        {
            SprayFanData data = SprayFanManager.Instance.GetSprayFanData(component.UniqueId);
            if (data == null)
                return;

            SprayFanManager.Instance.ApplyLocal(component, new Vector3(0.0, 0.0, 0.0), new Vector3(Math.PI, 0.0, 0.0));

            ToolDataInfo toolDataInfo = SprayFanManager.Instance.GetSelectedToolDataInfo(data.ToolMechanism);

            if (toolDataInfo.ToolComponent != null)
            {
                // When a tool component exists but the component was attached to the flange,
                // nothing is detached here.
                if (data.AttachedToToolDataInfo)
                    toolDataInfo.Detach(component);
            }
            else
            {
                if (data.RobotMechanism == null)
                    return;
                data.RobotMechanism.GetFlanges()[0].Detach(component);
                data.AttachedToToolDataInfo = false;
            }

            List<Part> conePartCollection = new List<Part>(2);
            foreach (var graphObj in component.GraphicComponents)
            {
                if (!(graphObj is Part))
                {
                    continue;
                }
                conePartCollection.Add(graphObj as Part);
            }
            for (int i = 0; i < conePartCollection.Count; i++)
            {
                component.GraphicComponents.Remove(conePartCollection[i]);
            }

            // The sizes are reset to 1 so the next run starts from a known spray distance.
            component.Properties["Spray Distance"].Value = 1;
            component.Properties["Width"].Value = 1;
            component.Properties["Length"].Value = 1;
            // Removing the last entry discards the manager instance.
            SprayFanManager.Instance.DeInitialize(data);
        }
    }
}
