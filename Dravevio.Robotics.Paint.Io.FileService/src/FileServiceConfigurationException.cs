/*
 * A serializable exception with the four standard constructors, including the protected one needed
 * to rebuild it from serialized data. Unlike FileServiceException, its Message is returned
 * unchanged.
 */
using System;

namespace Dravevio.Robotics.Paint.Io.FileService
{
    [Serializable]
    public class FileServiceConfigurationException : Exception
    {
        public FileServiceConfigurationException()
        {
        }

        public FileServiceConfigurationException(string message)
            : base(message)
        {
        }

        public FileServiceConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected FileServiceConfigurationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
