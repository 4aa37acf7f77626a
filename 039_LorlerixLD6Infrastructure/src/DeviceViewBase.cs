/*
 * Tracks whether a WPF user control is active and raises events when that changes. Setting
 * IsActive to a new value stores it, raises IsActiveChanged, then raises Activated only on a
 * false-to-true change. Setting the same value raises nothing. The constructor subscribes
 * ViewActivated to Activated, so subclasses can override that hook instead of subscribing.
 */
using System.Windows.Controls;
using System;

namespace Lorlerix.LD6.Infrastructure
{
    public class DeviceViewBase : UserControl, IView
    {
        private bool _isActive;

        public event EventHandler IsActiveChanged;

        public event EventHandler Activated;

        public DeviceViewBase()
        {
            Activated += ViewActivated;
        }

        /// <summary>
        /// Empty hook reached through the constructor's subscription. It runs after any
        /// IsActiveChanged handlers.
        /// </summary>
        protected virtual void ViewActivated(object sender, EventArgs e)
        {
        }

        public bool IsActive
        {
            get
            {
                return this._isActive;
            }
            set
            {
                if (this._isActive != value)
                {
                    this._isActive = value;
                    this.OnIsActiveChanged();
                    if (this._isActive)
                    {
                        this.OnActivated();
                    }
                }
            }
        }

        protected virtual void OnIsActiveChanged()
        {
            if (IsActiveChanged != null)
            {
                IsActiveChanged(this, EventArgs.Empty);
            }
        }

        protected virtual void OnActivated()
        {
            if (Activated != null)
            {
                Activated(this, EventArgs.Empty);
            }
        }
    }
}
