// Stand-in for the RobotStudio host program (DRAVEVIO.Robotics.RobotStudio): the active project,
// the options store and the undo context that the smart components call. It holds state only; the
// host's part (examples/RobotStudioHost) fills it.
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio
{
    public class Project
    {
        /// <summary>
        /// Set by the host; a Station when a station is open.
        /// </summary>
        public static Project ActiveProject { get; set; }
    }

    public static class Options
    {
        static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// Null when the option was never set.
        /// </summary>
        public static object GetValue(string category, string name)
        {
            object value;
            return _values.TryGetValue(category + "/" + name, out value) ? value : null;
        }

        public static void SetValue(string category, string name, object value)
        {
            _values[category + "/" + name] = value;
        }
    }

    public enum CancelUndoStepType
    {
        Rollback
    }

    /// <summary>
    /// The host keeps no undo history.
    /// </summary>
    public static class UndoContext
    {
        public static void BeginUndoStep()
        {
        }

        public static void CancelUndoStep(CancelUndoStepType type)
        {
        }

        public static void EndUndoStep()
        {
        }
    }
}
