namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Update the object passed from a Welterex message.
    /// </summary>
    public interface IWelterexInfo
    {
        bool SetFrom(Message message);
    }
}
