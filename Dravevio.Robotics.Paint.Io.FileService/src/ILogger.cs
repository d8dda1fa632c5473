/*
 * Logging contract: error, info and warning messages each take text plus an argument array, and
 * exceptions are logged at debug level.
 */
using System;

namespace Dravevio.Robotics.Paint.Io.FileService
{
    public interface ILogger
    {
        void LogError(string text, params object[] args);
        void LogExceptionAsDebug(Exception ex);

        void LogInfo(string text, params object[] args);
        void LogWarning(string text, params object[] args);
    }
}
