/*
 * Interfaces for talking to a device and describing it. IDeviceListener reports each message
 * received and sent, and IDeviceDirect adds sending one. IMessageParser takes bytes through Parse
 * and raises OnMessage with messages. IModuleInformation gives a settable slot plus name and
 * version strings, each with a change event, and IConnectivity holds a host with a configuration
 * port and two data ports.
 */
using System;
using IXMETRA.IO;


namespace Lorlerix.API.Device
{
    public interface IDeviceListener
    {
        event MessageHandler MessageReceived;
        event MessageHandler MessageSent;
    }

    public interface IDeviceDirect : IDeviceListener
    {
        void SendMessage(IMessage message);
    }

    public interface IConnectivity
    {
        string Host { get; }
        int ConfigPort { get; }
        int PrimaryDataPort { get; }
        int SecondaryDataPort { get; }
    }

    public interface IModuleInformation
    {
        int Slot { get; set; }

        String DisplayName { get; }
        event DataUpdateHandler DisplayNameChanged;

        String SerialNumber { get; }
        event DataUpdateHandler SerialNumberChanged;

        String FirmwareVersion { get; }
        event DataUpdateHandler FirmwareVersionChanged;

        String BootloaderVersion { get; }
        event DataUpdateHandler BootloaderVersionChanged;

        String DecoderVersion { get; }
        event DataUpdateHandler DecoderVersionChanged;
    }

    public interface IMessage
    {
        String Description { get; }
        DateTime TimeStamp { get; }
        Bytes Content { get; }
    }

    public interface IMessageParser
    {
        void Parse(Bytes bytes);
        event MessageHandler OnMessage;
    }

    public delegate void MessageHandler(IMessage message);
}
