/*
 * SprayFanManager is a lazily created shared instance. It keeps the list of per-component spray
 * fan data and provides helpers to move a component frame and find the tool's robot and tool data.
 * Initialize must run before entries are added. DeInitialize removes an entry and drops the whole
 * instance once the list is empty, so the next access starts fresh with a null list.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SC_SprayFan
{
    public class SprayFanManager
    {
        private static SprayFanManager _instance;
        
        /// <summary>
        /// The instance is created on first access and recreated after DeInitialize has cleared it.
        /// </summary>
        public static SprayFanManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SprayFanManager();
                }
                return _instance;
            }
        }
        public List<SprayFanData> SprayFanInfo { get; set; }
        public void Initialize()
        {
            // An existing list is kept, so several components can share it within one simulation.
            if (SprayFanInfo == null)
                SprayFanInfo = new List<SprayFanData>();
        }
        
        public void DeInitialize(SprayFanData data)
        {         
            SprayFanInfo.Remove(data);
            if (SprayFanInfo.Count == 0)
            {
                // After this, Instance builds a new manager whose list stays null until Initialize
                // runs.
                _instance = null;
                SprayFanInfo = null;
            }
        }
        /// <summary>
        /// This is a linear search by component id. It returns null when the list has not been
        /// created, when the id is empty, when no entry matches, or if enumeration throws.
        /// </summary>
        public SprayFanData GetSprayFanData(string id)
        {
            if (SprayFanInfo == null)
                return null;
            if (string.IsNullOrEmpty(id))
                return null;

            try
            {
                foreach (var data in SprayFanInfo)
                {
                    if(data!=null && data.ComponentId!=null && data.ComponentId.Equals(id))
                    return data;
                }
                return null;
            }
            catch
            {
                return null; 
            }
        }
        /// <summary>
        /// The new global frame is the old one multiplied by a local offset and an EulerZYX
        /// rotation. It is applied as one undo step, and any exception rolls the step back.
        /// </summary>
        public void ApplyLocal(GraphicComponent part, Vector3 position, Vector3 orientation)
        {
            UndoContext.BeginUndoStep();
            try
            {                                                
                if (part != null)
                {
                    Matrix4 oldTrans = part.Transform.GlobalMatrix;                                       
                    
                    Transform oldt = part.Transform;

                    Matrix4 transform = Matrix4.Identity;
                    transform.Translation = position;
                    transform.EulerZYX = orientation;

                    // Because the offset is multiplied on the right, it is expressed in the
                    // component's current axes, not in world axes.
                    part.Transform.GlobalMatrix = oldt == null ? transform : oldt.GlobalMatrix * transform;

                    Matrix4 adjMatrix = part.Transform.GlobalMatrix;
                    adjMatrix.InvertRigid();
                    // deltaMatrix equals the inverse of the new frame times the old one. Prefixing
                    // it to each child's local matrix gives new × delta × local = old × local, so
                    // every child keeps its world pose.
                    Matrix4 deltaMatrix = adjMatrix * oldTrans;
                                                                
                    SmartComponent sc = part as SmartComponent;
                    if (sc != null)
                    {
                        foreach (var graphicComponent in sc.GraphicComponents)
                        {
                            graphicComponent.Transform.Matrix = deltaMatrix * graphicComponent.Transform.Matrix;
                        }
                    }
                    
                }
            }
            catch (Exception)
            {
                UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
            }
            finally
            {
                UndoContext.EndUndoStep();
            }
        }

        /// <summary>
        /// This returns the robot only when a tool mechanism's attachment parent belongs to a robot
        /// mechanism. In every other case it returns null.
        /// </summary>
        public Mechanism GetRobotMechanism(Mechanism mech)
        {
            if (mech != null && mech.MechanismType == MechanismType.Tool)
            {
                var attachment = GetAttachmentAsChild(mech);
                var robotMech = attachment?.AttachmentParent?.Parent as Mechanism;
                if (robotMech != null && robotMech.MechanismType == MechanismType.Robot)
                {
                    return robotMech;
                }
            }
            return null;
        }

        public Attachment GetAttachmentAsChild(IAttachableChild child)
        {
            // This scans every attachment in the active station and returns the first one whose
            // child is the given object.
            Station curStation = Station.ActiveStation;
            foreach (var att in curStation.Attachments)
            {
                if (att.AttachmentChild == child)
                {
                    return att;
                }
            }
            return null;
        }

        /// <summary>
        /// This returns the first tool data of the mechanism. For a null mechanism or an empty
        /// array it returns the type's default value.
        /// </summary>
        public ToolDataInfo GetSelectedToolDataInfo(Mechanism toolMechanism)
        {
            if (toolMechanism != null)
            {
                ToolDataInfo[] toolDataInfos = toolMechanism.GetToolDataInfo();
                if (toolDataInfos.Any())
                {
                    return toolDataInfos[0];
                }
            }
            return default(ToolDataInfo);
        }
    }
}
