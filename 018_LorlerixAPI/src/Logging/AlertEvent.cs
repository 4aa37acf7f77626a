using System;

namespace Lorlerix.API.Logging
{	
	/// <summary>
	/// An alert event is an IEventReport is and indicator of status that is typically representative
	/// of a problem or warning.
	/// </summary>
	/// <remarks>
	/// To work properly, both well formed events and duplicate events should be unique, if either are
	/// not, the alert handling will be misleading. A duplicate of an existing event who's characteristics
	/// are unspecified can cause the alert to be auto acknowledged.
	/// </remarks>
	public class AlertEvent : EventReport
	{

		/// <summary>
		/// An event parameter to mean visible
		/// </summary>
		private const string cVisibleTag = "AlertEvent::Visible=true";

		/// <summary>
		/// An event parameter to mean not visible
		/// </summary>
		private const string cHiddenTag = "AlertEvent::Visible=false";

		/// <summary>
		/// Construct an AlertEvent populated with the supplied parameters.
		/// </summary>
		/// <remarks>When directed at engine software for en-route conditions, both message and params should be unique</remarks>
		/// <param name="desc">A general description of the event</param>
		/// <param name="type">The severity of the event</param>
		///	<param name="source">An identifier of the entity that fired the event</param>
		/// <param name="param">A unique description of the event, maybe be transparently used by the fired event. Typically a replacement form of a description for alerts' descriptions.</param>
		public AlertEvent(string desc, EventType type, string source, string param)
			: base(desc, type, source, param)
		{
			// Sets the visible tag, which replaces the tag passed to the base constructor.
			Visible = true;
		}

		/// <summary>
		/// Construct an AlertEvent from an existing IEventReport
		/// </summary>
		/// <param name="copyFrom">The IEventReport to copy</param>
		public AlertEvent(IEventReport copyFrom)
			: base(copyFrom.Desc, copyFrom.When, copyFrom.Type, copyFrom.Source, copyFrom.Param, copyFrom.Tag)
		{
		}

		/// <summary>
		/// Get or set the Visible status of this report in an AlertManager
		/// </summary>
		/// <remarks>When an event is Hidden is is irreversible as the Tag is tampered with</remarks>
		public bool Visible
		{
			get
			{
				// Any tag other than the hidden tag, including null or a foreign tag, counts as
				// visible.
				return Tag != cHiddenTag;
			}
			set
			{
				// Writing this property overwrites whatever Tag held before.
				Tag = value ? cVisibleTag : cHiddenTag;
			}
		}
	}

	/// <summary>
	/// An ordered and bounded collection of events to raise attention of possible problems
	/// </summary>
	/// <remarks>This list has indexing. Newest alerts are placed at the head of the list</remarks>
	public class AlertEventList : System.Collections.Generic.IEnumerable<AlertEvent>
	{
        public event EventHandler AlertAdded;

        public event EventHandler AlertAcknowledged;

        public event EventHandler AlertCleared;

        public int Count
        {
            get
            {
                return this.allAlerts.Count;
            }
        }

        public int UnacknowledgedCount
        {
            get
            {
                return this.unacknowledged.Count;
            }
        }

        public AlertEvent this[int i]
        {
            get
            {
                return this.allAlerts[i];
            }
        }

        /// <summary>
        /// A list of all alerts that are not acknowledged
        /// </summary>
        /// <remarks>Note that two alerts could have the same body (message), but not necessarily the same parameters</remarks>
		private System.Collections.Generic.List<AlertEvent> unacknowledged = new System.Collections.Generic.List<AlertEvent>();

		/// <summary>
		/// A list of all alerts, newest first
		/// </summary>
		private System.Collections.Generic.List<AlertEvent> allAlerts = new System.Collections.Generic.List<AlertEvent>();

		/// <summary>
		/// Returns true if all the alerts have been acknowledged
		/// </summary>
		public bool AllAcknowledged
		{
			get
			{
				return unacknowledged.Count == 0;
			}
		}

		/// <summary>
		/// Returns true if the alert specified is not unacknoledged
		/// </summary>
		/// <param name="alert">The alert to query</param>
		/// <returns>Returns true if alert was in the acknowledged list</returns>
		public bool IsAcknowledged(AlertEvent alert)
		{
			// Reference equality unless EventReport overrides Equals; an alert never added also
			// reports as acknowledged.
			return !unacknowledged.Contains(alert);
		}

		/// <summary>
		/// Add an alert to the top of the list
		/// </summary>
		/// <param name="newAlert">The alert to add</param>
		/// <returns>Returns AlertManager.Operation with either New, Added or UpdatedAcknowledged</returns>
		public AlertManager.Operation Add(AlertEvent newAlert)
		{
			bool isNew = true;
			bool isAdded = false;
			foreach (AlertEvent alert in allAlerts)
			{
				// The match is case-insensitive and only the newest earlier alert with that
				// description decides; Initialisation events are ignored. This comparison differs
				// from FilterByDescription, which is case-sensitive.
				if (alert.Type != EventType.Initialisation && alert.Desc.ToLower() == newAlert.Desc.ToLower())
				{
					isAdded = true;
					// A repeat of a description whose newest alert is already acknowledged is
					// stored but enters as acknowledged.
					isNew = !IsAcknowledged(alert);
					break;
				}
			}
			// Newest first; the manager relies on index 0 to find the list's source.
			allAlerts.Insert(0, newAlert);
			AlertManager.Operation op = AlertManager.Operation.UpdatedAcknowledged;
			if (isNew)
			{
				// New means no earlier alert with this description; Added means a repeat of one
				// still unacknowledged.
				op = isAdded ? AlertManager.Operation.Added : AlertManager.Operation.New;
				unacknowledged.Add(newAlert);
			}
			// AlertAdded fires for every add, including ones that return UpdatedAcknowledged.
			FireEvent(AlertAdded);
			return op;
		}

		/// <summary>
		/// Acknowledge that all alerts have been dealt with.
		/// </summary>
		/// <remarks>Unless the alert is cleared, the alert will remain in the list of all alerts</remarks>
		public void AcknowledgeAll()
		{
			unacknowledged.Clear();
			FireEvent(AlertAcknowledged);
		}

		/// <summary>
		/// Acknowledge that a body of alerts have been dealt with
		/// </summary>
		/// <param name="description">Select all events of this body</param>
		/// <remarks>Note that two alerts could have the same body (message), but not necessarily the same parameters</remarks>
		public void AcknowledgeDescriptionMatches(string description)
		{
			System.Collections.Generic.List<AlertEvent> matched = FilterByDescription(description);
			if (matched.Count > 0)
			{
				foreach (AlertEvent alert in matched)
				{
					unacknowledged.Remove(alert);
				}

				// The event fires even if every matched alert was already acknowledged.
				FireEvent(AlertAcknowledged);
			}
		}

		/// <summary>
		/// Acknowledge that a particular alert has been dealt with
		/// </summary>
		/// <param name="alert">The alert to acknowledge</param>
		public void Acknowledge(AlertEvent alert)
		{
			if (unacknowledged.Remove(alert))
			{
				FireEvent(AlertAcknowledged);
			}
		}

		/// <summary>
		/// Clear all alerts
		/// </summary>
		/// <remarks>This will clear alerts and mark as acknowledged</remarks>
		public void ClearAll()
		{
			unacknowledged.Clear();
			allAlerts.Clear();
			FireEvent(AlertCleared);
		}

		/// <summary>
		/// Clear all alerts that have the same body (message)
		/// </summary>
		/// <param name="description">The body</param>
		/// <remarks>Marks those messages that got cleared as Acknowledged, not matches are left untouched</remarks>
		public void ClearDescriptionMatches(string description)
		{
			System.Collections.Generic.List<AlertEvent> matched = FilterByDescription(description);
			if (matched.Count > 0)
			{
				foreach (AlertEvent alert in matched)
				{
					unacknowledged.Remove(alert);
					// Removing from allAlerts can change index 0, which the manager uses to
					// identify this list's source.
					allAlerts.Remove(alert);
				}
				FireEvent(AlertCleared);
			}
		}

		/// <summary>
		/// Clear a specific alert
		/// </summary>
		/// <param name="alert">THe alert to clear</param>
		/// <remarks>Marks the alert as Acknowledged</remarks>
		public void Clear(AlertEvent alert)
		{
			unacknowledged.Remove(alert);
			// The event fires only if the alert was in the list, though its acknowledged state is
			// dropped either way.
			if (allAlerts.Remove(alert))
			{
				FireEvent(AlertCleared);
			}
		}

		/// <summary>
		/// Construct and return a list of alerts that have the same body
		/// </summary>
		/// <param name="description">The body</param>
		/// <returns>A subset of alerts in MRU order</returns>
		private System.Collections.Generic.List<AlertEvent> FilterByDescription(string description)
		{
			System.Collections.Generic.List<AlertEvent> sublist = new System.Collections.Generic.List<AlertEvent>();
			foreach (AlertEvent alert in allAlerts)
			{
				// Exact, case-sensitive comparison.
				if (alert.Desc == description)
				{
					sublist.Add(alert);
				}
			}
			return sublist;
		}

        public System.Collections.Generic.IEnumerator<AlertEvent> GetEnumerator()
        {
            return this.allAlerts.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.allAlerts.GetEnumerator();
        }

        /// <summary>
        /// Signal a handler with this instance
        /// </summary>
        /// <param name="eventHandler">If not null, fire this event</param>
        private void FireEvent(EventHandler eventHandler)
		{
			if (eventHandler != null)
			{
				eventHandler(this, System.EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// A system wide alert manager
	/// </summary>
	/// <remarks>
	/// Presently the manager builds an AlertEventList per source encountered. Any number of lists can be active at any time
	/// but typically this is a limited number that will be presented in the user interface for monitoring 
	/// </remarks>
	public class AlertManager
	{
		/// <summary>
		/// A general description of Alert environmental operations and what they apply to
		/// </summary>
		public enum Operation { New, Added, UpdatedAcknowledged, Cleared, Acknowledged }

		/// <summary>
		/// A method that is fired when an alert is added or removed to the collection of alert event list
		/// </summary>
		/// <param name="manager">The instance of the manager holding these alert event lists</param>
		/// <param name="op">The operation that has occurred</param>
		public delegate void AlertsChangedHandler(AlertManager manager, Operation op);

		/// <summary>
		/// Signalled when an alert is either added or removed from the manager
		/// </summary>
		/// <remarks>The handler is sent this manager and the operation that occurred</remarks>
		public event AlertsChangedHandler AlertsChanged;

		/// <summary>
		/// A collection of separate alert event lists in MRU order
		/// </summary>
		/// <remarks>Each alert event list is associated to an event source, the first non Trace and not acknowledged alert 'head of list' will be 'new'</remarks>
		private System.Collections.Generic.List<AlertEventList> alerts = new System.Collections.Generic.List<AlertEventList>();

		/// <summary>
		/// Event Log used to add new alerts
		/// </summary>
		private IEventLog log;

		/// <summary>
		/// Gets or sets whether the AlertsManager should not show an alert from a specific application
		/// </summary>
		/// <remarks>
		/// Compare application names in lower case.
		/// </remarks>
		public static System.Collections.Generic.List<string> BlockedApps { get; set; }

		/// <summary>
		/// Static class constructor to initialise static members
		/// </summary>
		static AlertManager()
		{
			BlockedApps = new System.Collections.Generic.List<string>();
		}

		/// <summary>
		/// Construct an alert manager
		/// </summary>
		/// <param name="log">Reference to an event log</param>
		/// <remarks>An alert manager sinks events it can turn into an alert event list</remarks>
		public AlertManager(IEventLog log)
		{
			if (log == null)
			{
				throw new System.ArgumentNullException("log");
			}
			this.log = log;
			// The manager subscribes for its lifetime; Reset is the only place it unsubscribes.
			log.NewEvent += new EventReportHandler(logger_NewEvent);
		}

		/// <summary>
		/// Get a count of the total alerts handled by this manager
		/// </summary>
		public int TotalAlertCount
		{
			get
			{
				int count = 0;
				foreach (AlertEventList alertList in alerts)
				{
					count += alertList.Count;
				}
				return count;
			}
		}

		/// <summary>
		/// Get a count of the total unacknowledged alerts handled by this manager
		/// </summary>
		public int UnacknowledgedAlertCount
		{
			get
			{
				int count = 0;
				foreach (AlertEventList alertList in alerts)
				{
					count += alertList.UnacknowledgedCount;
				}
				return count;
			}
		}

		/// <summary>
		/// Get the number of alert event lists
		/// </summary>
		public int AlertSourceCount
		{
			get
			{
				return alerts.Count;
			}
		}

		/// <summary>
		/// Get a list at a particular index
		/// </summary>
		/// <param name="i">The list to get</param>
		/// <returns>The list at index i</returns>
		public AlertEventList this[int i]
		{
			get
			{
				return alerts[i];
			}
		}

		/// <summary>
		/// Stop new events being added to the alert mesage list
		/// </summary>
		public void Stop()
		{
			started = false;
		}

		/// <summary>
		/// Indicates whether the alert list is adding new events
		/// </summary>
		private bool started = true;

		/// <summary>
		/// Start to import new IEventReports as alert event lists
		/// </summary>
		public void Start()
		{
			started = true;
		}

		/// <summary>
		/// Reset the alert manager to empty state, removing all alerts
		/// </summary>
		public void Reset()
		{
			// The log handler is detached while the lists are emptied and attached again afterwards.
			log.NewEvent -= new EventReportHandler(logger_NewEvent);
			foreach (AlertEventList list in alerts)
			{
				UnhookList(list);
			}
			alerts.Clear();
			log.NewEvent += new EventReportHandler(logger_NewEvent);
		}

		/// <summary>
		/// Determine whether an event will be turned into an alert
		/// </summary>
		/// <param name="alert">The alert event</param>
		/// <returns>true if the event is an alert type and not blocked</returns>
        private bool AcceptAlert(IEventReport alert)
        {
            // Throws if App is null. Names in BlockedApps must be stored in lower case to match.
            return (alert.Type == EventType.Warning || alert.Type == EventType.Error) && !BlockedApps.Contains(alert.App.ToLower());
        }

		/// <summary>
		/// Hook up event handlers to the alert event list
		/// </summary>
		/// <param name="list">The alert event list</param>
		private void HookList(AlertEventList list)
		{
			list.AlertAcknowledged += new EventHandler(alertList_AlertAcknowledged);
			list.AlertCleared += new EventHandler(alertList_AlertCleared);
		}

		/// <summary>
		/// Remove event handlers to the alert event list
		/// </summary>
		/// <param name="list">The alert event list</param>
		private void UnhookList(AlertEventList list)
		{
			list.AlertAcknowledged -= new EventHandler(alertList_AlertAcknowledged);
			list.AlertCleared -= new EventHandler(alertList_AlertCleared);
		}

		/// <summary>
		/// Handler invoked when a new event is generated in the log
		/// </summary>
		/// <param name="report">The event that has occured</param>
		private void logger_NewEvent(IEventReport report)
		{
			// Events arriving while stopped are dropped, not queued.
			if (!started || !AcceptAlert(report))
			{
				return;
			}
			// see if we can convert the received report to an alert report
			AlertEvent alert = report as AlertEvent;
			if (alert == null)
			{
				// convert it
				alert = new AlertEvent(report);
			}
			if (!alert.Visible)
			{
				// this alert is marked as hidden
				return;
			}

			AlertEventList found = null;
			foreach (AlertEventList list in alerts)
			{
                // A list is matched by the source of its newest alert, so an emptied list can
                // never be matched again.
                if (list.Count > 0 && list[0].Source == alert.Source)
                {
                    found = list;
                    break;
                }
			}
			if (found == null)
			{
				found = new AlertEventList();
				HookList(found);
				// New source lists go to the front so the collection stays most recently created
				// first.
				alerts.Insert(0, found);
			}
			AlertManager.Operation op = found.Add(alert);
			FireEvent(op);
		}

		/// <summary>
		/// Process events from the alert event list, indicating the list has been cleared
		/// </summary>
		/// <param name="sender">The object that fired the event, in this case an AlertEventList</param>
		/// <param name="e">Unused event arguments</param>
		private void alertList_AlertCleared(object sender, EventArgs e)
		{
			AlertEventList list = (AlertEventList)sender;
			if (list.Count == 0)
			{
				// An emptied list is dropped, so a later alert from the same source starts a new
				// list. It is not unhooked here.
				alerts.Remove(list);
			}
			FireEvent(AlertManager.Operation.Cleared);
		}

		/// <summary>
		/// Process events from the alert event list, indicating the list has been acknowledged
		/// </summary>
		/// <param name="sender">The object that fired the event, in this case an AlertEventList</param>
		/// <param name="e">Unused event arguments</param>
		private void alertList_AlertAcknowledged(object sender, EventArgs e)
		{
			FireEvent(AlertManager.Operation.Acknowledged);
		}

		/// <summary>
		/// Signal any handlers with this instance
		/// </summary>
		/// <param name="op">describes the operation that has occurred on the alert event list for which the manager is interested</param>
		private void FireEvent(AlertManager.Operation op)
		{
			// Copying the delegate keeps a handler removed on another thread from leaving a null
			// between the check and the call.
			AlertsChangedHandler handler = AlertsChanged;
			if (handler != null)
			{
				handler(this, op);
			}
		}
	}
}
