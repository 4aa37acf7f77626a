using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Implements a label in the negative colour set, for use on the LD6 LCD console.
    /// </summary>
    public class LD6LCDLabel : Label
    {
        #region Custom dependency properties

        /// <summary>
        /// Dependency property for the IsUpdating property. Some of the supported LD6 LCD user controls change appearance depending on the IsUpdating property.
        /// </summary>
        private static DependencyProperty IsUpdatingProperty
            = DependencyProperty.Register("IsUpdating", typeof(bool), typeof(LD6LCDLabel));

        /// <summary>
        /// Optional property which indicates if the state of the item the LD6LCDLabel represents is
        /// still being updated.
        /// </summary>
        public bool IsUpdating
        {
            // XAML and bindings call GetValue and SetValue directly and bypass this wrapper, so no
            // logic should be added to it.
            get { return (bool)GetValue(IsUpdatingProperty); }
            set { SetValue(IsUpdatingProperty, value); }
        }
        #endregion

        #region Construction

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LD6LCDLabel()
        {
            MillimeterToPixelConverter millimeterToPixelConverter =
                new MillimeterToPixelConverter();
            // This uses the same 3.5 conversion as the text box and text block, so label text
            // matches the other console text.
            double fontsize =
                (double)millimeterToPixelConverter.Convert(3.5, typeof(double),
                new Object(), System.Globalization.CultureInfo.CurrentUICulture);
            FontSize = fontsize;

            // Setting a value here makes it a local value, which outranks style setters and
            // triggers. Styles can react to IsUpdating in triggers but cannot change it, and only
            // code or bindings can.
            IsUpdating = false;
        }

        /// <summary>
        /// Constructs an LD6LCDLabel with specified content.
        /// </summary>
        public LD6LCDLabel(Object content)
            : this()
        {
            // The content is assigned after this(), so the font size is already applied.
            Content = content;
        }

        #endregion
    }

    /// <summary>
    /// A specialised version of a label, for use in the navigation control display.
    /// </summary>
    /// <remarks>Specialised for custom styling.</remarks>
    public class LD6LCDNavLabel : LD6LCDLabel
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LD6LCDNavLabel() : base() { }
    }

    /// <summary>
    /// A specialised version of a button, for use primarily in the action control display.
    /// </summary>
    /// <remarks>Specialised for custom styling.</remarks>
    public class LD6LCDActionButton : LD6LCDSmallButton
    {

        #region Custom dependency properties

        /// <summary>
        /// Dependency property for the IsFinalStage property. Some of the supported LD6 LCD action buttons change appearance
        /// on the final stage of many-stage actions.
        /// </summary>
        private static DependencyProperty IsFinalStageProperty
            = DependencyProperty.Register("IsFinalStage", typeof(bool), typeof(LD6LCDActionButton));

        /// <summary>
        /// Optional property which indicates if the state of the action being performed by the button is
        /// about to be confirmed by a user.
        /// </summary>
        public bool IsFinalStage
        {
            // No value is set in the constructor, so this defaults to false and, unlike
            // IsUpdating, can be changed by style setters.
            get { return (bool)GetValue(IsFinalStageProperty); }
            set { SetValue(IsFinalStageProperty, value); }
        }
        #endregion

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LD6LCDActionButton() : base() { }
    }

    /// <summary>
    /// A specialised version of a label, for use primarily in the action control display.
    /// </summary>
    /// <remarks>Specialised for custom styling.</remarks>
    public class LD6LCDActionLabel : LD6LCDLabel
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LD6LCDActionLabel() : base() { }
    }

    /// <summary>
    /// A specialised version of a label, for use primarily in name-value pair control displays.
    /// </summary>
    /// <remarks>Specialised for custom styling.</remarks>
    public class LD6LCDNVPairNameLabel : LD6LCDLabel
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LD6LCDNVPairNameLabel() : base() { }
    }

    /// <summary>
    /// A specialised version of a label, for use primarily in name-value pair control displays.
    /// </summary>
    /// <remarks>Specialised for custom styling.</remarks>
    public class LD6LCDNVPairValueLabel : LD6LCDLabel
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LD6LCDNVPairValueLabel() : base() { }
    }

    /// <summary>
    /// A specialised version of a label, for use primarily in 'Updating' displays.
    /// </summary>
    /// <remarks>Specialised for custom styling.</remarks>
    public class LD6LCDUpdatingLabel : LD6LCDNVPairValueLabel
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LD6LCDUpdatingLabel() : base() { }
    }

    /// <summary>
    /// A specialised version of a label, specifically for use in display of group headers.
    /// </summary>
    /// <remarks>Specialised for custom styling.</remarks>
    public class LD6LCDHeaderLabel : LD6LCDLabel
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LD6LCDHeaderLabel() : base() { }
    }
}
