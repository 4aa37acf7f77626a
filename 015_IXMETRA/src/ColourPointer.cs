/*
 * Defines colours that switch among day, night, dusk and bright variants, and a set that switches
 * every colour it created to one mode at once. Each DayNightColour points its Reference at the
 * variant for its current mode. Changing the mode or the active variant re-points Reference
 * straight away. A DayNightColourSet keeps the colours made through InitColour. Each mode change
 * applies to all of them and then raises one application-wide static event. That event is shared
 * by every set, because ColoursChanged subscribes to it directly. StandardColourSet is the default
 * application set and supplies five named colours.
 */
using System;
using System.Collections.Generic;


namespace IXMETRA
{
	/// <summary>
	/// The starting Reference is the day colour, to match the starting Day mode.
	/// </summary>
	public class DayNightColour : ColourPointer
	{
		public enum Mode { Day = 0, Night, Dusk, Bright };

		/// <summary>
		/// Static, so it is one event for the whole application that every DayNightColourSet
		/// forwards to.
		/// </summary>
		static public event EventHandler AppColoursChanged;
						
		static private DayNightColourSet application = new StandardColourSet();
		
		private Mode mode;
		
		private IColour day;
		private IColour night;
		private IColour dusk;
		private IColour bright;
		
		//
		// Constructor
		//
		
		public DayNightColour(int ident, string name, IColour _day, IColour _night) : base(ident, name, _day)
		{
			// Without explicit dusk and bright variants, dusk uses the night colour and bright
			// uses the day colour.
			day = _day;
			night = _night;
			dusk = _night;
			bright = _day;
			mode = Mode.Day;
		}
		
		public DayNightColour(int ident, string name, IColour _day, IColour _night, IColour _dusk) : base(ident, name, _day)
		{
			day = _day;
			night = _night;
			dusk = _dusk;
			bright = _day;
			mode = Mode.Day;
		}

		public DayNightColour(int ident, string name, IColour _day, IColour _night, IColour _dusk, IColour _bright) : base(ident, name, _day)
		{
			day = _day;
			night = _night;
			dusk = _dusk;
			bright = _bright;
			mode = Mode.Day;
		}

		//
		//	Properties
		//

		public bool IsDay
		{
			get { return mode == Mode.Day; }
			// Setting IsDay to false selects Night. Setting any other flag to false selects Day.
			set { TheMode = value ? Mode.Day : Mode.Night; }
		}

		public bool IsNight
		{
			get { return mode == Mode.Night; }
			set { TheMode = value ? Mode.Night : Mode.Day; }
		}

		public bool IsDusk
		{
			get { return mode == Mode.Dusk; }
			set { TheMode = value ? Mode.Dusk : Mode.Day; }
		}

		public bool IsBright
		{
			get { return mode == Mode.Bright; }
			set { TheMode = value ? Mode.Bright : Mode.Day; }
		}

		public Mode TheMode
		{
			get { return mode; }
			set
			{
				mode = value;
				// Reference is refreshed even when the mode has not changed.
				switch (mode)
				{
					case Mode.Day : { Reference = Day; break; }

					case Mode.Night : { Reference = Night; break; }

					case Mode.Dusk : { Reference = Dusk; break; }

					case Mode.Bright : { Reference = Bright; break; }
				}
			}
		}


		//
		// Colour properties
		//

		public IColour Day
		{
			get { return day; }
			set
			{
				day = value;
				// Reference changes only when this variant is the active one. Otherwise the new
				// colour takes effect on the next switch to its mode.
				if (IsDay)
				{
					Reference = value;
				}
			}
		}

		public IColour Night
		{
			get { return night; }
			set
			{
				night = value;
				if (IsNight)
				{
					Reference = value;
				}
			}
		}

		public IColour Dusk
		{
			get { return dusk; }
			set
			{
				dusk = value;
				if (IsDusk)
				{
					Reference = value;
				}
			}
		}

		public IColour Bright
		{
			get { return bright; }
			set
			{
				bright = value;
				if (IsBright)
				{
					Reference = value;
				}
			}
		}
		
		//
		//	Static
		//

		static public DayNightColourSet Application
		{
			get {  return application; }
			set
			{
				// Swapping the set does not raise AppColoursChanged and does not change the mode
				// of the new set's colours.
				application = value;
			}
		}

		static public void OnAppColoursChanged(object sender)
		{
			EventHandler h = AppColoursChanged;
			if (h != null)
			{
				h(sender, EventArgs.Empty);
			}
		}

	}

	//

	public class DayNightColourSet
	{
		public event EventHandler ColoursChanged
		{
			// Add and remove go to the static event, so subscribing through any set receives
			// changes from every set.
			add { DayNightColour.AppColoursChanged += value; }
			remove { DayNightColour.AppColoursChanged -= value; }
		}

		private DayNightColour.Mode mode;
		private List<DayNightColour> list;

		public DayNightColourSet()
		{
			mode = DayNightColour.Mode.Day;
			list = new List<DayNightColour>();
		}


		//
		//	Properties
		//

		public bool IsDay
		{
			get { return mode == DayNightColour.Mode.Day; }
			set { TheMode = value ? DayNightColour.Mode.Day : DayNightColour.Mode.Night; }
		}

		public bool IsNight
		{
			get { return mode == DayNightColour.Mode.Night; }
			set { TheMode = value ? DayNightColour.Mode.Night : DayNightColour.Mode.Day; }
		}

		public bool IsDusk
		{
			get { return mode == DayNightColour.Mode.Dusk; }
			set { TheMode = value ? DayNightColour.Mode.Dusk : DayNightColour.Mode.Day; }
		}

		public bool IsBright
		{
			get { return mode == DayNightColour.Mode.Bright; }
			set { TheMode = value ? DayNightColour.Mode.Bright : DayNightColour.Mode.Day; }
		}

		public DayNightColour.Mode TheMode
		{
			get { return mode; }
			set
			{
				switch (value)
				{
					case DayNightColour.Mode.Day :
					{
						SetToDay();
						break;
					}

					case DayNightColour.Mode.Night :
					{
						SetToNight();
						break;
					}

					case DayNightColour.Mode.Dusk :
					{
						SetToDusk();
						break;
					}

					case DayNightColour.Mode.Bright :
					{
						SetToBright();
						break;
					}
				}
			}
		}


		//
		//	Public functions
		//

		public void SetToDay()
		{
			// Requests for the mode already in force return early, without touching colours or
			// raising the event.
			if (IsDay) return;

			mode = DayNightColour.Mode.Day;

			foreach (DayNightColour colour in list)
			{
				// Every colour created through InitColour switches. Colours made directly are not
				// in the list and stay as they are.
				colour.IsDay = true;
			}

			OnColoursChanged();
		}

		public void SetToNight()
		{
			if (IsNight) return;

			mode = DayNightColour.Mode.Night;
			
			foreach (DayNightColour colour in list)
			{
				colour.IsNight = true;
			}

			OnColoursChanged();
		}

		public void SetToDusk()
		{
			if (IsDusk) return;

			mode = DayNightColour.Mode.Dusk;
			
			foreach (DayNightColour colour in list)
			{
				colour.IsDusk = true;
			}

			OnColoursChanged();
		}

		public void SetToBright()
		{
			if (IsBright) return;

			mode = DayNightColour.Mode.Bright;
			
			foreach (DayNightColour colour in list)
			{
				colour.IsBright = true;
			}

			OnColoursChanged();
		}

		//
		//	Protected functions
		//

		public virtual void OnColoursChanged()
		{
			DayNightColour.OnAppColoursChanged(this);
		}
		
		protected DayNightColour InitColour(int ident, string name, IColour day, IColour night)
		{
			// For example, InitColour(id, name, d, n) gives dusk = n and bright = d.
			return InitColour(ident, name, day, night, night, day);
		}

		protected DayNightColour InitColour(int ident, string name, IColour day, IColour night, IColour dusk)
		{
			return InitColour(ident, name, day, night, dusk, day);
		}

		protected DayNightColour InitColour(int ident, string name, IColour day, IColour night, IColour dusk, IColour bright)
		{
			DayNightColour colour = new DayNightColour(ident, name, day, night, dusk, bright);
			
			// Registering the colour lets later SetTo calls reach it.
			list.Add(colour);

			return colour;
		}

	}

	//

	public class StandardColourSet : DayNightColourSet
	{
		public DayNightColour Foreground;
		public DayNightColour Background;
		public DayNightColour Good;
		public DayNightColour Warning;
		public DayNightColour Error;

		public StandardColourSet()
		{
			// Idents run from 101 upward in the order below, so Foreground gets 101 and Error gets
			// 105.
			int ident = 101;

			IColour lgreen = new Colour("Light Green", System.Drawing.Color.LimeGreen);

			Foreground = InitColour(ident++, "Foreground", Colour.Black, Colour.White);
			Background = InitColour(ident++, "Background", Colour.White, Colour.Black);
			Good       = InitColour(ident++, "Good",       Colour.Green, lgreen);
			Warning    = InitColour(ident++, "Warning",    Colour.Yellow, Colour.Yellow);
			Error      = InitColour(ident++, "Error",      Colour.Red, Colour.Red);

			// Raised while the static Application field is being initialised, so usually nothing
			// has subscribed yet.
			OnColoursChanged();
		}

	}
}
