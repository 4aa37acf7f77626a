/*
 * Simulates keyboard input for the focused WPF element, including multi-tap text entry from a
 * phone-style keypad. A single static instance holds the multi-tap state: the last key, the index
 * of the next character for that key, and the time of the last press. Cycle must be called
 * repeatedly. Once more than the timeout has passed since the last keypad press, it returns the
 * shared input state to Idle and restarts the character index. Every simulated press raises
 * SimulatedKeyPress, and changes between Idle and Active raise InputStateChanged.
 */
namespace Dravonix.Work
{
	using System;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Threading;
	using IXMETRA;
	using IXMETRA.Sharp;

	/*========================================================================*/

	public class InputSystem : IInputSystem
	{
		/// <summary>
		/// Longest pause, in milliseconds, between presses of the same key that still steps on to
		/// that key's next character.
		/// </summary>
		private static double keyPressTimeOutMS = 600;

		private const TextInputState initialInputState = TextInputState.Idle;
		/// <summary>
		/// Static state shared by everything in the process. It is changed only through
		/// SetInputState, so listeners hear about every transition.
		/// </summary>
		private static TextInputState inputState = initialInputState;

		/// <summary>
		/// The one instance. The constructor is private, so Instance and the static Cycle always
		/// work on this same object.
		/// </summary>
		private static InputSystem inputSystem = new InputSystem();
		private static event EventHandler SimulatedKeyPressEvent;
		private static event EventHandler InputStateChangedEvent;

		private double lastInputTimeMS;
		private PhoneKeyPadKey lastKey;
		private int keyIndex;

		/*======================================================================*/

		public static void Cycle(object sender, EventArgs args)
		{
			inputSystem.Cycle();
		}

		/*======================================================================*/

		public static IInputSystem Instance
		{
			get => inputSystem;
		}

		/*======================================================================*/

		public static event EventHandler SimulatedKeyPress
		{
			add => SimulatedKeyPressEvent += value;
			remove => SimulatedKeyPressEvent -= value;
		}

		/*======================================================================*/

		private static void OnSimulatedKeyPress()
		{
			// Fired with null as the payload for plain text input. The other overloads pass the
			// simulated Key or PhoneKeyPadKey instead.
			Utility.FireHandler(SimulatedKeyPressEvent, null);
		}

		/*======================================================================*/

		private static void OnSimulatedKeyPress(Key key)
		{
			Utility.FireHandler(SimulatedKeyPressEvent, key);
		}

		/*======================================================================*/

		private static void OnSimulatedKeyPress(PhoneKeyPadKey key)
		{
			Utility.FireHandler(SimulatedKeyPressEvent, key);
		}

		/*======================================================================*/

		public static TextInputState InputState
		{
			get => inputState;
		}

		/*======================================================================*/

		public static event EventHandler InputStateChanged
		{
			add { InputStateChangedEvent += value; }
			remove { InputStateChangedEvent -= value; }
		}

		/*======================================================================*/

		private static void SetInputState(TextInputState state)
		{
			// Setting the current state again does nothing, so the event fires only on real
			// transitions.
			if (state == inputState)
				return;

			inputState = state;

			Utility.FireHandler(InputStateChangedEvent, null);
		}

		/*======================================================================*/

		private InputSystem() { }

		/*======================================================================*/

		public void Cycle()
		{
			// Until the first keypad press, lastInputTimeMS is 0, so dt is simply the current age.
			var dt = Timer.AgeMS - this.lastInputTimeMS;

			if (dt > keyPressTimeOutMS)
			{
				SetInputState(TextInputState.Idle);
				this.keyIndex = 0;
			}
		}

		/*======================================================================*/

		public void SimulateTextInput(string key)
		{
			// Without a focused element there is no target for the text, so nothing is sent and no
			// event fires.
			var e = Keyboard.FocusedElement;

			if (e == null)
				return;

			var args = new System.Windows.Input.TextCompositionEventArgs(Keyboard.PrimaryDevice,
				new System.Windows.Input.TextComposition(InputManager.Current, e, key));

			args.RoutedEvent = UIElement.TextInputEvent;

			// Posts the input at Input priority and the notification at Background priority.
			// Background is lower, so listeners are told only after the text has been processed.
			var dispatcher = Dispatcher.CurrentDispatcher;

			if (dispatcher == null)
			{
				System.Windows.Input.InputManager.Current.ProcessInput(args);
				OnSimulatedKeyPress();
			}
			else
			{
				dispatcher.BeginInvoke(new System.Action(() =>
	                {
		                PerformProcessInput(args);
	                }),
					DispatcherPriority.Input);

				dispatcher.BeginInvoke(new System.Action(() =>
				{
					OnSimulatedKeyPress();
				}),
					DispatcherPriority.Background);
			}
		}

		/*======================================================================*/

		private void PerformProcessInput(System.Windows.Input.TextCompositionEventArgs args)
		{
			System.Windows.Input.InputManager.Current.ProcessInput(args);
		}

		/*======================================================================*/

		public void SimulateKey(Key key)
		{
			var keyActiveSource = Keyboard.PrimaryDevice.ActiveSource;

			if (keyActiveSource == null)
				return;

			// Sends a key-down and then a key-up with timestamp 0 to the active presentation
			// source. If there is no active source, nothing is sent.
			var arg = new KeyEventArgs(Keyboard.PrimaryDevice, keyActiveSource, 0, key);
			arg.RoutedEvent = Keyboard.KeyDownEvent;
			System.Windows.Input.InputManager.Current.ProcessInput(arg);

			arg = new KeyEventArgs(Keyboard.PrimaryDevice, keyActiveSource, 0, key);
			arg.RoutedEvent = Keyboard.KeyUpEvent;
			System.Windows.Input.InputManager.Current.ProcessInput(arg);

			OnSimulatedKeyPress(key);
		}

		/*======================================================================*/

		public void SimulateKey(PhoneKeyPadKey key, bool isNumericOnly)
		{
			// Compares key labels. The default lastKey has a null label, so the very first press
			// always counts as a new key.
			var isNewKey = (key.Key != this.lastKey.Key);
			this.lastKey = key;

			if (isNumericOnly)
			{
				// In numeric mode, only entry 0 is sent, which is the key's own label. The
				// multi-tap index is not touched.
				SimulateTextInput(key[0]);
			}
			else
			{
				// Switching to another key during active entry restarts at that key's first
				// character. The state goes Idle and then back to Active, so InputStateChanged
				// fires twice.
				if ((isNewKey) && (inputState == TextInputState.Active))
				{
					this.keyIndex = 0;
					SetInputState(TextInputState.Idle);
				}

				SetInputState(TextInputState.Active);
				// Wrap-around. For example, a key with Length 4 sends entries 0, 1, 2, 3 on
				// successive presses, and the fifth press goes back to entry 0.
				if (this.keyIndex >= key.Length)
					this.keyIndex = 0;

				// A key with no extra characters sends its label every time and keeps the index at
				// 0.
				if (key.Length == 1)
				{
					SimulateTextInput(key.Key);
					this.keyIndex = 0;
				}
				else
				{
					SimulateTextInput(key[this.keyIndex++]);
				}
			}

			// Timestamp that Cycle measures the timeout from, taken for both numeric and multi-tap
			// presses.
			this.lastInputTimeMS = Timer.AgeMS;
		}

		/*======================================================================*/

		public void SignReverse()
		{
			// Sends no input. It only raises SimulatedKeyPress with the sign-reverse key as the
			// payload.
			OnSimulatedKeyPress(PhoneKeyPad.KeySignReverse);
		}

		/*======================================================================*/

	}
}
