namespace Dravevio.Robotics.Paint.Io.FileServicesProcess
{
    /// <summary>
    /// The state of the service host, set as it starts and stops.
    /// </summary>
    public enum State
    {
        Stopped,
        Starting,
        Running,
        Stopping
    }
}
