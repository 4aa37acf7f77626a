/*
 * Gives each client of an IBytesServer its own telegram channel. Each client ident gets a
 * DataLink, a Device that routes sends to that client and is wrapped in its own TelegramDevice,
 * which can be registered with a factory actor. Bytes arriving from the server are routed by ident
 * to the matching link. Whenever the client list, the server or the factory changes,
 * OnClientChange rebuilds the link list: links for idents still present are kept, new ones are
 * created, and the rest are closed.
 */
using System;
using System.Collections.Generic;

namespace IXMETRA.IO {
    /// <summary>
    /// A class that uses an IBytesServer to provide TelegramDevice (telegram IO)
    /// services to any clients of the BytesServer.
    /// </summary>
    public class TelegramServer {
        public class DataLink : Device {
            private IBytesServer server;
            private int ident;
            private bool isOpen;

            private TelegramDevice device;
            private ITelegramActor actor;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="_server">The IBytesServer to be used.</param>
            /// <param name="_ident">The server 'ident' of the client device connected.</param>
            public DataLink (IBytesServer _server, int _ident, ITelegramActorFactory factory)
            {
                server = _server;
                ident = _ident;
                // A link stays open from creation until Close.
                isOpen = true;
                device = new TelegramDevice();
                // The TelegramDevice subscribes to this link's bytes and open state, so telegrams
                // reach its subscribers.
                device.Device = this;

                if (factory != null) {
                    // A factory actor, such as a TelegramMerger's, ties this link's TelegramDevice
                    // into a shared channel.
                    actor = factory.Create(ident, device);
                }
            }

            public int Ident
            {
                get {
                    return ident;
                }
            }
            /// <summary>
            /// Implementation of the interface property (true until closed).
            /// </summary>
            public override bool IsOpen {
                get {
                    return isOpen;
                }
            }

            /// <summary>
            /// Implementation of the interface method.
            /// </summary>
            /// <param name="bytes">The bytes to send.</param>
            public override void SendBytes (Bytes bytes)
            {
                if (server != null) {
                    // Sends go to this link's client ident; after Close the server is null, so
                    // only the echo remains.
                    server.SendBytesToClient(ident, bytes);
                }

                EchoSendBytes(bytes);
            }

            /// <summary>
            /// Implemention of the interface method (does nothing).
            /// </summary>
            public override void Cycle ()
            {
            }

            /// <summary>
            /// A method to deal with bytes received by the BytesServer
            /// 
            /// Called by the parent Server object.
            /// </summary>
            /// <param name="bytes"></param>
            public void HandleReceivedBytes (Bytes bytes)
            {
                ReceiveBytes(bytes);
            }

            public void SendTelegram (Telegram telegram)
            {
                device.SendTelegram(telegram);
            }

            public override void Close ()
            {
                isOpen = false;

                server = null;

                // The actor is shut down and the TelegramDevice detached before IsOpenChanged
                // fires, so neither reacts to this close.
                if (actor != null) {
                    actor.Shutdown();
                    actor = null;
                }

                if (device != null) {
                    device.Device = null;
                    device = null;
                }

                OnIsOpenChanged();

                base.Close();
            }
        }

        private IBytesServer server;
        private List<DataLink> links;
        private ITelegramActorFactory factory;

        public TelegramServer ()
        {
            links = new List<DataLink>();
        }

        public void Shutdown ()
        {
            SetServer(null);
        }

        public IBytesServer Server {
            get {
                return server;
            }
            set {
                SetServer(value);
            }
        }

        private void SetServer (IBytesServer value)
        {
            if (server == value) {
                return;
            }

            if (server != null) {
                server.ClientsChanged -= OnClientChange;
                server.IDBytes -= ReceiveBytes;
            }

            // Every link holds the old server, so all links are closed before the swap, and the
            // rebuild follows below.
            ClosedownAllLinks();

            server = value;

            if (server != null) {
                server.ClientsChanged += OnClientChange;
                server.IDBytes += ReceiveBytes;
            }

            // Builds links for the new server's current clients; with a null server the list stays
            // empty.
            OnClientChange(this, EventArgs.Empty);
        }

        public ITelegramActorFactory Factory {
            get {
                return factory;
            }
            set {
                SetFactory(value);
            }
        }

        private void SetFactory (ITelegramActorFactory value)
        {
            if (factory == value) {
                return;
            }

            // Closing first sends ActorRemoved to the old factory, and the rebuild then gives
            // every link an actor from the new one.
            ClosedownAllLinks();

            factory = value;

            OnClientChange(this, EventArgs.Empty);
        }

        public void SendToAll (Telegram telegram)
        {
            foreach (DataLink link in links) {
                link.SendTelegram(telegram);
            }
        }

        public void SendToAllExcept (int ident, Telegram telegram)
        {
            foreach (DataLink link in links) {
                // Skips the link with a matching ident, e.g. to relay a telegram to every client
                // except its sender.
                if (link.Ident != ident) {
                    link.SendTelegram(telegram);
                }
            }
        }

        public void ReceiveBytes (int ident, Bytes bytes)
        {
            // Bytes for an ident with no link are dropped.
            DataLink link = FindLink(ident);

            if (link != null) {
                link.HandleReceivedBytes(bytes);
            }
        }

        private void OnClientChange (object sender, EventArgs args)
        {
            List<DataLink> rebuild = new List<DataLink>();

            if (server != null) {
                foreach (int ident in server.Clients) {
                    // A reusable link is removed from the list so the closedown below leaves it
                    // alone; e.g. with links 1 and 2 and clients 2 and 3, link 2 is kept, 3 is
                    // created, and 1 is closed with ActorRemoved(1), leaving links 2 and 3.
                    DataLink link = ExtractFromLinks(ident);

                    if (link == null) {
                        link = new DataLink(server, ident, factory);
                    }

                    rebuild.Add(link);
                }
            }

            ClosedownAllLinks();

            if (rebuild.Count > 0) {
                links.AddRange(rebuild);
            }
        }

        private void ClosedownAllLinks ()
        {
            foreach (DataLink link in links) {
                if (factory != null) {
                    // The current factory is told before the link closes.
                    factory.ActorRemoved(link.Ident);
                }

                link.Close();
            }

            links.Clear();
        }

        private DataLink FindLink (int ident)
        {
            foreach (DataLink link in links) {
                if (link.Ident == ident) {
                    return link;
                }
            }

            return null;
        }

        private DataLink ExtractFromLinks (int ident)
        {
            foreach (DataLink link in links) {
                if (link.Ident == ident) {
                    // Returns straight after Remove so the loop does not continue over the
                    // modified list.
                    links.Remove(link);
                    return link;
                }
            }

            return null;
        }
    }
}
