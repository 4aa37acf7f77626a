/*
 * Backs a vessel configuration tab with four numeric text boxes (antenna forward and right
 * offsets, vessel length and width), a four-way shape choice and Apply/Revert commands. Any Text
 * change on those boxes, and any property change on the model itself, goes through one handler.
 * That handler validates all four boxes, redraws the vessel and antenna symbols when every box is
 * valid, and compares the values with worker.TargetsConfig to enable the buttons. Apply writes a
 * copy of the stored config back through the worker and saves it. Revert reloads from the worker.
 * The isUpdating flag keeps the handler quiet while the code itself is setting properties.
 */
using System;
using IXMETRA;
using System.Windows;
using Dravonix.Work;
using System.ComponentModel;

namespace Dravonix.Model
{
	public class VesselConfigTabModel : VesselConfigTabBase
	{
		#region Object fields
		/// <summary>
		/// Used both as the upper bounds when validating width and length and, for width, as the
		/// horizontal area the vessel symbol is centred in.
		/// </summary>
		private const double maxVesselWidth = 300; //max pixels for vessel width and height (drawing area)
		private const double maxvesselLength = 500;
		/// <summary>
		/// Set while the code writes its own properties, so any PropertyChanged those writes raise
		/// does not re-enter validation.
		/// </summary>
		private bool isUpdating = false;
		private IWorker worker;
		private ActionCommand selectShape0;
		private ActionCommand selectShape1;
		private ActionCommand selectShape2;
		private ActionCommand selectShape3;
		private ActionCommand apply;
		private ActionCommand revert;

		#endregion //Object fields

		public VesselConfigTabModel(IWorker worker)
		{
			this.worker = worker;

			SelectedVesselIndex = 0;
			VesselRefPoint = VesselRefPoint.Antenna;

			// Each shape command is bound to its own index, so all four share OnSelectShape.
			selectShape0 = new ActionCommand(IXMETRA.Action.Create<int>(OnSelectShape, 0));
			selectShape1 = new ActionCommand(IXMETRA.Action.Create<int>(OnSelectShape, 1));
			selectShape2 = new ActionCommand(IXMETRA.Action.Create<int>(OnSelectShape, 2));
			selectShape3 = new ActionCommand(IXMETRA.Action.Create<int>(OnSelectShape, 3));

			apply = new ActionCommand(IXMETRA.Action.Create(OnApply));
			revert = new ActionCommand(IXMETRA.Action.Create(OnRevert));

			SelectShape0 = selectShape0;
			SelectShape1 = selectShape1;
			SelectShape2 = selectShape2;
			SelectShape3 = selectShape3;

			Apply = apply;
			Revert = revert;

			PropertyChanged += new PropertyChangedEventHandler(VesselConfigTabModel_PropertyChanged);
			VesselLength.Text = "3";
			VesselWidth.Text = "1";

			// These are attached after the default Text values are set, so the defaults do not
			// fire validation through the text box events.
			AntOffsetForward.PropertyChanged += new PropertyChangedEventHandler(TextBoxModel_PropertyChanged);
			AntOffsetRight.PropertyChanged += new PropertyChangedEventHandler(TextBoxModel_PropertyChanged);
			VesselLength.PropertyChanged += new PropertyChangedEventHandler(TextBoxModel_PropertyChanged);
			VesselWidth.PropertyChanged += new PropertyChangedEventHandler(TextBoxModel_PropertyChanged);

			Update();

			// Nothing has been edited yet, so both buttons start disabled.
			SetApplyEnabled(false);
			SetRevertEnabled(false);
		}

		/// <summary>
		/// Only Text changes on a box matter; other box properties such as HasError would otherwise
		/// retrigger validation.
		/// </summary>
		void TextBoxModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Text")
			{
				VesselConfigTabModel_PropertyChanged(sender, e);
			}
		}

		void VesselConfigTabModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (isUpdating)
			{
				return;
			}

			// SetApplyEnabled and SetRevertEnabled write these two properties, so reacting to them
			// would loop back into this handler.
			if (e.PropertyName == "ApplyButtonDisabledVisibility")
			{
				return;
			}
			
			if (e.PropertyName == "RevertButtonDisabledVisibility")
			{
				return;
			}

			// Errors are cleared first so a box that has been corrected loses its error mark;
			// validation then sets it again where needed.
			AntOffsetForward.HasError = false;
			AntOffsetRight.HasError = false;
			VesselLength.HasError = false;
			VesselWidth.HasError = false;

			bool errorFound = false;
			double antOffsetForward;
			double antOffsetRight;
			double vesselLength;
			double vesselWidth;
			double value;

			// Allowed ranges are -200..200 forward, -50..50 right, 1..maxvesselLength for length
			// and 1..maxVesselWidth for width. All four are checked so that every bad box is
			// flagged, not just the first.
			if (!TextBoxModel.ValidateTextBoxNumeric(AntOffsetForward, -200, 200, out value))
			{
				errorFound = true;
			}
			antOffsetForward = value;
			
			if (!TextBoxModel.ValidateTextBoxNumeric(AntOffsetRight, -50, 50, out value))
			{
				errorFound = true;
			}
			antOffsetRight = value;

			if (!TextBoxModel.ValidateTextBoxNumeric(VesselLength, 1, maxvesselLength, out value))
			{
				errorFound = true;
			}
			vesselLength = value;

			if (!TextBoxModel.ValidateTextBoxNumeric(VesselWidth, 1, maxVesselWidth, out value))
			{
				errorFound = true;
			}
			vesselWidth = value;
		
			// The drawing is only refreshed from a complete valid set; otherwise the last valid
			// picture stays.
			if (!errorFound)
			{
				UpdateDisplayValues(vesselLength, vesselWidth, antOffsetForward, antOffsetRight);
			}

			//See what has changed, compare new (current) values and saved values, and if they are
			//different, enable the Apply button
			bool valueChanged = false;
			ITargetsConfig targetsConfig = worker.TargetsConfig;
			// With no stored config, valueChanged stays false, so Apply stays off.
			if (targetsConfig != null)
			{
				if (targetsConfig.AntOffsetForward != antOffsetForward)
				{
					valueChanged = true;
				}
				else if (targetsConfig.AntOffsetRight != antOffsetRight)
				{
					valueChanged = true;
				}
				else if (targetsConfig.VesselLength != vesselLength)
				{
					valueChanged = true;
				}
				else if (targetsConfig.VesselWidth != vesselWidth)
				{
					valueChanged = true;
				}
				else if (targetsConfig.SelectedVesselShape != SelectedVesselIndex)
				{
					valueChanged = true;
				}
				else if (targetsConfig.VesselRefPoint != VesselRefPoint)
				{
					valueChanged = true;
				}
			}

			// Invalid input keeps Apply off but turns Revert on, so the user can return to the
			// saved values.
			SetApplyEnabled(errorFound? false: valueChanged);
			SetRevertEnabled(errorFound? true: valueChanged);
		}

		/// <summary>
		/// Fits the vessel into a 110-high by 455-wide box, keeping the length:width ratio.
		/// Example: length 3, width 1 gives ratio 3, h=110, w=330, scale 110 px per unit. Length
		/// 50, width 5 gives ratio 10, w=1100, which is clamped to 455, so h=45.5 and
		/// scale=455/50=9.1.
		/// </summary>
		private void UpdateDisplayValues(double vesselLength, double vesselWidth, double antOffsetX, double antOffsetY)
		{
			isUpdating = true;

			try
			{
				// A zero width would divide by zero, and a zero length would give a ratio that
				// later divides; both leave the symbols unchanged.
				if (vesselWidth == 0)
				{
					return;
				}

				double vesselChartAspectRatio = vesselLength / vesselWidth;
				if (vesselChartAspectRatio == 0)
				{
					return;
				}

				double maxHeight = 110;
				double maxWidth = 455;

				double h = maxHeight;
				double w = h * vesselChartAspectRatio;

				double scaleRatio = h / vesselWidth;

				// Whichever dimension hits its limit sets the scale, so h/vesselWidth and
				// w/vesselLength stay equal.
				if (w > maxWidth)
				{
					w = maxWidth;
					h = maxWidth / vesselChartAspectRatio;
					scaleRatio = w / vesselLength;

				}
				VesselSymbolHeight = h;
				VesselSymbolWidth = w;

				// Centres the symbol, offset by -5. For example, w=330 gives X = -5 +
				// (300-330)*0.5 = -20, and h=110 gives Y = -5.
				VesselSymbolLocationX = -5 + (maxVesselWidth - VesselSymbolWidth) * 0.5;
				VesselSymbolLocationY = -5 + (110 - VesselSymbolHeight) * 0.5;


				// 137, 43
				AntSymbolLocationX = 137 + antOffsetX * scaleRatio;
				// The right offset moves the antenna along Y, using the same pixels-per-unit scale
				// as the forward offset on X.
				AntSymbolLocationY = 43 + antOffsetY * scaleRatio;
			}
			finally
			{
				isUpdating = false;
			}
		}

		/// <summary>
		/// The disabled-look overlay is shown exactly when the command is not allowed.
		/// </summary>
		private void SetApplyEnabled(bool isEnabled)
		{
			apply.IsAllowed = isEnabled;
			ApplyButtonDisabledVisibility = isEnabled ? Visibility.Hidden : Visibility.Visible;
		}

		private void SetRevertEnabled(bool isEnabled)
		{
			revert.IsAllowed = isEnabled;
			RevertButtonDisabledVisibility = isEnabled ? Visibility.Hidden : Visibility.Visible;
		}

		/// <summary>
		/// Selecting the current shape again does nothing. Otherwise the chosen shape's command is
		/// disabled, the others are enabled, and the length and width boxes are filled from the
		/// stored shape.
		/// </summary>
		private void OnSelectShape(int index)
		{
			if (SelectedVesselIndex == index)
			{
				return;
			}

			SelectedVesselIndex = index;

			selectShape0.IsAllowed = (SelectedVesselIndex != 0);
			selectShape1.IsAllowed = (SelectedVesselIndex != 1);
			selectShape2.IsAllowed = (SelectedVesselIndex != 2);
			selectShape3.IsAllowed = (SelectedVesselIndex != 3);

			IVesselShapeConfig vesselShapesConfig = null;
			try
			{
				// Shapes 2 and 3 share stored shape entry 1.
				if (index > 1)
				{
					index = 1;    
				}
				vesselShapesConfig = worker.TargetsConfig.VesselShapes[index];
			}
			catch (Exception)
			{
			}

			// If the lookup failed, the exception is swallowed and the boxes keep their current
			// text.
			if (vesselShapesConfig != null)
			{
				VesselLength.Text = String.Format("{0:F1}", vesselShapesConfig.Length);
				VesselWidth.Text = String.Format("{0:F1}", vesselShapesConfig.Width);
			}
		}

		/// <summary>
		/// Parses all four boxes and silently returns, saving nothing, if any one fails. It then
		/// copies the stored config so fields this tab does not edit survive.
		/// </summary>
		public void OnApply()
		{
			double vehicleWidth;
			double vehicleLength;
			double antennaOffsetRight;
			double antennaOffsetForward;

			if (!double.TryParse(AntOffsetForward.Text, out antennaOffsetForward))
			{
				return;
			}

			if (!double.TryParse(AntOffsetRight.Text, out antennaOffsetRight))
			{
				return;
			}

			if (!double.TryParse(VesselLength.Text, out vehicleLength))
			{
				return;
			}

			if (!double.TryParse(VesselWidth.Text, out vehicleWidth))
			{
				return;
			}

			//Get the current configs so we do not kill any info in it we may not be updating here
			TargetsConfig targetsConfig = new TargetsConfig(worker.TargetsConfig);

			targetsConfig.AntOffsetForward = antennaOffsetForward;
			targetsConfig.AntOffsetRight = antennaOffsetRight;
			targetsConfig.VesselLength = vehicleLength;
			targetsConfig.VesselWidth = vehicleWidth;
			targetsConfig.SelectedVesselShape = SelectedVesselIndex;
			targetsConfig.VesselRefPoint = VesselRefPoint;

			VesselShapeConfig vesselShapeConfig = null;
			try
			{
				// The same clamp as OnSelectShape, so the edited length and width go into the
				// shape entry that was read from.
				int nothing = SelectedVesselIndex;

				if (nothing > 1)
				{
					nothing = 1;
				}
				vesselShapeConfig = new VesselShapeConfig(worker.TargetsConfig.VesselShapes[nothing]);
			}
			catch (Exception)
			{
			}

			if (vesselShapeConfig != null)
			{
				vesselShapeConfig.Length = vehicleLength;
				vesselShapeConfig.Width = vehicleWidth;
				targetsConfig.UpdateVesselShape(vesselShapeConfig);
			}

			// The config is handed to the worker before saving, so the save writes the new values;
			// the buttons then reset because the stored and shown values now match.
			worker.UpdateConfig(targetsConfig);
			worker.SaveTargetsConfig();

			SetApplyEnabled(false);
			SetRevertEnabled(false);
		}

		/// <summary>
		/// Discards the edits by reloading from the stored config.
		/// </summary>
		public void OnRevert()
		{
			Update();
			SetApplyEnabled(false);
			SetRevertEnabled(false);
		}

		/// <summary>
		/// Reloads every field from worker.TargetsConfig with isUpdating set, so these writes do
		/// not trigger validation; it then parses the boxes and redraws.
		/// </summary>
		public void Update()
		{
			isUpdating = true;
			try
			{
				//Initialise configuration data
				ITargetsConfig targetsConfig;

				targetsConfig = worker.TargetsConfig;

				// The shape is selected before length and width are set, so the stored vessel size
				// overwrites the shape's default size.
				OnSelectShape(targetsConfig.SelectedVesselShape);

				VesselRefPoint = targetsConfig.VesselRefPoint;
				AntOffsetForward.Text = String.Format("{0}", targetsConfig.AntOffsetForward);
				AntOffsetRight.Text = String.Format("{0}", targetsConfig.AntOffsetRight);
				VesselLength.Text = String.Format("{0}", targetsConfig.VesselLength);
				VesselWidth.Text = String.Format("{0}", targetsConfig.VesselWidth);
			}
			finally
			{
				isUpdating = false;
			}

			double antennaOffsetForward;
			double antennaOffsetRight;
			double vehicleLength;
			double vehicleWidth;

			// If any reloaded value fails to parse, the error flags and drawing are left as they
			// were.
			if (!double.TryParse(AntOffsetForward.Text, out antennaOffsetForward))
			{
				return;
			}

			if (!double.TryParse(AntOffsetRight.Text, out antennaOffsetRight))
			{
				return;
			}

			if (!double.TryParse(VesselLength.Text, out vehicleLength))
			{
				return;
			}

			if (!double.TryParse(VesselWidth.Text, out vehicleWidth))
			{
				return;
			}

			// The reloaded values are stored ones, so any earlier error marks are cleared.
			AntOffsetForward.HasError = false;
			AntOffsetRight.HasError = false;
			VesselLength.HasError = false;
			VesselWidth.HasError = false;

			UpdateDisplayValues(vehicleLength, vehicleWidth, antennaOffsetForward, antennaOffsetRight);
		}
	}
}
