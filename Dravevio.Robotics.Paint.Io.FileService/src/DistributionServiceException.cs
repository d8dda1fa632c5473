/*
 * An exception whose Message always appends a pointer to the process's internal log to the text it
 * was created with.
 */
using System;

namespace Dravevio.Robotics.Paint.Io.FileService
{
    public class DistributionServiceException : Exception
    {
        public DistributionServiceException(string message)
            : base(message)
        {
        }

        public override string Message
        {
            get { return base.Message + ". Find exception details in process internal log"; }
        }
    }
}
