/*
 * Process-wide static settings: a file service path, a process id, and the internal logger, a
 * ConsoleLogger until ConfigureLogger replaces it.
 */
namespace Dravevio.Robotics.Paint.Io.FileService
{
    public class Settings
    {
        public static string FileServicePath { get; set; }
        public static string ProcessId { get; set; }
        public static void ConfigureLogger(ILogger logger)
        {
            _logger = logger;
        }

        internal static ILogger _logger = new ConsoleLogger();
    }
}
