using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Dravevio.Robotics.Paint.Io.FileService;

namespace FileServiceClient
{
    /// <summary>
    /// Serves a folder as the controller at 127.0.0.1 (or uses an FTP server already there) and
    /// works on it through the file-service client library only.
    /// Usage: FileServiceClient.exe servedFolder rapidProgramFile
    /// </summary>
    class Program
    {
        const string Ip = "127.0.0.1";

        static void Main(string[] args)
        {
            string here = AppDomain.CurrentDomain.BaseDirectory;
            string served = Path.GetFullPath(args[0]);
            Settings.FileServicePath = Path.Combine(here, "FileServicesProcess.exe");
            Settings.ConfigureLogger(new QuietLogger());
            Process ftp = null;
            try
            {
                // A successful connection means an FTP server is already listening. A
                // SocketException, when nothing listens, makes the example start its own ftpdmin
                // instead.
                new TcpClient(Ip, 21).Close();
                Console.WriteLine("Using the FTP server already on {0}", Ip);
            }
            catch (SocketException)
            {
                // The served path is quoted so that a folder with spaces stays one argument.
                ftp = Process.Start(new ProcessStartInfo(Path.Combine(here, "ftpdmin.exe"), "-ha " + Ip + " \"" + served + "\"") { UseShellExecute = false });
                // The one-second pause gives the new server time to start listening before Run
                // connects. Nothing checks that it is actually ready.
                System.Threading.Thread.Sleep(1000);
            }
            try
            {
                Run(served, args[1]);
            }
            finally
            {
                // Only a server this example started is killed, and the finally block does this
                // even when Run throws.
                if (ftp != null)
                    ftp.Kill();
            }
        }

        static void Run(string served, string rapidProgram)
        {
            RemoteMachine machine = RemoteMachineFactory.Create(Ip, "Example", "Default User", "robotics");
            Console.WriteLine("Machine {0}: controller files by {1}, IPS files by {2}", machine.Name,
                machine.FileServiceMc.CommunicationType, machine.FileServiceIps == null ? "none" : machine.FileServiceIps.CommunicationType);
            string[] folders = { "ProgramFiles", "AliasFiles", "ColorChangeFiles", "BrushFiles", "IndexFiles" };
            for (int folder = 0; folder < folders.Length; folder++)
            {
                // The loop index is cast to SpecialFolderId, so the array's order must match the
                // enum's values. Folders from BrushFiles on are listed only when the machine has
                // an IPS file service.
                if (machine.FileServiceIps != null || folder < (int)SpecialFolderId.BrushFiles)
                    Console.WriteLine("{0}: {1}", folders[folder], string.Join(", ", machine.GetDir((SpecialFolderId)folder).Select(f => f.Name)));
            }
            // Take(1) prints at most the first entry that is not a folder, and prints nothing when
            // the folder holds no files.
            foreach (RemoteFileSystemInfo file in machine.GetDir(SpecialFolderId.ProgramFiles).Where(f => !f.IsDirectory).Take(1))
                Console.WriteLine("{0} holds: {1}", file.Name, new StreamReader(machine.GetFile(SpecialFolderId.ProgramFiles, file.Name)).ReadToEnd().Trim());
            machine.PutFile(SpecialFolderId.AliasFiles, "example.map", new MemoryStream(Encoding.ASCII.GetBytes("written by the example")));
            Console.WriteLine("Wrote example.map: {0}", new StreamReader(machine.GetFile(SpecialFolderId.AliasFiles, "example.map")).ReadToEnd());

            var changes = new BlockingCollection<ChangedEventArgs>();
            // The handler hands events to this thread through the collection. It is subscribed
            // before the file is written so that the change cannot be missed.
            machine.FileServiceMc.FileChanged += (sender, e) => changes.Add(e);
            // The served folder needs a "programs" subfolder; otherwise WriteAllText throws
            // DirectoryNotFoundException.
            string changed = Path.Combine(served, "programs", "changed.mod");
            File.WriteAllText(changed, "MODULE changed\r\nENDMODULE\r\n");
            ChangedEventArgs change;
            // Waits up to 20000 ms for one event. Splitting on '\r' prints only the first line of
            // the CRLF-separated content.
            if (changes.TryTake(out change, 20000))
                Console.WriteLine("FileChanged: {0} {1}: {2}", change.FileChangeType, change.FullPath, new StreamReader(change.GetFileContent()).ReadToEnd().Split('\r')[0]);
            else
                Console.WriteLine("FileChanged: no event");
            // The file is deleted whether or not an event arrived.
            File.Delete(changed);

            DistributionSet set = RemoteDistributionServices.Current.GetDistributionSet(Ip, SpecialFolderId.ProgramFiles, Path.GetFileName(rapidProgram));
            Console.WriteLine("Distribution of {0}: {1}", Path.GetFileName(rapidProgram), set == null ? "none (no rule in the process's DistributionRules.xml)"
                : string.Join(", ", set.DistributionList.Select(d => d.MachineId + " " + d.Action + (d.DirectConnection ? " direct" : ""))));

            using (Stream program = File.OpenRead(rapidProgram))
                Console.WriteLine("Mirrored {0}:\n{1}", rapidProgram, new StreamReader(RemoteDistributionServices.Current.MirrorProgram(program)).ReadToEnd());
        }

        /// <summary>
        /// Keeps the library's own log off the example's output.
        /// </summary>
        class QuietLogger : ILogger
        {
            /// <summary>
            /// Only errors reach the console, on standard error. Debug, info and warning messages
            /// are dropped.
            /// </summary>
            public void LogError(string text, params object[] args) { Console.Error.WriteLine(text, args); }
            public void LogExceptionAsDebug(Exception ex) { }
            public void LogInfo(string text, params object[] args) { }
            public void LogWarning(string text, params object[] args) { }
        }
    }
}
