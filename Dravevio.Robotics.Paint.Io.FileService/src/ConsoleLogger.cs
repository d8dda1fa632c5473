/*
 * Writes every log level to standard output with no level prefix, so errors, warnings and info
 * look the same.
 */
using System;

namespace Dravevio.Robotics.Paint.Io.FileService
{
    internal class ConsoleLogger : ILogger
    {
        internal ConsoleLogger()
        {
        }

        public void LogExceptionAsDebug(Exception ex)
        {
            System.Console.WriteLine(ex.Message);
            System.Console.WriteLine(ex.StackTrace);
            // Recurses down the inner-exception chain, printing each message and stack trace from
            // the outermost exception inwards.
            if(ex.InnerException != null)
                LogExceptionAsDebug(ex.InnerException);
        }

        public void LogError(string text, params object[] args)
        {
            // text is a composite format string, so its placeholders must match args or WriteLine
            // throws FormatException.
            System.Console.WriteLine(text, args);
        }

        public void LogWarning(string text, params object[] args)
        {
            System.Console.WriteLine(text, args);
        }

        public void LogInfo(string text, params object[] args)
        {
            System.Console.WriteLine(text, args);
        }
    }
}
