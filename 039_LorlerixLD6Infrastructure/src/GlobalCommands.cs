using System.Windows.Input;

namespace Lorlerix.LD6.Infrastructure
{
    /// <summary>
    /// Encapsulates all known RoutedUICommands for the global events.
    /// </summary>
    public class GlobalCommands
    {
// Routed Commands do not use event handles (save for storyboards).
// They must be defined in the global class to allow multiple usages of similar
// command mappings.
#pragma warning disable
        /// <summary>
        /// Gets the settings command.
        /// </summary>
        /// <remarks>Shortcut is CTRL+S</remarks>
        public static RoutedUICommand SettingsCommand { get; private set; }

        /// <summary>
        /// Gets the theme command.
        /// </summary>
        public static RoutedUICommand ThemeCommand { get; private set; }

        /// <summary>
        /// Gets the exit command.
        /// </summary>
        /// <remarks>
        /// Shortcut is CTRL+NumPad5
        /// </remarks>
        public static RoutedUICommand ExitCommand { get; private set; }

        /// <summary>
        /// Gets the help command.
        /// </summary>
        /// <remarks>Shortcut is F1</remarks>
        public static RoutedUICommand HelpCommand { get; private set; }

        /// <summary>
        /// Gets the about command.
        /// </summary>
        /// <remarks>Shortcut is CTRL+A</remarks>
        public static RoutedUICommand AboutCommand { get; private set; }

        /// <summary>
        /// Gets the «ThemeItemUpdateCommand».
        /// </summary>
        public static RoutedUICommand ThemeItemUpdateCommand { get; private set; }
#pragma warning restore

        /// <summary>
        /// Initializes the <see cref="GlobalCommands"/> class.
        /// </summary>
        static GlobalCommands()
        {
            InitialiseCommands();
        }

        /// <summary>
        /// Initialises the commands.
        /// </summary>
        /// <remarks>
        /// Initialize all commands here to make sure we can register the input binding for certain commands
        /// </remarks>
        private static void InitialiseCommands()
        {
            // Initialize all commands here to make
            // sure we can register the input binding for certain commands

            InputGestureCollection settingsGestureCollection = new InputGestureCollection();
            // The gesture is Ctrl+D, while its display text and the summary say Ctrl+S.
            settingsGestureCollection.Add(new KeyGesture(Key.D, ModifierKeys.Control, "Ctrl+S"));
            SettingsCommand = new RoutedUICommand("LD6 Settings", "Settings", typeof(GlobalCommands), settingsGestureCollection);

            ThemeCommand = new RoutedUICommand();

            settingsGestureCollection = new InputGestureCollection();
            settingsGestureCollection.Add(new KeyGesture(Key.NumPad5, ModifierKeys.Control, "Ctrl+NumPad5"));
            ExitCommand = new RoutedUICommand("Escape Application", "Exit", typeof(GlobalCommands), settingsGestureCollection);

            settingsGestureCollection = new InputGestureCollection();
            settingsGestureCollection.Add(new KeyGesture(Key.A, ModifierKeys.Control, "Ctrl+A"));
            AboutCommand = new RoutedUICommand("About Application", "About", typeof(GlobalCommands), settingsGestureCollection);

            ThemeItemUpdateCommand = new RoutedUICommand();

            settingsGestureCollection = new InputGestureCollection();
            settingsGestureCollection.Add(new KeyGesture(Key.F1, ModifierKeys.None, "F1"));
            // Registered last, though it is declared before About; all commands are created in the
            // static constructor before first use.
            HelpCommand = new RoutedUICommand("About Program", "Help", typeof(GlobalCommands), settingsGestureCollection);
        }
    }
}
