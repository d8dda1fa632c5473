/*
 * A serializable exception with the four standard constructors whose Message appends a pointer to
 * the process's internal log.
 */
using System;

namespace Dravevio.Robotics.Paint.Io.FileService
{
    [Serializable]
    public class FileServiceException : Exception
    {
        public FileServiceException()
        {
        }

        public FileServiceException(string message)
            : base(message)
        {
        }

        public FileServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected FileServiceException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The suffix is added each time Message is read, while base.Message keeps the text that
        /// was passed in.
        /// </summary>
        public override string Message
        {
            get { return base.Message + ". Find exception details in process internal log"; }
        }
    }
}
