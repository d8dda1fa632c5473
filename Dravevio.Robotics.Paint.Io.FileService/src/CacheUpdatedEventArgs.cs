/*
 * Event arguments with no data of their own; raising the event is the whole signal.
 */
using System;
using Dravevio.Robotics.Paint.Io.FileServiceShared;

namespace Dravevio.Robotics.Paint.Io.FileService 
{
    public class CacheUpdatedEventArgs : EventArgs
    {

        public CacheUpdatedEventArgs()
        {
        }
    }
}
