/*
 * Two checks: that ObservableArrayList honours the start index passed to ICollection.CopyTo, and
 * that a Parser.Factory builds a menu from the activities added to it.
 */
using System;
using IXMETRA.IO;
using Xunit;

namespace IXMETRA.Tests
{
    public class SlipTests
    {
        [Fact]
        public void ObservableArrayCopiesToTheArrayIndexGiven()
        {
            ObservableArrayList<string> list = new ObservableArrayList<string>();
            list.Add("a");
            list.Add("b");
            string[] target = new string[4];
            ((System.Collections.ICollection)list).CopyTo(target, 1);
            // The items fill slots 1 and 2, and the slots on either side stay null.
            Assert.Equal(new string[] { null, "a", "b", null }, target);
        }

        class EchoActivity : Activity
        {
            public EchoActivity() : base("Echo", "Sends a line") { }
            public override void Perform(StructParam.Value param) { Send("ECHO\r\n"); }
        }

        class TextFactory : Parser.Factory
        {
            public TextFactory() : base("Text", "Plain text") { }
            public override Type GetType() { return typeof(TextParser); }
            public override Parser CreateParser() { return null; }
        }

        [Fact]
        public void ParserFactoryCollectsActivitiesIntoItsMenu()
        {
            TextFactory factory = new TextFactory();
            // With no activities added, CreateMenu returns null.
            Assert.Null(factory.CreateMenu("Text", new Activity.Group.Link()));
            factory.AddActivity(new EchoActivity());
            System.Windows.Forms.ToolStripMenuItem menu = factory.CreateMenu("Text", new Activity.Group.Link());
            Assert.Equal("Text", menu.Text);
            Assert.Single(menu.DropDownItems);
            // After one activity is added, the menu takes the given title and holds one item named
            // after that activity.
            Assert.Equal("Echo", menu.DropDownItems[0].Text);
        }
    }
}
