/*
 * Event argument type for state changes, carrying no data of its own.
 */
using System;

namespace Dravevio.Robotics.Paint.Io.FileService
{
    public class StateChangedEventArgs : EventArgs
    {

    }
}
