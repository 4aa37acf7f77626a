/*
 * Edits a StandardParam that describes one I/O source, such as a serial port, socket, text file or
 * ALF reader handle, in an auto-sizing panel. The nested Holder adds one layout row per setting
 * and shows only the rows the chosen device type uses. It also moves values between its own
 * StandardParam and the controls. Setting Source copies the value in and refreshes the controls;
 * reading Source builds a new copy each time, and null hides every row, including the device type.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IXMETRA.IO
{
	public class StandardPanel : Panel
	{
		public StandardPanel()
		{
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

			layout = new Layout();
			this.Controls.Add(layout);

			holder = new Holder();
			// Holder.Init needs the layout to exist already, because it adds every row to it.
			holder.Init(layout);
		}

		public StandardParam Source
		{
			get{ return holder.Source; }
			set{ holder.Source = value; }
		}

		private Layout layout;
		private Holder holder;

		/// <summary>
		/// Enum and selection rows are given source and a property name, and GetData reads those
		/// values back from source. Host, port, path and handle are read from the controls created
		/// in Init.
		/// </summary>
		public class Holder
		{
			public Holder()
			{
				isNull = true;
				inUpdate = false;
				source = new StandardParam();
			}
			public void Init( Layout _layout )
			{
				layout = _layout;

				// The device-type row calls OnTypeChange, so switching type saves the current
				// control values into source and then filters the visible rows again.
				typeID	 = layout.AddEnumLine("     Device Type:",  source, "IoType",		new System.EventHandler(OnTypeChange));

				ComPort.Ports.Refresh();
				comID	 = layout.AddSelectionLine("COM Port:",       source.ComPortSelector);
				baudID	 = layout.AddEnumLine("Baud Rate:",      source, "Baud",		"b");
				dataBitsID = layout.AddEnumLine("Data Bits:",      source, "TheDataBits",	"d");
				parityID = layout.AddEnumLine("Parity:",         source, "Parity");
				stopBitsID = layout.AddEnumLine("Stop Bits:",       source, "StopBits");

				textHost = new TextBox();
				textHost.Text = source.Host;
				hostID	 = layout.AddLine("Host:", textHost);

				upDownPort = new NumericUpDown();
				upDownPort.DecimalPlaces = 0;
				upDownPort.Minimum = 0;
				// NumericUpDown throws ArgumentOutOfRangeException when Value is set outside
				// Minimum and Maximum. So source.Port must lie between 0 and 65000 here and in
				// SetData, and ALFHandle between 1 and 10000.
				upDownPort.Maximum = 65000;
				upDownPort.Increment = 1;
				upDownPort.Value = source.Port;
				portID	 = layout.AddLine("Port:", upDownPort);

				textPath = new TextBox();
				textPath.Text = source.FilePath;
				Size textSize = textPath.Size;
				// The path box is twice its default width, with the Browse button beside it in a
				// flow panel.
				textSize.Width = 2*textSize.Width;
				textPath.Size = textSize;

				browseButton = new Button();
				browseButton.Text = "Browse...";
				browseButton.Click += IXMETRA.Action.CreateHandler(new IXMETRA.ActionDelegate(BrowseFile));

				FlowLayoutPanel panel = new FlowLayoutPanel();
				panel.Dock = DockStyle.Fill;
				panel.AutoSize = true;
				panel.Anchor = AnchorStyles.None;

				panel.FlowDirection = FlowDirection.LeftToRight;
				// Moves the panel's left margin onto its right side: left 3 and right 3 become
				// left 0 and right 6.
				Padding m = panel.Margin;
				m.Right += m.Left;
				m.Left = 0;
				panel.Margin = m;

				panel.Controls.Add(textPath);
				panel.Controls.Add(browseButton);

				pathID	 = layout.AddLine("File:", panel);

				upDownHandle = new NumericUpDown();
				upDownHandle.DecimalPlaces = 0;
				upDownHandle.Minimum = 1;
				upDownHandle.Maximum = 10000;
				upDownHandle.Increment = 1;
				upDownHandle.Value = source.ALFHandle;
				handleID = layout.AddLine("Handle:", upDownHandle);

				ShowRelevant();
			}

			public StandardParam Source
			{
				get
				{
					// Each read builds a new StandardParam, so changing the returned object does
					// not touch the panel.
					if( isNull )
					{
						return null;
					}
					StandardParam copy = new StandardParam();
					GetData(copy);
					return copy;
				}
				set
				{
					if( value == null )
					{
						// A null value stores IOType.None and sets isNull, which hides every row.
						isNull = true;
						source.IoType = StandardParam.IOType.None;
					}
					else
					{
						isNull = false;
						source.Copy(value);
					}
					SetData();
				}
			}

			private void BrowseFile()
			{
				// FileWriter gets a save dialog, and FileReader and ALFReader get an open dialog
				// with their own filters; other types open no dialog. Only textPath changes here,
				// and source.FilePath follows when GetData runs.
				if( source.IoType == StandardParam.IOType.FileWriter )
				{
					SaveFileDialog wDlg = new SaveFileDialog();
					wDlg.AddExtension = true;
					wDlg.CheckFileExists = false;
					wDlg.FileName = source.FilePath;
					wDlg.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
					if( wDlg.ShowDialog() == DialogResult.OK )
					{
						textPath.Text = wDlg.FileName;
					}
				}
				else
				{
					OpenFileDialog rDlg = new OpenFileDialog();
					rDlg.AddExtension = false;
					rDlg.CheckFileExists = true;
					rDlg.FileName = source.FilePath;
					switch( source.IoType )
					{
					case StandardParam.IOType.FileReader:
						rDlg.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
						if( rDlg.ShowDialog() == DialogResult.OK )
						{
							textPath.Text = rDlg.FileName;
						}
						break;
					case StandardParam.IOType.ALFReader:
						rDlg.Filter = "ALF Files (*.alf)|*.alf|All Files (*.*)|*.*";
						if( rDlg.ShowDialog() == DialogResult.OK )
						{
							textPath.Text = rDlg.FileName;
						}
						break;
					}
				}
			}

			private void ShowRelevant()
			{
				layout.SuspendLayout();

				bool showType = false;

				bool showCom = false;
				bool showBaud = false;
				bool showDataBits = false;
				bool showParity = false;
				bool showStopBits = false;

				bool showHost = false;
				bool showPort = false;

				bool showPath = false;

				bool showHandle = false;

				// A non-null value always shows the type row. Each listed IOType adds its own
				// rows, and unlisted types show nothing else.
				if( ! isNull )
				{
					showType = true;

					switch (source.IoType)
					{
						case StandardParam.IOType.SerialPort:
							showCom = true;
							showBaud = true;
							showDataBits = true;
							showParity = true;
							showStopBits = true;
							break;
						case StandardParam.IOType.ClientSocket:
						case StandardParam.IOType.DatagramSocket:
							showHost = true;
							showPort = true;
							break;
						case StandardParam.IOType.ServerSocket:
							showPort = true;
							break;
						case StandardParam.IOType.FileReader:
						case StandardParam.IOType.FileWriter:
							showPath = true;
							break;
						case StandardParam.IOType.ALFReader:
							showHandle = true;
							break;
					}
				}

				layout.ShowLine(typeID, showType);

				layout.ShowLine(comID, showCom);
				layout.ShowLine(baudID, showBaud);
				layout.ShowLine(dataBitsID, showDataBits);
				layout.ShowLine(parityID, showParity);
				layout.ShowLine(stopBitsID, showStopBits);

				layout.ShowLine(hostID, showHost);
				layout.ShowLine(portID, showPort);
				layout.ShowLine(pathID, showPath);
				layout.ShowLine(handleID, showHandle);
				layout.ResumeLayout();
			}

			private void GetData( StandardParam param )
			{
				// While SetData writes the controls, GetData does nothing, so a change event
				// raised during that write cannot copy partly updated values into source.
				if( inUpdate )
				{
					return;
				}
				param.IoType = source.IoType;

				param.ComPort = source.ComPort;
				param.Baud = source.Baud;
				param.TheDataBits = source.TheDataBits;
				param.Parity = source.Parity;
				param.StopBits = source.StopBits;

				param.Host = textHost.Text;
				param.Port = (int)upDownPort.Value;

				param.FilePath = textPath.Text;

				param.ALFHandle = (int)upDownHandle.Value;
			}
			private void SetData()
			{
				// Only the host, port, path and handle controls are written here, and row
				// visibility is refreshed afterwards.
				inUpdate = true;

				textHost.Text = source.Host;
				upDownPort.Value = source.Port;

				textPath.Text = source.FilePath;

				upDownHandle.Value = source.ALFHandle;

				inUpdate = false;
				ShowRelevant();
			}

			private void OnTypeChange(object sender, System.EventArgs args)
			{
				GetData(source);
				ShowRelevant();
			}

			private StandardParam source;
			private Layout layout;

			private int		typeID;

			private int		comID;
			private int		baudID;
			private int		dataBitsID;
			private int		parityID;
			private int		stopBitsID;

			private int		hostID;
			private int		portID;

			private int		pathID;

			private int		handleID;

			private bool	isNull;

			private TextBox		textHost;
			private NumericUpDown upDownPort;
			private TextBox		textPath;

			private Button		browseButton;
			private NumericUpDown upDownHandle;

			private bool		inUpdate;
		}
	}
}
