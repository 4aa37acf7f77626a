/*
 * View model for an on-screen keyboard. It builds one command per key, binds them to the base's
 * properties and forwards presses to the input system, recording the time of the last input.
 * Update, called periodically, collapses a visible keyboard after 10 seconds without input unless
 * ForceOpen opened it. Open and Close clear that forced state. Digits, dot and space take the
 * phone-keypad path, which honours IsNumericOnly; tab and backspace take the plain Key path.
 */
using System.Windows;
using System.Windows.Input;
using IXMETRA;
using Dravonix.Work;

namespace Dravonix.Model
{
    public class OSKModel : OSKBase
    {
        private ActionCommand key0;
        private ActionCommand key1;
        private ActionCommand key2;
        private ActionCommand key3;
        private ActionCommand key4;
        private ActionCommand key5;
        private ActionCommand key6;
        private ActionCommand key7;
        private ActionCommand key8;
        private ActionCommand key9;
        private ActionCommand keyDot;
        private ActionCommand keySpace;
        private ActionCommand keyTab;
        private ActionCommand keyBackspace;
        private ActionCommand keySignReverse;
        private ActionCommand openClose;

        private IInputSystem input;
        /// <summary>
        /// Timer.AgeMS at the last key press or opening; the auto-hide timeout is measured from
        /// here.
        /// </summary>
        private double lastInputTimeMS;

        /// <summary>
        /// Set only by the Key overload; phone-keypad presses leave it unchanged.
        /// </summary>
        private Key lastKeyPress;

        /// <summary>
        /// While true, Update never auto-hides the keyboard. OnOpenClose does not touch the flag,
        /// so it persists across toggles until Open or Close.
        /// </summary>
        private bool forceOpen;

        public OSKModel(IInputSystem input)
        {
            this.input = input;
            key0 = new ActionCommand(Action.Create<PhoneKeyPadKey>(OperateKey, PhoneKeyPad.Key0));
            key1 = new ActionCommand(Action.Create<PhoneKeyPadKey>(OperateKey, PhoneKeyPad.Key1));
            key2 = new ActionCommand(Action.Create<PhoneKeyPadKey>(OperateKey, PhoneKeyPad.Key2));
            key3 = new ActionCommand(Action.Create<PhoneKeyPadKey>(OperateKey, PhoneKeyPad.Key3));
            key4 = new ActionCommand(Action.Create<PhoneKeyPadKey>(OperateKey, PhoneKeyPad.Key4));
            key5 = new ActionCommand(Action.Create<PhoneKeyPadKey>(OperateKey, PhoneKeyPad.Key5));
            key6 = new ActionCommand(Action.Create<PhoneKeyPadKey>(OperateKey, PhoneKeyPad.Key6));
            key7 = new ActionCommand(Action.Create<PhoneKeyPadKey>(OperateKey, PhoneKeyPad.Key7));
            key8 = new ActionCommand(Action.Create<PhoneKeyPadKey>(OperateKey, PhoneKeyPad.Key8));
            key9 = new ActionCommand(Action.Create<PhoneKeyPadKey>(OperateKey, PhoneKeyPad.Key9));
            keyDot = new ActionCommand(Action.Create<PhoneKeyPadKey>(OperateKey, PhoneKeyPad.KeyDot));
            keySpace = new ActionCommand(Action.Create<PhoneKeyPadKey>(OperateKey, PhoneKeyPad.KeySpace));
            keySignReverse = new ActionCommand(Action.Create(OnSignReverse));
            keyTab = new ActionCommand(Action.Create<Key>(OperateKey, Key.Tab));
            keyBackspace = new ActionCommand(Action.Create<Key>(OperateKey, Key.Back));
            openClose = new ActionCommand(Action.Create(OnOpenClose));

            Key0 = key0;
            Key1 = key1;
            Key2 = key2;
            Key3 = key3;
            Key4 = key4;
            Key5 = key5;
            Key6 = key6;
            Key7 = key7;
            Key8 = key8;
            Key9 = key9;
            KeyDot = keyDot;
            KeyTab = keyTab;
            OpenClose = openClose;
            KeyBackspace = keyBackspace;
            KeySpace = keySpace;
            KeySignReverse = keySignReverse;
            // The keyboard starts hidden.
            KeyboardVisibility = Visibility.Collapsed;
        }

        public void Update()
        {
            if (KeyboardVisibility == Visibility.Visible && !forceOpen)
            {
                // Example: opened at AgeMS 5000 with no further input; an Update at 15001 gives
                // 10001 > 10000 and collapses it, while at 15000 it stays open.
                double age = Timer.AgeMS - lastInputTimeMS;

                if (age > 10000)
                {
                    KeyboardVisibility = Visibility.Collapsed;
                }
            }
        }

        public void ForceOpen()
        {
            KeyboardVisibility = Visibility.Visible;
            forceOpen = true;
        }

        public void Open()
        {
            KeyboardVisibility = Visibility.Visible;
            // Resetting the input time starts the 10-second timeout now, so an old timestamp
            // cannot make the next Update hide the keyboard at once.
            lastInputTimeMS = Timer.AgeMS;
            forceOpen = false;
        }

        public void Close()
        {
            KeyboardVisibility = Visibility.Collapsed;
            forceOpen = false;
        }

        private void OnOpenClose()
        {
            if (KeyboardVisibility == Visibility.Visible)
            {
                KeyboardVisibility = Visibility.Collapsed;
            }
            else
            {
                KeyboardVisibility = Visibility.Visible;
                // Same reset as Open, so reopening by toggle gets a full timeout.
                lastInputTimeMS = Timer.AgeMS;
            }
        }

        private void OnSignReverse()
        {
            input.SignReverse();
        }

        private void OperateKey(Key key)
        {
            lastKeyPress = key;
            input.SimulateKey(key);
            lastInputTimeMS = Timer.AgeMS;
        }

        private void OperateKey(PhoneKeyPadKey key)
        {            
            // The base's IsNumericOnly flag is passed through to the input system with the keypad
            // key.
            input.SimulateKey(key, IsNumericOnly);
            lastInputTimeMS = Timer.AgeMS;
        }
    }
}
