/*
 * Writes batches of log messages to rotating UTF-8 files in a configured folder. Each batch is
 * formatted into one byte buffer and appended in a single write. Before the write, the current
 * file is opened, or closed and replaced once it passes 4 MB. The file chosen is the most recently
 * written fileService file under the limit; failing that, a new numbered file while fewer than
 * four exist; otherwise the least recently written one, emptied. Under a debugger each line is
 * also echoed to the console in color.
 */
using DRAVEVIO.Robotics.Paint.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Dravevio.Robotics.Paint.Io.FileServicesProcess
{
	class InternalLogToFile : Log, IDisposable
	{
		private string _pathToLogFiles;
		private string _currentFile;
		private System.IO.FileStream _writer;
		private string _fileName = "fileService{0}.log";
		private long _maxSize = 4 * 1024 * 1024; //4Mb
		
		/// <summary>
		/// Fails fast on an empty or blank path, and creates the folder so that later file lookups
		/// can find it.
		/// </summary>
		public InternalLogToFile(string pathToLogFiles)
		{
			if (String.IsNullOrWhiteSpace(pathToLogFiles))
			{
				throw new NotSupportedException("Need to set pathToLogFile");
			}
			_pathToLogFiles = pathToLogFiles;
			if (!System.IO.Directory.Exists(pathToLogFiles))
			{
				System.IO.Directory.CreateDirectory(pathToLogFiles);
			}
		}

		public override void Show(List<MsgType> messages)
		{
			List<byte> allbytes = new List<byte>();

			foreach (var message in messages)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(String.Format("{0, -20}", message.timestamp));
				sb.Append(" ");
				sb.Append(String.Format("{0, -10}", message.severity));
				sb.Append(" ");
				sb.Append(String.Format("{0, -40}", message.source));
				sb.Append(" ");
				sb.AppendLine(message.message);
				var text = sb.ToString();
				allbytes.AddRange(Encoding.UTF8.GetBytes(text));
				if (System.Diagnostics.Debugger.IsAttached)
				{
					WriteToConsole(text, message.severity);
				}

			}
			// Any failure to open or write only prints a notice; the batch is lost, but logging
			// never throws to the caller.
			try
			{
				CheckLogFileToUpdate();
				byte[] bytes = allbytes.ToArray();
				_writer.Write(bytes, 0, bytes.Length);
				_writer.Flush();
			}
			catch (Exception)
			{
				Console.WriteLine("Not possible to write to logfile");
			}

		}

		private void WriteToConsole(string text, Log.Severity severity)
		{
			if (severity == Severity.E)
			{
				Console.ForegroundColor = ConsoleColor.DarkRed;
			}
			if (severity == Severity.W)
			{
				Console.ForegroundColor = ConsoleColor.DarkYellow;
			}
			if (severity == Severity.D)
			{
				Console.ForegroundColor = ConsoleColor.DarkGreen;
			}
			Console.Write(text);
			Console.ResetColor();
		}

		private void CheckLogFileToUpdate()
		{
			if (_writer == null)
			{
				CreateFileStream();
			}
			else
			{
				// The size is checked before the write, so a file can grow past 4 MB by one batch.
				if (_writer.Length > _maxSize)
				{
					_writer.Flush();
					_writer.Close();
					_writer = null;
					CreateFileStream();
				}
			}
		}

		private void CreateFileStream()
		{
			SetLogFileToUpdate();
			_writer = new System.IO.FileStream(System.IO.Path.Combine(_pathToLogFiles, _currentFile), System.IO.FileMode.Append, System.IO.FileAccess.Write);
		}

		private void SetLogFileToUpdate()
		{
			// Newest first by last write time. For example, with two files whose newest is full,
			// the new name is fileService3.log. With four full files, the last in this order is
			// deleted and its name reused, opened in append mode on an empty file.
			var files = System.IO.Directory.GetFiles(_pathToLogFiles).Where(x => System.IO.Path.GetFileName(x).StartsWith("fileService")).Select(x => new { file = x, created = System.IO.File.GetLastWriteTime(x) }).OrderByDescending(x => x.created);
			if (files.Count() > 0 && new System.IO.FileInfo(files.FirstOrDefault().file).Length < _maxSize)
			{
				_currentFile = System.IO.Path.GetFileName(files.FirstOrDefault().file);
			}
			else
			{
				if (files.Count() < 4)
				{
					_currentFile = String.Format(_fileName, files.Count() + 1);
				}
				else
				{
					_currentFile = System.IO.Path.GetFileName(files.LastOrDefault().file);
					System.IO.File.Delete(System.IO.Path.Combine(_pathToLogFiles, _currentFile));
				}
			}
		}

		public void Dispose()
		{
			if (_writer != null)
			{
				_writer.Close();
			}
		}
	}
}
