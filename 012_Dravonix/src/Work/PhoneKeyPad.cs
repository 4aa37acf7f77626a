/*
 * Offers one shared key object for each button of a numeric entry keypad. The objects are the
 * digits, a dot, a space and a sign toggle. A static constructor creates each key once, before the
 * first property is read. Every property then returns that same instance for the rest of the
 * process, so callers can compare keys by reference.
 */
namespace Dravonix.Work
{
    public static class PhoneKeyPad
    {
        private static PhoneKeyPadKey key0;
        private static PhoneKeyPadKey key1;
        private static PhoneKeyPadKey key2;
        private static PhoneKeyPadKey key3;
        private static PhoneKeyPadKey key4;
        private static PhoneKeyPadKey key5;
        private static PhoneKeyPadKey key6;
        private static PhoneKeyPadKey key7;
        private static PhoneKeyPadKey key8;
        private static PhoneKeyPadKey key9;
        private static PhoneKeyPadKey keyDot;
        private static PhoneKeyPadKey keySpace;
        private static PhoneKeyPadKey keySignReverse;

        /// <summary>
        /// Each digit key is built with the letters printed on the standard telephone keypad. Keys
        /// 7 and 9 carry four letters, and keys 0 and 1 carry none. Dot, space and "+-" carry only
        /// their own label.
        /// </summary>
        static PhoneKeyPad()
        {
            key0 = new PhoneKeyPadKey("0");
            key1 = new PhoneKeyPadKey("1");
            key2 = new PhoneKeyPadKey("2", "A", "B", "C");
            key3 = new PhoneKeyPadKey("3", "D", "E", "F");
            key4 = new PhoneKeyPadKey("4", "G", "H", "I");
            key5 = new PhoneKeyPadKey("5", "J", "K", "L");
            key6 = new PhoneKeyPadKey("6", "M", "N", "O");
            key7 = new PhoneKeyPadKey("7", "P", "Q", "R", "S");
            key8 = new PhoneKeyPadKey("8", "T", "U", "V");
            key9 = new PhoneKeyPadKey("9", "W", "X", "Y", "Z");
            keyDot = new PhoneKeyPadKey(".");
            keySpace = new PhoneKeyPadKey(" ");
            // The sign key's label "+-" is two characters long, unlike every other key, so code
            // that expects one character per key must allow for it.
            keySignReverse = new PhoneKeyPadKey("+-");
        }

        /// <summary>
        /// The properties only hand out the instances made above, so each call returns an object
        /// that already exists.
        /// </summary>
        public static PhoneKeyPadKey Key0
        {
            get
            {
                return key0;
            }
        }

        public static PhoneKeyPadKey Key1
        {
            get
            {
                return key1;
            }
        }

        public static PhoneKeyPadKey Key2
        {
            get
            {
                return key2;
            }
        }

        public static PhoneKeyPadKey Key3
        {
            get
            {
                return key3;
            }
        }

        public static PhoneKeyPadKey Key4
        {
            get
            {
                return key4;
            }
        }

        public static PhoneKeyPadKey Key5
        {
            get
            {
                return key5;
            }
        }

        public static PhoneKeyPadKey Key6
        {
            get
            {
                return key6;
            }
        }

        public static PhoneKeyPadKey Key7
        {
            get
            {
                return key7;
            }
        }

        public static PhoneKeyPadKey Key8
        {
            get
            {
                return key8;
            }
        }

        public static PhoneKeyPadKey Key9
        {
            get
            {
                return key9;
            }
        }

        public static PhoneKeyPadKey KeyDot
        {
            get
            {
                return keyDot;
            }
        }

        public static PhoneKeyPadKey KeySpace
        {
            get
            {
                return keySpace;
            }
        }

        public static PhoneKeyPadKey KeySignReverse
        {
            get
            {
                return keySignReverse;
            }
        }
    }
}
