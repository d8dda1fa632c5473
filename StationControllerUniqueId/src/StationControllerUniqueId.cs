/*
 * On load, adds one string property to the smart component for each IRC5 controller in the active
 * station, named after the controller and holding its unique id.
 */
using System;
using RSA = DRAVEVIO.Robotics.RobotStudio;
using RSS = DRAVEVIO.Robotics.RobotStudio.Stations;
namespace StationControllerUniqueId
{    
    public class StationControllerUniqueId: RSS.SmartComponentCodeBehind
    {
        override public void OnLoad(RSS.SmartComponent component)
        {            
            RSS.Station currentStation = RSA.Project.ActiveProject as RSS.Station;
            // The as-cast gives null when the active project is not a station, and then no
            // properties are added.
            if (currentStation == null) return;
            foreach (RSS.RsIrc5Controller controller in currentStation.Irc5Controllers)
            {
                RSS.DynamicProperty property = new RSS.DynamicProperty(controller.Name, "System.String");
                property.Value = controller.UniqueId;
                component.Properties.Add(property);
            }
        }
    }
}
