/*
 * Declares device-independent telegram exchange: a device sends telegrams and reports those
 * received and sent, and a factory creates actors bound to an ident and device and is told of
 * removals.
 */
using IXMETRA;

namespace IXMETRA.IO
{
    #region Device independent telegram sending and receiving
    public delegate void TelegramHandler(Telegram telegram);

    public interface ITelegramDevice
    {
        event TelegramHandler TelegramReceived;
        event TelegramHandler TelegramSent;
        void SendTelegram(Telegram telegram);
    }

    public interface ITelegramActor
    {
        int Ident { get; }
        TelegramDevice Device { get; }
        void Shutdown();
    }
    public interface ITelegramActorFactory
    {
        ITelegramActor Create(int ident, TelegramDevice device);
        /// <summary>
        /// Receives only the ident, not the actor instance.
        /// </summary>
        void ActorRemoved(int ident);
    }
    #endregion
}
