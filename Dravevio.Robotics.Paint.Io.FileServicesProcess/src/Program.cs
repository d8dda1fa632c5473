using DRAVEVIO.Robotics.Paint.Logging;
using System;
using System.Threading;
using System.Diagnostics;
using Dravevio.Robotics.Paint.Io.FileServicesProcess.Info;
using Dravevio.Robotics.Paint.Io.FileServicesProcess.Properties;
using System.Timers;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace Dravevio.Robotics.Paint.Io.FileServicesProcess
{
  class Program
  {
    #region Console
    const int SW_HIDE = 0;
    const int SW_SHOW = 5;

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    static extern private bool AllocConsole();

    [DllImport("kernel32.dll")]
    static extern IntPtr GetConsoleWindow();

    [DllImport("user32.dll")]
    static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    public static void ShowConsoleWindow()
    {
      var handle = GetConsoleWindow();

      if (handle == IntPtr.Zero)
      {
        AllocConsole();
      }
      else
      {
        ShowWindow(handle, SW_SHOW);
      }
    }

    public static void HideConsoleWindow()
    {
      var handle = GetConsoleWindow();

      ShowWindow(handle, SW_HIDE);
    }
    #endregion

    /// <summary>
    /// With a debugger attached, the host runs on a background task until Enter is pressed.
    /// Otherwise StartService blocks until the service stops.
    /// </summary>
    static void Main(string[] args)
    {
      new ConsoleLogger();
      var isDebug = Debugger.IsAttached;
      if (isDebug)
        ShowConsoleWindow();
     
      
      //Add mutex to allow only one instance to run at a time
      bool mutexCreated;
      // The named mutex lets only one instance run per machine. A second start logs a message to
      // the console and exits.
      var mutex = new Mutex(true, "FileServiceProcess", out mutexCreated);
      if (!mutexCreated)
      {
        Console.WriteLine("process allready running createNew");
        return;
      }

      var serviceHoster = new ServiceHoster();

      if (isDebug)
      {
        Task.Factory.StartNew(() => serviceHoster.StartService());

        Console.ReadLine();
        serviceHoster.Stop();
        Console.WriteLine("App Done");
      }
      else
      {
        serviceHoster.StartService();
        Log.Msg(Log.Severity.INFO, "Main", "Client is done");
        // Controller.Current is disposed only on the non-debug path. The debug path calls
        // serviceHoster.Stop instead.
        Controller.Current.Dispose();
        // Allow time for logging to finish, so that log file doesn't get locked for some time after service stop.
        System.Threading.Thread.Sleep(100);
      }
      // Keeps the mutex alive to the end, so the single-instance guard holds while the service runs.
      GC.KeepAlive(mutex);
    }
  }
}
