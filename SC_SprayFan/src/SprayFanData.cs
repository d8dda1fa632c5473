/*
 * SprayFanData holds the per-component state that registration stores and that signal, rebuild and
 * stop read back through the manager.
 */
using System.Collections.Generic;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace SC_SprayFan
{
    public class SprayFanData
    {     
        public bool AttachedToToolDataInfo { get; set; }
        
        /// <summary>
        /// Each entry is one text row already split on commas.
        /// </summary>
        public IEnumerable<List<string>> BrushValues { get; set; }
     
        public Mechanism RobotMechanism { get; set; }

        public Mechanism ToolMechanism { get; set; }

        public BrushColorCollection ColorCollection { get; set; }

        /// <summary>
        /// This matches component.UniqueId when looking up the entry.
        /// </summary>
        public string ComponentId { get; set; }
    }
}
