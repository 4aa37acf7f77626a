/*
 * Parameterless callback that returns a bool about a device command's completion.
 */
namespace Lorlerix.API.Tools.Commands
{
    public delegate bool DeviceCommandCompletion();
}
