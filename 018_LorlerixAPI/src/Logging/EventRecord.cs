/*
 * Extends EventReport with a ListViewItem that shows an event as an icon, a time string, its
 * description and a mode text. Constructors given no time take it from
 * EventLogger.TheEventLog.When. The two full constructors first store the report data and then
 * build the item from it.
 */
using System;
using System.Text;
using System.Windows.Forms;

using IXMETRA.IO;
using IXMETRA.Sharp;

namespace Lorlerix.API.Logging
{
	public class EventRecord : EventReport
	{
		ListViewItem item;

		public EventRecord()
		{}

		public EventRecord( string desc, EventType type )
			: this( EventLogger.TheEventLog.When, desc, string.Empty, type )
		{}

		public EventRecord( string desc, string param, EventType type )
			: this( EventLogger.TheEventLog.When, desc, param, type )
		{}

		public EventRecord( DateTime when, string desc, EventType type )
			: this( when, desc, string.Empty, type )
		{}

		/// <summary>
		/// Set must run before the item is built, because GetImageIndex, GetTimeString, Desc and
		/// GetMode all read what it stores. Source is left empty on this path.
		/// </summary>
		public EventRecord( DateTime when, string desc, string param, EventType type )
		{
			Set( desc, when, type, string.Empty, param, null );

			item = new ListViewItem();
			item.ImageIndex = GetImageIndex();
			item.Text = GetTimeString();

			item.SubItems.Add( Desc );
			item.SubItems.Add( GetMode() );
		}

		/// <summary>
		/// Unlike the other constructors, this one keeps the report's Source.
		/// </summary>
		public EventRecord( IEventReport report )
		{
			Set( report.Desc, report.When, report.Type, report.Source, report.Param, null );

			item = new ListViewItem();
			item.ImageIndex = GetImageIndex();
			item.Text = GetTimeString();

			item.SubItems.Add( Desc );
			item.SubItems.Add( GetMode() );
		}

		/// <summary>
		/// Shows only hours, minutes and seconds with a fixed " UTC" suffix, so the date is
		/// dropped; for example 9:05:07 gives "09:05:07 UTC".
		/// </summary>
		public string GetTimeString()
		{
			DateTime dt = When;
			return string.Format( "{0:00}:{1:00}:{2:00} UTC", dt.Hour, dt.Minute, dt.Second );
		}

		/// <summary>
		/// An event type that is not listed gives an empty string, which becomes an empty third
		/// column.
		/// </summary>
		public string GetMode()
		{
			StringBuilder sb = new StringBuilder();

			switch ( Type )
			{
				case EventType.AlarmWarning:
					sb.Append( "Warning Alarm" );
                    break;
                case EventType.AlarmWarning_AlreadyAcknowledged:
                    sb.Append("Warning Alarm Acknowledged");
                    break;
                case EventType.AlarmError:
                    sb.Append("Error Alarm");
                    break;
                case EventType.AlarmFailure:
                    sb.Append("Error Alarm Acknowledged");
                    break;
                case EventType.AlarmCleared:
                    sb.Append("Alarm Cleared");
                    break;
                case EventType.ConfigurationChanged:
                    sb.Append("Configuration Changed");
                    break;
                case EventType.SystemUpdated:
                    sb.Append("System Updated");
                    break;
                case EventType.Information:
                    sb.Append("Information");
					break;
				case EventType.SystemException:
					sb.Append( "System Exception" );
					break;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Index into the list view's image list: 0 for information, configuration, update and any
		/// other type; 1 for acknowledged warning, failure and cleared; 2 for warning; 3 for error
		/// and system exception.
		/// </summary>
		public int GetImageIndex()
		{
			switch ( Type )
			{
				case EventType.AlarmWarning:
					return 2;
				case EventType.AlarmWarning_AlreadyAcknowledged:
					return 1;
				case EventType.AlarmError:
					return 3;
				case EventType.SystemException:
					return 3;
				case EventType.AlarmFailure:
					return 1;
				case EventType.AlarmCleared:
                    return 1;
                case EventType.ConfigurationChanged:
                case EventType.SystemUpdated:
                case EventType.Information:
					return 0;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Null when the parameterless constructor was used, because only the other constructors
		/// build the item.
		/// </summary>
		public ListViewItem Item { get { return item; } }
	}
}
