/*
 * Draws a breadcrumb row of back buttons, one Item per visited page, laid out left to right from
 * the menu position. AddItem drops any earlier item for the same page, then appends the new one
 * with a fresh ident stored in its button's Tag. A click looks that ident up, removes the clicked
 * item and everything after it, and switches to the clicked item's page. Calculate sizes the
 * buttons to a common width, lays them out, hides the last item's button in favour of its label,
 * and applies the shared colours.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IXMETRA;
using IXMETRA.AppDefn;
using Lorlerix.API;

namespace Lorlerix.Work
{
    public class NavBar : ControlComponent
    {
        public static ClockTick Timer = new ClockTick();
        /// <summary>
        /// Set to 1.5 in the constructor; it is read and written only through the ReadingDistance
        /// property.
        /// </summary>
        double readingDistance;
        private bool smallScreen;

        /// <summary>
        /// Items in display order; the last one stands for the current page and is shown as a label
        /// rather than a button.
        /// </summary>
        private List<Item> items;
        private int menuX;
        private int menuBase;
        private int buttonHeight;
        private double buttonReqHeight;
        private int nextIdent;

        public NavBar(int threadID)
            : base(threadID)
        {
            smallScreen = false;
            DoubleBuffered = true;

            ReadingDistance = 1.5;
            items = new List<Item>();

            // Hooks CheckForRedraw into the UI timer's cycle list; in this class that method is
            // virtual and empty.
            IXMETRA.Timer.UI.AddCycle(IXMETRA.Action.CreateHandler(new ActionDelegate(CheckForRedraw)));

            menuX = 0;
            menuBase = 0;
        }

        public void UpdateFont()
        {
            Font f = Scaler.Standard.ButtonFont;
            foreach (Item i in items)
            {
                i.MyButton.Font = f;
                i.MyLabel.Font = f;
            }
        }

        public void OnClick(Object sender, EventArgs args)
        {
            // The button's Tag holds the ident written by Item.Ident, so it unboxes to int.
            var b = (Button) sender;
            int id = (int) b.Tag;
            // FindItem turns the ident into a list position; -1 means no match, and the click then
            // changes nothing.
            int ident = FindItem(id);
            if (ident < 0)
                return;

            // The page is taken before the loop because the clicked item itself is removed.
            Page page = items[ident].MyPage;
            int lower = items.Count;
            // Removes items from the end down to the clicked index inclusive. Example: with items
            // A, B, C and a click on B (index 1), C and then B are removed, only A remains, and
            // B's page is shown.
            for (int i = lower - 1; i >= ident; --i)
            {
                Item item = items[i];
                Controls.Remove(item.MyButton);
                Controls.Remove(item.MyLabel);
                items.Remove(item);
            }
            ChangePage(page);
        }

        public void ChangePage(Page page)
        {
            // A null page is ignored, leaving the current page as it is.
            if (page == null)
                return;
            page.ChangeToMe();
        }

        public void Clear()
        {
            foreach (Item i in items)
            {
                Controls.Remove(i.MyButton);
                Controls.Remove(i.MyLabel);
            }
            items.Clear();
        }

        public void AddItem(Item item)
        {
            // Any earlier item for the same Page object, compared by reference, is removed first,
            // so a page appears at most once; looping downward keeps the remaining indexes valid
            // during removal.
            int lower = items.Count;
            for (int i = lower - 1; i >= 0; --i)
            {
                if (ReferenceEquals(items[i].MyPage, item.MyPage))
                {
                    Controls.Remove(items[i].MyButton);
                    Controls.Remove(items[i].MyLabel);
                    items.Remove(items[i]);
                }
            }

            items.Add(item);
            Controls.Add(item.MyButton);
            Controls.Add(item.MyLabel);
            item.MyButton.Font = Scaler.Standard.ButtonFont;
            item.MyLabel.Font = Scaler.Standard.ButtonFont;

            // Ident comes from a counter that only rises, so it starts at 1 and no two items
            // hold the same ident.
            item.Ident = ++nextIdent;
            item.MyButton.Click += OnClick;
            SetRedraw();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public int ButtonHeight
        {
            get { return buttonHeight;  }
        }

        public int BaseLine
        {
            get { return menuBase;  }
        }

        public int StandardX
        {
            get { return menuX; }
        }

        public double ReadingDistance
        {
            get { return readingDistance; }
            set { readingDistance = value; }
        }

        public override Size Calculate(Graphics g, Size available)
        {
            // A width below 1000 counts as a small screen; the only effect is five spaces of
            // padding before the button text instead of four.
            if (available.Width < 1000)
            {
                smallScreen = true;
            }
            else
            {
                smallScreen = false;
            }

            // Calculate button height.
            InitButtonFont();

            // Calculate button width.
            int n = items.Count;
            int maxWidth = 0;
            int maxHeight = 0;
            {
                // The last item is skipped because its button is hidden. Only AutoSize buttons set
                // the target size, and the widest one supplies both width and height. Example:
                // buttons 80 and 120 wide followed by a label item give maxWidth 120, so the 80
                // button is widened to 120 and takes the other button's height.
                for (int i = 0; i < n - 1; ++i)
                {
                    Item item = items[i];
                    if (item.MyButton.Width > maxWidth && item.MyButton.AutoSize)
                    {
                        maxHeight = item.MyButton.Height;
                        maxWidth = item.MyButton.Width;
                    }
                }
                for (int i = 0;
                     i < n - 1;
                     ++i)
                {
                    Item item = items[i];
                    if (item.MyButton.Width < maxWidth)
                    {
                        item.MyButton.Width = maxWidth;
                        item.MyButton.Height = maxHeight;
                    }
                }
            }

            // Set positions.
            int x = menuX; // insets
            // The row's top lies one button height above the base line, using the height that
            // InitButtonFont has just fixed.
            int y = menuBase - ButtonHeight;
            for (int i = 0; i < n; ++i)
            {
                Item item = items[i];

                // position the button
                Point pos = new Point(x, y);
                item.MyButton.Location = pos;
                item.MyButton.Font = Scaler.Standard.ButtonFont;

                if (i == n - 1)
                {
                    // The last item does not have a button.
                    item.MyButton.Visible = false;

                    item.MyLabel.Visible = true;
                    item.MyLabel.Font = Scaler.Standard.ButtonFont;
                    // The label sits 8 pixels lower than a button at the same x would.
                    Point p = new Point(x, y + 8);
                    item.MyLabel.Location = p;
                }
                else
                {
                    if (smallScreen)
                    {
                        // The text is rebuilt from the label on every pass, replacing the padding
                        // set in the Item constructor.
                        item.MyButton.Text = "     " + item.MyLabel.Text;
                    }
                    else
                    {
                        item.MyButton.Text = "    " + item.MyLabel.Text;
                    }

                    item.MyButton.Visible = true;
                    item.MyLabel.Visible = false;
                }
                // x advances by each button's width, so each item starts where the previous button
                // ended.
                x += item.MyButton.Width;
            }

            foreach (Item i in items)
            {
                Color col = LorlerixColours.TheColours.ButtonBack.TheColour;
                i.MyButton.BackColor = col;
                col = LorlerixColours.TheColours.ButtonFore.TheColour;
                i.MyButton.ForeColor = col;

                col = LorlerixColours.TheColours.ButtonFore.TheColour;
                i.MyLabel.ForeColor = col;
                col = Color.Transparent;
                i.MyLabel.BackColor = col;
            }

            // indicate the vertical space needed.
            Size s = available;

            // The full available size is returned unchanged as the space needed.
            return s;
        }

        public override void Draw(Graphics g)
        {
            Rectangle r = ClientRectangle;
            // The background is painted over the whole client area before the base class draws.
            LorlerixColours.TheColours.PaintBackground(this, g, r);
            base.Draw(g);
        }

        public int FindItem(int ident)
        {
            // The search stops before the last item, whose button is hidden, so that item's ident
            // gives -1; an empty list also gives -1.
            int n = items.Count - 1;
            for (int i = 0; i < n; ++i)
            {
                if (items[i].Ident == ident)
                    return i;
            }
            return -1;
        }

        public virtual void CheckForRedraw()
        {
        }

        public override void Cycle()
        {
        }

        public void InitButtonFont()
        {
            // With no items, the height is 1.4 times the button font height, so a font height of
            // 20 gives 28; otherwise the first item's button height is used.
            if (Count < 1)
            {
                buttonHeight = (int) (1.4 * Scaler.Standard.ButtonFont.Height);
            }
            else
            {
                buttonHeight = items[0].MyButton.Height;
            }
        }

        public void SetMenuPosn(int x, int y)
        {
            // menuX is the left edge of the row and menuBase its base line; Calculate reads both
            // when placing the items.
            menuX = x;
            menuBase = y;
        }


        // -----
        // Item
        public class Item
        {
            private Label label;
            private string text;
            private Page page;
            private Button button;
            private int ident;

            /// <summary>
            /// The label and the button both take their text from t. The button shows a bitmap from
            /// local resources on its left, with four spaces before the text.
            /// </summary>
            public Item(String t, Page p)
            {
                text = t;
                page = p;

                MyLabel = new Label();
                MyLabel.Text = text;
                MyLabel.AutoSize = true;

                button = new Button();
                button.Image = ResxReader.ReadLocalBitmap("Regular", "back_arrow");
                button.ImageAlign = ContentAlignment.MiddleLeft;
                button.Text = "    " + text;
                button.AutoSize = true;
                button.TextAlign = ContentAlignment.MiddleCenter;

                // Starting at -1 also sets the button's Tag to -1; AddItem later replaces it with
                // a counter value.
                Ident = -1;
            }

            public string Text
            {
                get { return text; }
            }

            public Button MyButton
            {
                get { return button; }
            }

            public Page MyPage
            {
                get { return page; }
            }

            public Label MyLabel
            {
                get { return label; }
                set { label = value; }
            }

            public int Ident
            {
                get { return ident; }
                set
                {
                    ident = value;
                    // The ident is mirrored into the button's Tag, which OnClick reads back to
                    // find the item.
                    MyButton.Tag = ident;
                }
            }
        }
    }
}
