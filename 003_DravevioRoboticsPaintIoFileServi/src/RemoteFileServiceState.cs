namespace Dravevio.Robotics.Paint.Io.FileService
{
    /// <summary>
    /// Order is significant: State refreshes only values after WaitOnFileServiceProcess. Unkown is
    /// the fallback when a name fails to parse.
    /// </summary>
    public enum RemoteFileServiceState
    {
        Unkown,
        Error,
        WaitOnFileServiceProcess,
        NotPossibleToConnect,
        Connecting,
        WrongUsernameOrPassword,
        Offline,
        Online
    }
}
