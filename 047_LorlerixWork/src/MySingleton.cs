/*
 * Keeps one Body in the static Core field, shared across the application domain, holding an
 * integer Z, a double R, an IXMETRA.Selection and an IXMETRA.IO.StandardParam, each with its own
 * change handler list. A MySingleton instance holds only its own MyString; every other property
 * and event forwards to Core, so all instances see the same values and the same handlers. Setters
 * go through Body's On* methods, which store the value and then invoke the matching handler. The
 * Animal and IOParam getters hand out objects wired back to Body, so a change made on a returned
 * object is copied into the stored one and raises the event. Handler lists and the stored R,
 * Animal and IOParam are changed under a lock on the Body.
 */
using System;
using System.Collections.Generic;

using System.Timers;

using System.Runtime.InteropServices;


namespace Lorlerix.Work

{
    /// <summary>
    /// 
    /// Instantiating the core and setting a static variable to it (another copy of the same pointer).
    /// This forces the Managed Class Initializer to run the setup code before the outside accessor
    /// can see the static variable.
    /// 
    /// 
    /// Use:
    /// 
    ///       MessageBox.Show(MySingleton.Core.Z.ToString());
    /// 
    /// </summary>

    #region Singleton

    public class MySingleton : MarshalByRefObject, IDisposable
    {

        #region Streamlined Singleton Body
        /// <summary>
        /// Holds the shared state behind Core; its lock is the Body itself, and most methods that
        /// touch R, animal, ioParam or a handler list take it.
        /// </summary>
        public class Body
        {
            EventHandler _zChanged;
            /// <summary>
            /// There is no Add or Remove pair for Z, so assigning this property replaces the whole
            /// list, and no lock is taken.
            /// </summary>
            public EventHandler ZChanged
            {
                get
                { return _zChanged; }
                set
                { _zChanged = value; }
            }

            EventHandler _rChanged;
            public EventHandler RChanged
            {
                get
                { return _rChanged; }
                set
                { _rChanged = value; }
            }

            EventHandler _animalChanged;
            public EventHandler AnimalChanged
            {
                get
                { return _animalChanged; }
                set
                { _animalChanged = value; }
            }

            EventHandler _ioParamChanged;
            public EventHandler IOParamChanged
            {
                get
                { return _ioParamChanged; }
                set
                { _ioParamChanged = value; }
            }


            ///
            /// ACCESSORS
            ///

            public int Z
            {
                get { return z; }
                // Assigning Z always goes through OnZ, so ZChanged fires even when the value is
                // unchanged, with the Body rather than a MySingleton as sender.
                set { OnZ(value); }
            }

            public double R
            {
                // R is read-only here; it changes only through OnR, which needs a host to report
                // as sender.
                get { return r; }
            }

            public IXMETRA.Selection Animal
            {
                get
                {
                    lock (this)
                    {
                        // Each read returns the object from animal.Clone() with HandleAnimalChange
                        // attached to its ChoiceChanged, so a later choice change on that object
                        // is pushed back into the stored animal; every read subscribes again on a
                        // new object.
                        IXMETRA.Selection s = animal.Clone();
                        EventHandler new_handler = new EventHandler(HandleAnimalChange);
                        s.ChoiceChanged += new_handler;
                        return s;
                    }
                }
            }
            public IXMETRA.IO.StandardParam IOParam
            {
                get
                {
                    lock (this)
                    {
                        // Same pattern as Animal: the returned object's Updated event calls
                        // HandleIOParamChange, which copies it into the stored ioParam.
                        IXMETRA.IO.StandardParam io = ioParam.Clone();
                        EventHandler new_handler = new EventHandler(HandleIOParamChange);
                        io.Updated += new_handler;
                        return io;
                    }
                }
            }
            /// <summary>
            /// Writing these public fields directly bypasses both the lock and the change events.
            /// </summary>
            public int z;
            public double r;
            public IXMETRA.Selection animal;
            public IXMETRA.IO.StandardParam ioParam;

            public Body()
            {
                // Starting values: Z is 999, R is 10.
                z = 999;
                r = 10;

                // The value source maps keys 0 through 4 to five names, and the stored selection
                // is built on it.
                IXMETRA.Selection.ValueSource species = new IXMETRA.Selection.ValueSource();
                species.Add(0, "Dog");
                species.Add(1, "Cat");
                species.Add(2, "Horse");
                species.Add(3, "Elephant");
                species.Add(4, "Frog");
                animal = new IXMETRA.Selection(species);
                ioParam = new IXMETRA.IO.StandardParam();

            }
            public virtual void OnZ(int z)
            {
                this.z = z;
                // The handler is copied to a local first, so the null test and the call see the
                // same delegate even if the list is changed in between.
                EventHandler handler = ZChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
            public virtual void OnR(double r, MySingleton host)
            {
                // Only the store is locked; handlers run after the lock is released, with the host
                // as sender.
                lock (this)
                {
                    this.r = r;
                }
                EventHandler handler = RChanged;
                if (handler != null)
                    handler(host, EventArgs.Empty);
            }

            public virtual void OnAnimal(IXMETRA.Selection a, MySingleton host)
            {
                lock (this)
                {
                    // The passed reference itself becomes the stored animal; handlers run outside
                    // the lock.
                    animal = a;
                }
                EventHandler handler = AnimalChanged;
                if (handler != null)
                    handler(host, EventArgs.Empty);
            }

            public virtual void OnIOParam(IXMETRA.IO.StandardParam io, MySingleton host)
            {
                lock (this)
                {
                    // The stored reference is replaced and IOParamChanged raised only when
                    // IsTheSame reports a difference; unlike OnR and OnAnimal, handlers run while
                    // the lock is held, so other threads wait on Body's locked members until they
                    // return.
                    if (!ioParam.IsTheSame(io))
                    {
                        ioParam = io;
                        EventHandler handler = IOParamChanged;
                        if (handler != null)
                            handler(host, EventArgs.Empty);
                    }
                }
            }

            public void AddRHandler(EventHandler handler)
            {
                // A null handler is ignored; when the last handler is removed, Delegate.Remove
                // returns null and OnR then skips invocation.
                if (handler == null)
                    return;
                lock (this)
                {
                    RChanged = (EventHandler)
                      Delegate.Combine(RChanged, handler);
                }
            }
            public void RemoveRHandler(EventHandler handler)
            {
                if (handler == null)
                    return;
                lock (this)
                {
                    RChanged = (EventHandler)
                      Delegate.Remove(RChanged, handler);
                }
            }

            public void AddAnimalHandler(EventHandler handler)
            {
                if (handler == null)
                    return;
                lock (this)
                {
                    AnimalChanged = (EventHandler)
                      Delegate.Combine(AnimalChanged, handler);
                }
            }
            public void RemoveAnimalHandler(EventHandler handler)
            {
                if (handler == null)
                    return;
                lock (this)
                {
                    AnimalChanged = (EventHandler)
                      Delegate.Remove(AnimalChanged, handler);
                }
            }
            public void HandleAnimalChange(object sender, EventArgs args)
            {
                // If the sender is not a Selection, the copy is skipped but AnimalChanged still
                // fires, here with a null sender instead of a host.
                IXMETRA.Selection s = sender as IXMETRA.Selection;
                if (s != null)
                {
                    lock (this)
                    {
                        animal.Copy(s, false);
                    }
                }
                EventHandler handler = AnimalChanged;
                if (handler != null)
                    handler(null, EventArgs.Empty);
            }
            public void AddIOParamHandler(EventHandler handler)
            {
                if (handler == null)
                    return;
                lock (this)
                {
                    IOParamChanged = (EventHandler)
                      Delegate.Combine(IOParamChanged, handler);
                }
            }
            public void RemoveIOParamHandler(EventHandler handler)
            {
                if (handler == null)
                    return;
                lock (this)
                {
                    IOParamChanged = (EventHandler)
                      Delegate.Remove(IOParamChanged, handler);
                }
            }
            public void HandleIOParamChange(object sender, EventArgs args)
            {
                // No IsTheSame check here: every Updated from a handed-out object copies into
                // ioParam and raises IOParamChanged with a null sender.
                IXMETRA.IO.StandardParam i = sender as IXMETRA.IO.StandardParam;
                if (i != null)
                {
                    lock (this)
                    {
                        ioParam.Copy(i);
                    }
                }
                EventHandler handler = IOParamChanged;
                if (handler != null)
                    handler(null, EventArgs.Empty);
            }
        }

        #endregion

        #region Access To Body as being SingleTon

        /// <summary>
        /// 
        /// Main VC# usage:
        /// 
        /// using Lorlerix.Work;
        /// 
        /// MySingleton.Core.Z;
        /// MySingleton.Core.R;
        /// MySingleton.Core.Animal;
        /// MySingleton.Core.IOParam;
        /// 
        /// </summary>

        public static MySingleton.Body Core = new MySingleton.Body();

        #endregion

        #region Unmanaged Wrapping

        /// <summary>
        /// MyString is the only per-instance state; each new instance starts with "Waffle".
        /// </summary>
        public MySingleton()
        {
            MyString = "Waffle";

        }
        string data_string;

        public string MyString
        {
            get
            {
                return (data_string);
             }

            set
            {
                data_string = value;
            }
        }

        // ACCESSORS, just Core.*
        public int Z{
            get
            {
                // Reads the shared Core, so after a.Z = 5 on one instance, b.Z on another returns
                // 5.
                return (Core.Z);
            }

            set
            {
                Core.Z = value;
            }
        }

        public double R
        {
            get
            {
                return (Core.R);
            }

            set
            {
                // Passing this makes the assigning MySingleton the sender that RChanged handlers
                // receive.
                Core.OnR(value, this);
            }
        }

        public IXMETRA.Selection Animal
        {
            get
            {
                // Each read yields a new object subscribed back to Core, as described on
                // Body.Animal.
                return (Core.Animal);    // lock guarded;.. TRIGGERS
            }

            set
            {
                // OnAnimal stores the given reference and raises AnimalChanged with this instance
                // as sender.
                Core.OnAnimal(value, this);
            }
        }
        public IXMETRA.IO.StandardParam IOParam
        {
            get
            {
                return (Core.IOParam);    // lock guarded;.. TRIGGERS
            }

            set
            {
                // The value is stored, and the event raised, only if IsTheSame reports a
                // difference.
                Core.OnIOParam(value, this);
            }
        }

        // Bean Support - Class that supports properties bound to change events.
        public EventHandler ZChanged
        {
            get
            {
                // This is a property, not an event, so += on it reads Core.ZChanged, combines, and
                // writes the result back.
                return (Core.ZChanged);
            }
            set
            {
                Core.ZChanged = value;
            }
        }

        // B O U N D . . . .

        public event EventHandler RChanged
        {
            add
            {
                // Add and remove go to Core's locked methods, so a handler added through any
                // instance joins the one shared list.
                Core.AddRHandler(value);
            }
            remove
            {
                Core.RemoveRHandler(value);
            }
        }

        // B O U N D

        public void raise_RChanged(Object sender, EventArgs args)
        {
            // Both parameters are ignored; R is re-assigned to its current value so RChanged fires
            // with this instance as sender and R unchanged.
            MySingleton.Body b = MySingleton.Core;
            b.OnR(b.R, this);
        }

        public event EventHandler AnimalChanged
        {
            add
            {
                Core.AddAnimalHandler(value);
            }
            remove
            {
                Core.RemoveAnimalHandler(value);
            }
        }
        public void raise_AnimalChanged(Object sender, EventArgs args)
        {
            MySingleton.Body b = MySingleton.Core;
            // b.Animal yields a new subscribed object and OnAnimal stores it, so the stored animal
            // reference changes even though its contents come from the previous one.
            b.OnAnimal(b.Animal, this);
        }
        public event EventHandler IOParamChanged
        {
            add
            {
                Core.AddIOParamHandler(value);
            }
            remove
            {
                Core.RemoveIOParamHandler(value);
            }
        }
        public void raise_IOParamChanged(Object sender, EventArgs args)
        {
            MySingleton.Body b = MySingleton.Core;
            // The object from b.IOParam is compared with the stored one by IsTheSame, so the event
            // fires only if that check reports a difference.
            b.OnIOParam(b.IOParam, this);
        }

        /// <summary>
        /// The MarshalAs attribute marshals the flag as a single byte; cleanup runs only when it is
        /// true.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                 UnMapEvents0();
            }
        }
        #region Dispose Implementation

        public void Dispose()
        {
                // Dispose(true) takes the managed-cleanup branch, then SuppressFinalize tells the
                // garbage collector not to finalize this object.
                Dispose(true);
                GC.SuppressFinalize(this); 
        }
        #endregion
 
        private void UnMapEvents0()
        {
        }

        #endregion
    };

    #endregion
}
