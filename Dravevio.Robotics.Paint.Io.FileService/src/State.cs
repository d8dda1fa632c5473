namespace Dravevio.Robotics.Paint.Io.FileService
{
    /// <summary>
    /// The client's view of the file service process.
    /// </summary>
    internal enum State
    {
        NeedRestart,
        Connected,
        Error
    }
}
