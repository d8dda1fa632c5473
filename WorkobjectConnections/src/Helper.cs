/*
 * Reads a program's mapping of workobjects to smart component properties from an XML file in the
 * controller's system folder, and resolves the names it lists against the active station and the
 * controller. ReadProgramInfo builds a ProgramInfo tree for one program number. The lookup methods
 * turn a target name into a component and a module-qualified workobject name into an RsWorkObject
 * declaration. Each lookup returns null when nothing matches.
 */
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace WorkobjectConnections
{
    public class Helper
    {
        /// <summary>
        /// Expects a root element Programs holding Program elements with Name and Number
        /// attributes; each contains WorkObject elements (Name, Module), which in turn contain
        /// SmartComponent elements (Name, Property). Only the first Program whose Number equals the
        /// argument exactly, case included, is returned. A missing file, no match or any exception
        /// while reading yields null.
        /// </summary>
        public static ProgramInfo ReadProgramInfo(string number, RsIrc5Controller irc5Controller)
        {
            try
            {
                string path = Path.Combine(irc5Controller.SystemPath, "HOME", "Paint", "SC_Workobject_Mapping.xml");
                if (File.Exists(path))
                {
                    XmlDocument doc = new XmlDocument();
                    // Clearing the resolver keeps Load from fetching any external DTD or entity
                    // that the file references.
                    doc.XmlResolver = null;
                    doc.Load(path);
                    XmlNodeList nodes = doc.SelectNodes("Programs");
                    if (nodes != null)
                    {
                        foreach (XmlNode node in XmlHelper.FindChildNodes(nodes.Item(0), "Program"))
                        {
                            string name = XmlHelper.ReadAttributeString(node, "Name");
                            string num = XmlHelper.ReadAttributeString(node, "Number");
                            if (num.Equals(number))
                            {
                                ProgramInfo programInfo = new ProgramInfo() { Name = name, Number = num };
                                foreach (XmlNode wobjNode in XmlHelper.FindChildNodes(node, "WorkObject"))
                                {
                                    string wobjName = XmlHelper.ReadAttributeString(wobjNode, "Name");
                                    string wobjModule = XmlHelper.ReadAttributeString(wobjNode, "Module");
                                    WorkobjectInfo wobjInfo = new WorkobjectInfo() { Name = wobjName, ModuleName = wobjModule };
                                    programInfo.WorkobjectInfo.Add(wobjInfo);
                                    foreach (XmlNode scNode in XmlHelper.FindChildNodes(wobjNode, "SmartComponent"))
                                    {
                                        string scName = XmlHelper.ReadAttributeString(scNode, "Name");
                                        string scProp = XmlHelper.ReadAttributeString(scNode, "Property");
                                        SmartComponentInfo scInfo = new SmartComponentInfo()
                                        {
                                            Name = scName,
                                            Property = scProp
                                        };
                                        wobjInfo.SmartComponentInfo.Add(scInfo);
                                    }
                                }
                                return programInfo;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Matches by exact name within the given list only, not its children, and passes over
        /// same-named components that are not smart components; the active station is checked but
        /// not otherwise used.
        /// </summary>
        public static SmartComponent GetScFromStation(string name,  List<GraphicComponent> graphicComponentCollection)
        {
            if (Station.ActiveStation == null)
                return null;

            foreach (var gcomp in graphicComponentCollection)
            {
                if (gcomp.Name == name && gcomp is SmartComponent)
                {
                    return gcomp as SmartComponent;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks a name path: after each hit, the next name is searched among that component's
        /// child instances. A miss sets the result to null but leaves the list unchanged, so the
        /// next name is searched at the same level, and the result is whatever the last name's
        /// lookup gives. For example, with names A, B, C and A's children as the list: A is not
        /// found there, B is found, and C is returned from B's children.
        /// </summary>
        public static SmartComponent GetScFromStation(List<string> names, List<GraphicComponent> graphicComponentCollection)
        {
            Station station = Station.ActiveStation;
            SmartComponent foundSc = null;
            if (station == null)
                return null;
            foreach (String name in names)
            {
                foundSc = GetScFromStation(name, graphicComponentCollection);
                if (foundSc != null)
                    graphicComponentCollection = foundSc.ChildInstances.ToList();
            }
            return foundSc;
        }


        public static GraphicComponent GetGcFromStation(string name, List<GraphicComponent> graphicComponentCollection)
        {
            if (Station.ActiveStation != null)
            {
                return graphicComponentCollection.FirstOrDefault(gc => gc.Name == name);
            }
            return null;
        }

        public static RsWorkObject GetWorkObject(RsIrc5Controller controller, string moduleName, string wobjName)
        {
            // Searches only the first task's data declarations and compares both the workobject
            // name and the module name ignoring case; the result is null when no declaration
            // matches.
            return controller.Tasks[0].FindDataDeclarationsByType(typeof(RsWorkObject))
                .ToList()
                .FirstOrDefault(wobj => wobj.Name.Equals(wobjName, StringComparison.InvariantCultureIgnoreCase)
                && wobj.ModuleName.Equals(moduleName, StringComparison.InvariantCultureIgnoreCase)) as RsWorkObject;
        }

    }
}
