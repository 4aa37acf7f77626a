/*
 * Merges several TelegramDevices into one channel. Every telegram sent on the merger is resent on
 * each registered device, and every telegram received on any of them is raised as received by the
 * merger. Actors created through Create link each device in, and ActorRemoved drops one by ident.
 */
using System.Collections.Generic;

namespace IXMETRA.IO
{
    public class TelegramMerger : TelegramDevice, ITelegramActorFactory
    {
        private class Actor : ITelegramActor
        {
            private TelegramMerger merger;
            private int ident;
            private TelegramDevice device;

            public Actor (TelegramMerger _merger, int _ident, TelegramDevice _device)
            {
                merger = _merger;
                ident = _ident;
                device = _device;

                device.TelegramReceived += ReceiveTelegram;
            }

            public void Shutdown ()
            {
                device.TelegramReceived -= ReceiveTelegram;
            }

            private void ReceiveTelegram (Telegram telegram)
            {
                // Injected through PseudoTelegramReceived, so no bytes are decoded again.
                merger.ReceiveTelegramFromChannel(telegram);
            }
            
            public int Ident {
                get {
                    return ident;
                }
            }
            
            public TelegramDevice Device {
                get {
                    return device;
                }
            }
        }

        private List<Actor> actors = new List<Actor>();
        
        public TelegramMerger () : base()
        {
            // The base SendTelegram raises TelegramSent even with no wrapped device, so this
            // handler fans the telegram out to all actors.
            TelegramSent += SendTelegramToChannels;
        }

        private void SendTelegramToChannels (Telegram telegram)
        {
            foreach (Actor a in actors) {
                a.Device.SendTelegram(telegram);
            }
        }
        
        private void ReceiveTelegramFromChannel (Telegram telegram)
        {
            PseudoTelegramReceived(telegram);
        }
        
        public ITelegramActor Create (int ident, TelegramDevice device)
        {
            Actor newActor = new Actor(this, ident, device);
            
            actors.Add(newActor);
            
            return newActor;
        }
        
        public void ActorRemoved (int ident)
        {
            foreach (Actor a in this.actors) {
                if (a.Ident == ident) {
                    // The break right after Remove stops enumeration over the changed list, so
                    // only the first actor with the ident is removed.
                    actors.Remove(a);
                    break;
                }
            }
        }
    }
}
