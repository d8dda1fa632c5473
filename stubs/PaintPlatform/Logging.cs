// Replacement for DRAVEVIO.Robotics.Paint.Logging, the paint platform's log: every Log object
// registers itself as a sink when constructed, and each message is shown by every sink.
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.Logging
{
    public class MsgType
    {
        public string timestamp;
        public Log.Severity severity;
        public string source;
        public string message;
    }

    public abstract class Log
    {
        /// <summary>
        /// The short and long names of one level share its value.
        /// </summary>
        public enum Severity
        {
            D, DEBUG = D, Debug = D,
            I, INFO = I, INFO1 = I, Info = I,
            W, Warnning = W,
            E
        }

        static readonly List<Log> _sinks = new List<Log>();

        protected Log()
        {
            lock (_sinks)
                _sinks.Add(this);
        }

        public abstract void Show(List<MsgType> messages);

        public static void Msg(Severity severity, string source, string format, params object[] args)
        {
            MsgType message = new MsgType
            {
                timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                severity = severity,
                source = source,
                message = args.Length == 0 ? format : string.Format(format, args)
            };
            lock (_sinks)
            {
                foreach (Log sink in _sinks)
                    sink.Show(new List<MsgType> { message });
            }
        }

        public static void Exception(Exception e)
        {
            Exception(e, Severity.E);
        }

        public static void Exception(Exception e, Severity severity)
        {
            Msg(severity, e.GetType().Name, e.ToString());
        }
    }
}
