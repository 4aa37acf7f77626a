/*
 * Declares byte-level I/O contracts. A device sends bytes and raises events for bytes received,
 * for timed input and for bytes it forwards as output. A standard device adds a parameter set with
 * a change event, a live flag separate from IsOpen, and a bytes server that addresses clients by
 * integer ID. A channel keeps separate input and output events.
 */
using System;
using System.Windows.Forms;

namespace IXMETRA.IO
{
    /// <summary>
    /// Stages of opening a port, ending in Open, plus a Suspended state.
    /// </summary>
    public enum ComOpenState
    {
        Waiting,
        Opening,
        CompletedOpen,
        Open,
        Suspended
    }

    #region Interfaces

    /// <summary>
    /// Takes no arguments and returns a Bytes instance.
    /// </summary>
    public delegate Bytes ALFStaticData();
    public delegate void BytesHandler(Bytes bytes);
    public delegate void OnIDBytes(int ident, Bytes bytes);
    public delegate void ParserBlockHandler(ParserBlock block);

    public interface IBytesServer
    {
        int[] Clients { get; }

        /// <summary>
        /// Raised without data, so a handler rereads Clients to learn the current IDs.
        /// </summary>
        event EventHandler ClientsChanged;
        event OnIDBytes IDBytes;

        void SendBytesToAll(Bytes bytes);
        /// <summary>
        /// Sends to every client except the one whose ID is given.
        /// </summary>
        void SendBytesToAllExcept(int clientID, Bytes bytes);
        void SendBytesToClient(int clientID, Bytes bytes);
        void DropClient(int clientID);
    }

    public interface IChannel
    {
        void SendFrom(Bytes bytes);
        void SendTo(Bytes bytes);
        event BytesHandler Output;
        event BytesHandler Input;
    }

    public delegate void TimedInputHandler(TimedInput input);
    /// <summary>
    /// Extends IDisposable, so each device is disposed by its owner.
    /// </summary>
    public interface IDevice: IDisposable
    {
        bool IsOpen { get; }
        event EventHandler IsOpenChanged;
        
        void SendBytes(Bytes bytes);

        event BytesHandler OnBytes;
        event TimedInputHandler TimedInputReceived;

        // IDevice implements a forwarded output event
        event BytesHandler OnSendBytes;
    }

    public interface IStandardDevice: IDevice
    {
        bool IsLive { get; }  // Should comms proceed without problem?  IsOpen = physically open
        StandardParam Param { get; set; }
        event EventHandler ParamChanged;

        // Server: outward face to say it holds the device when open;
        // client: "input" of BytesReceiver
        IBytesServer BytesServer { get; }
    }
    #endregion
}
