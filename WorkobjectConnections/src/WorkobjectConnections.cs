/*
 * Smart component behaviour that reacts to its Program Number property by assigning workobjects
 * from a controller to properties of other station components, as the mapping file lists for that
 * number. The controller is found through the component's Controller Id property. The mapping is
 * read by Helper.ReadProgramInfo, and each slash-separated target name is resolved with the Helper
 * lookups. The value -1 instead clears every target listed under program -1. Exceptions are
 * swallowed, so assignments already made stay in place and the rest are dropped.
 */
using DRAVEVIO.Robotics.RobotStudio.Stations;

using System;
using System.Collections.Generic;
using System.Linq;

namespace WorkobjectConnections
{
    public class WorkobjectConnections : SmartComponentCodeBehind
    {
        /// <summary>
        /// The program number that triggers clearing. ResetSmartComponent also uses it as the
        /// Number to look up in the mapping file, so the file needs a Program entry numbered -1
        /// that lists the properties to clear.
        /// </summary>
        private const string Reset = "-1";
        public override void OnPropertyValueChanged(SmartComponent component, DRAVEVIO.Robotics.RobotStudio.Stations.DynamicProperty changedProperty, object oldValue)
        {
            try
            {
                Station station = Station.ActiveStation;
                // Changes to any other property are ignored.
                if (changedProperty.Name.Equals("Program Number"))
                {
                    if (string.IsNullOrEmpty(changedProperty.Value.ToString()))
                        return;
                    if (changedProperty.Value.ToString().Equals(Reset))
                    {
                        ResetSmartComponent(component);
                        return;
                    }
                    RsIrc5Controller controller = GetController(component);
                    if (controller == null)
                        return;
                    ProgramInfo info = Helper.ReadProgramInfo(changedProperty.Value.ToString(), controller);
                    if (info == null)
                        return;
                    foreach (WorkobjectInfo wobjInfo in info.WorkobjectInfo)
                    {
                        RsWorkObject wobj = Helper.GetWorkObject(controller, wobjInfo.ModuleName, wobjInfo.Name);
                        // A workobject not declared in the controller's first task skips all of
                        // its smart component entries.
                        if (wobj != null)
                        {
                            foreach (SmartComponentInfo scInfo in wobjInfo.SmartComponentInfo)
                            {
                                // A name such as Cell/Gun is a path: the first part is a top-level
                                // station component and the rest are resolved below it. With a
                                // single part, the top-level component itself must be the smart
                                // component.
                                List<string> names = scInfo.Name.Split(new char[] { '/' }).ToList();
                                GraphicComponent gcomp = Helper.GetGcFromStation(names[0], station.GraphicComponents.ToList());
                                // A missing top-level name skips this entry only; the remaining
                                // mappings are still applied.
                                if (gcomp == null)
                                    continue;
                                SmartComponent connectedComponent = (names.Count == 1 ? gcomp : Helper.GetScFromStation(names, gcomp.ChildInstances.ToList())) as SmartComponent;
                                // A component without the listed property is skipped like a
                                // missing one.
                                if (connectedComponent != null && connectedComponent.Properties.Contains(scInfo.Property))
                                {
                                    // The property receives the RsWorkObject declaration object
                                    // itself.
                                    connectedComponent.Properties[scInfo.Property].Value = wobj;
                                }
                            }
                        }
                    }
                }

            }
            catch
            { 
            }
        }

        /// <summary>
        /// Unlike linking, the workobjects in the -1 entry are not looked up in the controller;
        /// only their smart component lists are used, and each listed property is set to null.
        /// </summary>
        private void ResetSmartComponent(SmartComponent component)
        {
            try
            {
                Station station = Station.ActiveStation;
                RsIrc5Controller controller = GetController(component);
                if (controller == null)
                    return;
                ProgramInfo info = Helper.ReadProgramInfo(Reset, controller);
                if (info == null)
                    return;
                foreach (WorkobjectInfo wobjInfo in info.WorkobjectInfo)
                {
                    foreach (SmartComponentInfo scInfo in wobjInfo.SmartComponentInfo)
                    {
                        List<string> names = scInfo.Name.Split(new char[] { '/' }).ToList();
                        GraphicComponent gcomp = Helper.GetGcFromStation(names[0], station.GraphicComponents.ToList());
                        // As when linking, a missing top-level component or property skips that
                        // entry only, and the rest are still cleared.
                        if (gcomp == null)
                            continue;
                        SmartComponent connectedComponent = (names.Count == 1 ? gcomp : Helper.GetScFromStation(names, gcomp.ChildInstances.ToList())) as SmartComponent;
                        if (connectedComponent != null && connectedComponent.Properties.Contains(scInfo.Property))
                        {
                            connectedComponent.Properties[scInfo.Property].Value = null;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private RsIrc5Controller GetController(SmartComponent component)
        {
            Station station = Station.ActiveStation;
            // A null property value makes ToString throw; both callers run this inside their try
            // blocks, so that ends the handler without effect. The id is then matched exactly
            // against each controller's UniqueId.
            string controllerId = component.Properties["Controller Id"].Value.ToString();
            if (string.IsNullOrEmpty(controllerId))
            {
                return null;
            }
            return station.Irc5Controllers.FirstOrDefault(controller => controller.UniqueId.Equals(controllerId)) as RsIrc5Controller;
        }
    }



}
