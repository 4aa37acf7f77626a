/*
 * Builds an About window, or with forSplash a borderless always-on-top splash, from an Info record
 * of display strings and images. Both constructors hand off to Init, which first sets the window
 * style and then builds two nested flow panels: a horizontal one holding the picture beside a
 * vertical one of stacked labels. Only the non-splash form ends the vertical stack with a Close
 * button. The form and both panels auto-size with GrowAndShrink, so the window takes its size from
 * the image and the measured label text rather than from any fixed dimension.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IXMETRA.AppDefn
{
   public class AppHelpDialog : Form
   {
      /// <summary>
      /// flowAcross places the picture to the left of flowDown, and flowDown stacks the text labels
      /// and the optional button.
      /// </summary>
      FlowLayoutPanel flowAcross;
      FlowLayoutPanel flowDown;
      PictureBox imageBox;
      Label labelName;
      Label labelVersion;
      Label labelDate;
      Label labelContact;
      Label labelNumber;
      Label labelWeb;
      Button ok;

      /// <summary>
      /// Field holder that the caller fills before construction; Init reads each field once, so
      /// later reassigning a field does not update an open dialog.
      /// </summary>
      public class Info
      {
         public Icon Icon;
         public string AppName;
         public Image Image;

         public string Who;
         public string Number;

         public string Version;
         public string Date;
         public string Website;
      }

      public AppHelpDialog(Info info)
      {
         Init(info, false);
      }

      public AppHelpDialog(Info info, bool forSplash)
      {
         Init(info, forSplash);
      }

      /// <summary>
      /// info must not be null, since its Icon is read on the first line.
      /// </summary>
      void Init( Info info, bool forSplash)
      {
         this.Icon = info.Icon;
         this.Text = string.Format("About {0} {1}",info.AppName, info.Version);
         this.BackColor = IXMETRA.Colour.White.TheColour;
         this.Font = new Font("Trebuchet", 12f);
         Font smallFont = new Font("Trebuchet", 18f);
         Font largeFont = new Font("Trebuchet", 24f);
         // All spacing comes from the base font's line height: if 12pt Trebuchet measures 20
         // pixels, half is 10 and padAll puts 10 pixels on every side.
         int height = this.Font.Height;
         int half = height/2;
         Padding padAll = new Padding(half);

         // A splash has no frame, control box or Close button, so whoever shows it must also close
         // it.
         if (forSplash)
         {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
         }
         else
         {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ControlBox = true;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
         }

         this.AutoSize = true;
         this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

         flowAcross = new FlowLayoutPanel();
         flowAcross.Dock = DockStyle.Fill;
         flowAcross.AutoSize = true;
         flowAcross.AutoSizeMode = AutoSizeMode.GrowAndShrink;
         flowAcross.FlowDirection = FlowDirection.LeftToRight;
         flowAcross.Padding = padAll;
         // The 3D border is added only for the splash, where no window frame outlines the content.
         if (forSplash)
         {
            flowAcross.BorderStyle = BorderStyle.Fixed3D;
         }

         imageBox = new PictureBox();
         imageBox.Image = info.Image;
         imageBox.AutoSize = true;
         imageBox.Dock = DockStyle.Fill;

         flowDown = new FlowLayoutPanel();
         flowDown.Dock = DockStyle.Fill;
         flowDown.AutoSize = true;
         flowDown.AutoSizeMode = AutoSizeMode.GrowAndShrink;
         flowDown.FlowDirection = FlowDirection.TopDown;
         flowDown.Padding = padAll;

         labelName = new Label();
         labelName.AutoSize = true;
         labelName.Text = info.AppName;
         labelName.Font = smallFont;
         // The top and bottom margins pair the labels visually: name sits directly on version, and
         // contact sits directly on number, with the half gaps only above and below each group.
         labelName.Margin = new Padding(half, half, half, 0);
         // In a top-down FlowLayoutPanel, Anchor None centres each control across the column
         // width.
         labelName.Anchor = AnchorStyles.None;
         labelVersion = new Label();
         labelVersion.AutoSize = true;
         labelVersion.Text = info.Version;
         labelVersion.Font = largeFont;
         labelVersion.Margin = new Padding(0);
         labelVersion.Anchor = AnchorStyles.None;
         labelDate = new Label();
         labelDate.AutoSize = true;
         labelDate.Text = info.Date;
         labelDate.Margin = new Padding(half, 0, half, half);
         labelDate.Font = smallFont;
         labelDate.Margin = padAll;
         labelDate.Anchor = AnchorStyles.None;
         labelContact = new Label();
         labelContact.AutoSize = true;
         labelContact.Text = info.Who;
         labelContact.Margin = new Padding(half, half, half, 0);
         labelContact.Anchor = AnchorStyles.None;
         labelNumber = new Label();
         labelNumber.AutoSize = true;
         labelNumber.Text = info.Number;
         labelNumber.Margin = new Padding(half, 0, half, half);
         labelNumber.Anchor = AnchorStyles.None;
         labelWeb = new Label();
         labelWeb.AutoSize = true;
         labelWeb.Text = info.Website;
         labelWeb.Margin = padAll;
         labelWeb.Anchor = AnchorStyles.None;

         if( !forSplash )
         {
            ok = new Button();
            ok.Text = "Close";
            ok.AutoSize = true;
            // DialogResult.OK makes a click close a modal ShowDialog and return OK, and
            // AcceptButton gives the Enter key the same effect.
            ok.DialogResult = DialogResult.OK;
            ok.Anchor = AnchorStyles.None;
            ok.Margin = padAll;
            this.AcceptButton = ok;
         }

         // The order of adding sets the top-to-bottom order of the column.
         flowDown.Controls.Add(labelName);
         flowDown.Controls.Add(labelVersion);
         flowDown.Controls.Add(labelDate);
         flowDown.Controls.Add(labelContact);
         flowDown.Controls.Add(labelNumber);
         flowDown.Controls.Add(labelWeb);
         if (!forSplash)
         {
            flowDown.Controls.Add(ok);
         }

         flowAcross.Controls.Add(imageBox);
         flowAcross.Controls.Add(flowDown);

         this.Controls.Add(flowAcross);
      }

   }
}
