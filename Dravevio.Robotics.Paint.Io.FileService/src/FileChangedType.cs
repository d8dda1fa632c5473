/*
 * Kinds of file change that FileChanged events report through ChangedEventArgs.
 */
namespace Dravevio.Robotics.Paint.Io.FileService
{
    public enum FileChangedType
    {
        Changed,
        Created,
        Deleted,
        Renamed,
        Unknown
    }
}
