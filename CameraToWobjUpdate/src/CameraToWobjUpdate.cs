/*
 * A smart component's code-behind whose only active behaviour clears seven numeric properties,
 * three translation values and four named Q1 to Q4, each time a simulation stops. The
 * property-change, step and start hooks do nothing.
 */
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.Math;
using System;
using System.Windows.Forms;

namespace CameraToWobjUpdate
{
    public class CameraToWobjUpdate : SmartComponentCodeBehind
    {
        public override void OnPropertyValueChanged(SmartComponent component, DynamicProperty changedProperty, Object oldValue)
        {
        }

        /// <summary>
        /// Assigns 0 by string key, so each name must match a property defined on the component.
        /// </summary>
        private void Reset(SmartComponent component)
        {
            // Reset property values
            component.Properties["TransX"].Value = 0;
            component.Properties["TransY"].Value = 0;
            component.Properties["TransZ"].Value = 0;
            component.Properties["Q1"].Value = 0;
            component.Properties["Q2"].Value = 0;
            component.Properties["Q3"].Value = 0;
            component.Properties["Q4"].Value = 0;
        }

        public override void OnSimulationStep(SmartComponent component, double simulationTime, double previousTime)
        {
        }

        public override void OnSimulationStart(SmartComponent component)
        {
        }

        public override void OnSimulationStop(SmartComponent component)
        {
            // Clearing on stop means values left from one run are not carried into the next.
            Reset(component);
        }

    }
}
