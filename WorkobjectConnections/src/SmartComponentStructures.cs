/*
 * Plain data tree filled from the mapping file: a program holds its workobjects, and each
 * workobject holds the smart component properties it is assigned to. The constructors start both
 * lists empty, so callers can add entries right away.
 */
using System.Collections.Generic;

namespace WorkobjectConnections
{
    public class ProgramInfo
    {
        public string Name { get; set; }
        public string Number { get; set; }
        public List<WorkobjectInfo> WorkobjectInfo { get; set; }

        public ProgramInfo()
        {
            WorkobjectInfo = new List<WorkobjectInfo>();
        }
    }

    public class SmartComponentInfo
    {
        public string Name { get; set; }
        public string Property { get; set; }
    }

    public class WorkobjectInfo
    {
        public string Name { get; set; }
        public string ModuleName { get; set; }
        public List<SmartComponentInfo> SmartComponentInfo { get; set; }

        public WorkobjectInfo()
        {
            SmartComponentInfo = new List<SmartComponentInfo>();
        }
    }
}
