/*
 * Tracks one connected client process by id: a liveness counter and one event callback per file
 * service id. The controller's timer raises the counter every second, and KeepAlive resets it to
 * zero. Adding a callback for a file service that already has one replaces the old callback and
 * logs a warning.
 */
using Dravevio.Robotics.Paint.Io.FileServiceShared;
using DRAVEVIO.Robotics.Paint.Logging;
using System.Collections.Generic;

namespace Dravevio.Robotics.Paint.Io.FileServicesProcess
{
	class RemoteProcess
	{
		private string _processId;
		public string ProcessId { get { return _processId; } }

		private int _remoteProcessCounter = 0;
		public int RemoteProcessCounter { get { return _remoteProcessCounter; } }

		private Dictionary<int, IFileServiceCallback> _callbacks = new Dictionary<int, IFileServiceCallback>();
		/// <summary>
		/// Exposed only for enumeration; the controller walks it to find which file services to
		/// unregister events from when the client is dropped.
		/// </summary>
		public IEnumerable<KeyValuePair<int, IFileServiceCallback>> Callbacks { get { return _callbacks; } }

		public RemoteProcess(string processId)
		{
			_processId = processId;
		}

		internal void ClearRemoteProcessCount()
		{
			_remoteProcessCounter = 0;
		}

		internal void IncrementRemoteProcessCounter()
		{
			_remoteProcessCounter++;
		}

		internal void AddEvent(int fileServiceId, IFileServiceCallback callback)
		{
			if (_callbacks.ContainsKey(fileServiceId))
			{
				_callbacks[fileServiceId] = callback;
				Log.Msg(Log.Severity.W, "ProcessInfo", "AddEvent::update callback");
			}
			else
			{
				_callbacks.Add(fileServiceId, callback);
			}
		}
	}
}
