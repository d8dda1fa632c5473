// Replacement for ftpdmin.exe, a minimal FTP server: "ftpdmin -ha ADDRESS FOLDER" serves FOLDER on
// port 21 of ADDRESS, accepts any user name and password, and offers passive-mode transfers with the
// commands an FTP client needs to list, read, write, rename and delete files and folders.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ftpdmin
{
    class Program
    {
        static string _root;
        static IPAddress _address = IPAddress.Loopback;

        static void Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-ha")
                    _address = IPAddress.Parse(args[++i]);
                else
                    _root = Path.GetFullPath(args[i]);
            }
            Directory.CreateDirectory(_root);
            TcpListener listener = new TcpListener(_address, 21);
            listener.Start();
            Console.WriteLine("Serving {0} on {1}:21", _root, _address);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\r\n" };
                Session session = new Session { Writer = writer };
                writer.WriteLine("220 ftpdmin ready");
                string line;
                try
                {
                    while ((line = reader.ReadLine()) != null && session.Handle(line))
                    {
                    }
                }
                catch (IOException)
                {
                }
                session.CloseData();
            }
        }

        class Session
        {
            public StreamWriter Writer;
            string _cwd = "/";
            string _renameFrom;
            TcpListener _passive;

            void Reply(string text)
            {
                Writer.WriteLine(text);
            }

            /// <summary>
            /// The virtual path ("/a/b") and the local path of an argument, relative to the current
            /// folder unless it starts with '/'. ".." cannot leave the served folder.
            /// </summary>
            string Virtual(string argument)
            {
                string path = argument.Replace('\\', '/');
                if (!path.StartsWith("/"))
                    path = _cwd.TrimEnd('/') + "/" + path;
                var parts = new System.Collections.Generic.List<string>();
                foreach (string part in path.Split('/'))
                {
                    if (part == "..") { if (parts.Count > 0) parts.RemoveAt(parts.Count - 1); }
                    else if (part.Length > 0 && part != ".") parts.Add(part);
                }
                return "/" + string.Join("/", parts);
            }

            static string Local(string virtualPath)
            {
                return Path.Combine(_root, virtualPath.TrimStart('/'));
            }

            public bool Handle(string line)
            {
                int space = line.IndexOf(' ');
                string command = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
                string argument = space < 0 ? "" : line.Substring(space + 1);
                string path = Virtual(argument);
                string local = Local(path);
                try
                {
                    switch (command)
                    {
                        case "USER": Reply("331 Password please"); break;
                        case "PASS": Reply("230 Logged in"); break;
                        case "SYST": Reply("215 UNIX Type: L8"); break;
                        case "FEAT": Reply("211-Features:"); Reply(" SIZE"); Reply(" EPSV"); Reply("211 End"); break;
                        case "OPTS": case "TYPE": case "MODE": case "STRU": case "NOOP": case "ALLO": Reply("200 OK"); break;
                        case "PWD": case "XPWD": Reply("257 \"" + _cwd + "\" is the current folder"); break;
                        case "CWD":
                        case "CDUP":
                            if (command == "CDUP")
                                path = Virtual("..");
                            if (!Directory.Exists(Local(path))) { Reply("550 No such folder"); break; }
                            _cwd = path;
                            Reply("250 OK");
                            break;
                        case "PASV":
                        case "EPSV":
                            CloseData();
                            _passive = new TcpListener(_address, 0);
                            _passive.Start();
                            int port = ((IPEndPoint)_passive.LocalEndpoint).Port;
                            if (command == "EPSV")
                                Reply("229 Entering Extended Passive Mode (|||" + port + "|)");
                            else
                                Reply("227 Entering Passive Mode (" + _address.ToString().Replace('.', ',') + "," + (port >> 8) + "," + (port & 255) + ")");
                            break;
                        case "LIST":
                        case "NLST":
                            if (argument.StartsWith("-"))
                                local = Local(path = Virtual(argument.Contains(" ") ? argument.Substring(argument.IndexOf(' ') + 1) : ""));
                            if (!Directory.Exists(local) && !File.Exists(local)) { Reply("550 No such file or folder"); break; }
                            StringBuilder listing = new StringBuilder();
                            var entries = Directory.Exists(local) ? new DirectoryInfo(local).GetFileSystemInfos() : new FileSystemInfo[] { new FileInfo(local) };
                            foreach (FileSystemInfo entry in entries.OrderBy(e => e.Name, StringComparer.Ordinal))
                                listing.Append(command == "NLST" ? entry.Name : Describe(entry)).Append("\r\n");
                            Send(Encoding.UTF8.GetBytes(listing.ToString()));
                            break;
                        case "RETR":
                            if (!File.Exists(local)) { Reply("550 No such file"); break; }
                            Send(File.ReadAllBytes(local));
                            break;
                        case "STOR":
                            if (!Directory.Exists(Path.GetDirectoryName(local))) { Reply("550 No such folder"); break; }
                            Receive(local);
                            break;
                        case "SIZE":
                            if (!File.Exists(local)) { Reply("550 No such file"); break; }
                            Reply("213 " + new FileInfo(local).Length);
                            break;
                        case "DELE":
                            if (!File.Exists(local)) { Reply("550 No such file"); break; }
                            File.Delete(local);
                            Reply("250 Deleted");
                            break;
                        case "MKD":
                            if (Directory.Exists(local) || !Directory.Exists(Path.GetDirectoryName(local))) { Reply("550 Cannot create folder"); break; }
                            Directory.CreateDirectory(local);
                            Reply("257 \"" + path + "\" created");
                            break;
                        case "RMD":
                            if (!Directory.Exists(local)) { Reply("550 No such folder"); break; }
                            Directory.Delete(local, false);
                            Reply("250 Removed");
                            break;
                        case "RNFR":
                            if (!File.Exists(local) && !Directory.Exists(local)) { Reply("550 No such file or folder"); break; }
                            _renameFrom = local;
                            Reply("350 Ready for RNTO");
                            break;
                        case "RNTO":
                            if (_renameFrom == null) { Reply("503 RNFR first"); break; }
                            if (Directory.Exists(_renameFrom))
                                Directory.Move(_renameFrom, local);
                            else
                                File.Move(_renameFrom, local);
                            _renameFrom = null;
                            Reply("250 Renamed");
                            break;
                        case "QUIT": Reply("221 Bye"); return false;
                        default: Reply("502 Command not implemented"); break;
                    }
                }
                catch (IOException e)
                {
                    Reply("550 " + e.Message);
                }
                catch (UnauthorizedAccessException e)
                {
                    Reply("550 " + e.Message);
                }
                return true;
            }

            static string Describe(FileSystemInfo entry)
            {
                bool folder = entry is DirectoryInfo;
                DateTime time = entry.LastWriteTime;
                string stamp = time.ToString(time > DateTime.Now.AddMonths(-6) ? "MMM dd HH:mm" : "MMM dd  yyyy", CultureInfo.InvariantCulture);
                return string.Format(CultureInfo.InvariantCulture, "{0} 1 owner group {1,12} {2} {3}",
                    folder ? "drwxr-xr-x" : "-rw-r--r--", folder ? 0 : ((FileInfo)entry).Length, stamp, entry.Name);
            }

            TcpClient AcceptData()
            {
                if (_passive == null)
                {
                    Reply("425 Use PASV first");
                    return null;
                }
                Reply("150 Opening data connection");
                TcpClient data = _passive.AcceptTcpClient();
                CloseData();
                return data;
            }

            void Send(byte[] content)
            {
                using (TcpClient data = AcceptData())
                {
                    if (data == null)
                        return;
                    data.GetStream().Write(content, 0, content.Length);
                }
                Reply("226 Transfer complete");
            }

            void Receive(string local)
            {
                using (TcpClient data = AcceptData())
                {
                    if (data == null)
                        return;
                    using (FileStream file = File.Create(local))
                        data.GetStream().CopyTo(file);
                }
                Reply("226 Transfer complete");
            }

            public void CloseData()
            {
                if (_passive != null)
                    _passive.Stop();
                _passive = null;
            }
        }
    }
}
