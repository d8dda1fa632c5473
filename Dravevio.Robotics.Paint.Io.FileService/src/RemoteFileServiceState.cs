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
        Online,
        // The service's FileServiceState names, so that a state parsed by name gets the client
        // state of the same meaning.
        Creating = Connecting,
        Initialize = Connecting,
        Ready = Online,
        IsOnline = Online,
        WrongUserNameOrPassword = WrongUsernameOrPassword,
        FtpConnectionError = NotPossibleToConnect,
        NotConnected = Offline,
        NotOnline = Offline
    }
}
