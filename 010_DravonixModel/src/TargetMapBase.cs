/*
 * Holds the bindable state of a target map view: six labelled target symbols, a vessel symbol with
 * its antenna position, the range, bearing, course, speed and heading values and texts, and the
 * scale bar and map sizing values, plus a list of bubbles. Each setter passes its field and its
 * own name to an update helper of BaseViewModel, so that string must stay equal to the property
 * name. Bubbles are rebuilt by calling StartEditBubbles, then AddBubble for each bubble, then
 * EndEditBubbles, which is the only step that calls FireChange. The constructor writes starting
 * values directly into the fields.
 */
using System;
using System.Windows;
using IXMETRA;

namespace Dravonix.Model
{
  public class TargetMapBase : BaseViewModel
   {
      //ORI_Model_303_22_0: TargetMap
      #region targets
      ArrayList<TargetMapSymbolBase> targets;
      /// <summary>
      /// Returns the live list, which holds Target1..Target6 in order, so index 0 is the symbol
      /// labelled T1.
      /// </summary>
      public IArray<TargetMapSymbolBase> Targets { get { return targets; } }

      TargetMapSymbolBase target1;
      /// <summary>
      /// Setting a TargetN property replaces only its field; the Targets list keeps the symbol
      /// created in the constructor.
      /// </summary>
      public TargetMapSymbolBase Target1 { get { return target1; } set { this.UpdateNoCheck<TargetMapSymbolBase>(ref target1, value, "Target1"); } }
      TargetMapSymbolBase target2;
      public TargetMapSymbolBase Target2 { get { return target2; } set { this.UpdateNoCheck<TargetMapSymbolBase>(ref target2, value, "Target2"); } }
      TargetMapSymbolBase target3;
      public TargetMapSymbolBase Target3 { get { return target3; } set { this.UpdateNoCheck<TargetMapSymbolBase>(ref target3, value, "Target3"); } }
      TargetMapSymbolBase target4;
      public TargetMapSymbolBase Target4 { get { return target4; } set { this.UpdateNoCheck<TargetMapSymbolBase>(ref target4, value, "Target4"); } }
      TargetMapSymbolBase target5;
      public TargetMapSymbolBase Target5 { get { return target5; } set { this.UpdateNoCheck<TargetMapSymbolBase>(ref target5, value, "Target5"); } }
      TargetMapSymbolBase target6;
      public TargetMapSymbolBase Target6 { get { return target6; } set { this.UpdateNoCheck<TargetMapSymbolBase>(ref target6, value, "Target6"); } }
      #endregion

      //ORI_Model_303_34_0: TargetMap
      #region vessel
      int selectedVesselIndex;
      public int SelectedVesselIndex { get { return selectedVesselIndex; } set { this.UpdateStruct<int>(ref selectedVesselIndex, value, "SelectedVesselIndex"); } }

      TargetMapSymbolBase vessel;
      /// <summary>
      /// Kept apart from the Targets list.
      /// </summary>
      public TargetMapSymbolBase Vessel { get { return vessel; } set { this.UpdateNoCheck<TargetMapSymbolBase>(ref vessel, value, "Vessel"); } }

      double antX;
      public double AntX { get { return antX; } set { this.UpdateStruct<double>(ref antX, value, "AntX"); } }
      double antY;
      public double AntY { get { return antY; } set { this.UpdateStruct<double>(ref antY, value, "AntY"); } }

      Visibility antVisibility;
      public Visibility AntVisibility { get { return antVisibility; } set { this.UpdateStruct<Visibility>(ref antVisibility, value, "AntVisibility"); } }
      #endregion

      //ORI_Model_303_25_0, ORI_Model_303_26_0, ORI_Model_303_27_0, ORI_Model_307_32_1, ORI_Model_309_27_1
      #region text
      string range = "-.-m";
      /// <summary>
      /// Starts as a placeholder text, which the constructor assigns again.
      /// </summary>
      public string Range { get { return range; } set { UpdateString(ref range, value, "Range"); } }

      string bearing = "-.-°";
      public string Bearing { get { return bearing; } set { UpdateString(ref bearing, value, "Bearing"); } }

      double cogValue = 0;
      public double COGValue { get { return cogValue; } set { this.UpdateStruct<double>(ref cogValue, value, "COGValue"); } }

      Visibility cogVisibility = Visibility.Hidden;
      /// <summary>
      /// COG starts hidden, with COGValue 0.
      /// </summary>
      public Visibility COGVisibility { get { return cogVisibility; } set { this.UpdateEnum<Visibility>(ref cogVisibility, value, "COGVisibility"); } }

      string cogText = "-.-";
      public string COGText { get { return cogText; } set { UpdateString(ref cogText, value, "COGText"); } }

      string sogText = "-.-";
      public string SOGText { get { return sogText; } set { UpdateString(ref sogText, value, "SOGText"); } }

      double headingValue = 0;
      /// <summary>
      /// Kept in its own field, separate from COGValue.
      /// </summary>
      public double HeadingValue { get { return headingValue; } set { this.UpdateStruct<double>(ref headingValue, value, "HeadingValue"); } }

      string headingText = "-.-";
      public string HeadingText { get { return headingText; } set { UpdateString(ref headingText, value, "HeadingText"); } }
      #endregion

      //ORI_Model_303_28_0, ORI_Model_303_29_0, ORI_Model_303_30_0, ORI_Model_304_25_0, ORI_Model_308_103_0
      #region diplayInfo
      double scaleBarLength = 100;
      public double ScaleBarLength { get { return scaleBarLength; } set { this.UpdateStruct<double>(ref scaleBarLength, value, "ScaleBarLength"); } }

      string scaleText = "--m";
      public string ScaleText { get { return scaleText; } set { UpdateString(ref scaleText, value, "ScaleText"); } }
      string scaleValueText;
      /// <summary>
      /// ScaleValueText and ScaleUnitsText have no initializer and are not set in the constructor,
      /// so they start null, unlike ScaleText.
      /// </summary>
      public string ScaleValueText { get { return scaleValueText; } set { UpdateString(ref scaleValueText, value, "ScaleValueText"); } }
      string scaleUnitsText;
      public string ScaleUnitsText { get { return scaleUnitsText; } set { UpdateString(ref scaleUnitsText, value, "ScaleUnitsText"); } }

      double vesselLengthPx = 60;
      public double VesselLengthPx { get { return vesselLengthPx; } set { this.UpdateStruct<double>(ref vesselLengthPx, value, "VesselLengthPx"); } }

      double vesselWidthPx = 22;
      public double VesselWidthPx { get { return vesselWidthPx; } set { this.UpdateStruct<double>(ref vesselWidthPx, value, "VesselWidthPx"); } }

      /// <summary>
      /// The default centre is half the default size: 60/2 = 30 and 22/2 = 11. Changing
      /// VesselLengthPx or VesselWidthPx does not move the centre unless it is set too.
      /// </summary>
      double vesselCentreX = 30;
      public double VesselCentreX { get { return vesselCentreX; } set { this.UpdateStruct<double>(ref vesselCentreX, value, "VesselCentreX"); } }

      double vesselCentreY = 11;
      public double VesselCentreY { get { return vesselCentreY; } set { this.UpdateStruct<double>(ref vesselCentreY, value, "VesselCentreY"); } }

      Visibility trackPlotVisibility = Visibility.Hidden;
      public Visibility TrackPlotVisibility { get { return trackPlotVisibility; } set { this.UpdateEnum<Visibility>(ref trackPlotVisibility, value, "TrackPlotVisibility"); } }

      double motionArrowX = 0;
      public double MotionArrowX { get { return motionArrowX; } set { this.UpdateStruct<double>(ref motionArrowX, value, "MotionArrowX"); } }

      double motionArrowY = 0;
      public double MotionArrowY { get { return motionArrowY; } set { this.UpdateStruct<double>(ref motionArrowY, value, "MotionArrowY"); } }

      ArrayList<BubbleBase> bubbles;
      /// <summary>
      /// The getter returns the list instance itself, so adding or clearing entries is announced
      /// only by EndEditBubbles.
      /// </summary>
      public IArray<BubbleBase> Bubbles { get { return bubbles; } }

      /// <summary>
      /// Begins a rebuild by emptying the list without calling FireChange; follow it with AddBubble
      /// calls and finish with EndEditBubbles.
      /// </summary>
      public void StartEditBubbles()
      {
         bubbles.Clear();
      }

      /// <summary>
      /// Appends without calling FireChange, so several bubbles can be added before the single
      /// notice sent by EndEditBubbles.
      /// </summary>
      public void AddBubble(BubbleBase bubble)
      {
         bubbles.Add(bubble);
      }

      public void EndEditBubbles()
      {
         FireChange("Bubbles");
      }
      #endregion

      //ORI_Model_307_36_0, ORI_Model_309_32_0
      #region INNER_MAP_SIZE
      double mapWidthPx = 0;
      public double MapWidthPx { get { return mapWidthPx; } set { this.UpdateStruct<double>(ref mapWidthPx, value, "MapWidthPx"); } }

      double mapHeightPx = 0;
      public double MapHeightPx { get { return mapHeightPx; } set { this.UpdateStruct<double>(ref mapHeightPx, value, "MapHeightPx"); } }

      double innerWidthPx = 100;
      public double InnerWidthPx { get { return innerWidthPx; } set { this.UpdateStruct<double>(ref innerWidthPx, value, "InnerWidthPx"); } }

      double innerHeightPx = 100;
      public double InnerHeightPx { get { return innerHeightPx; } set { this.UpdateStruct<double>(ref innerHeightPx, value, "InnerHeightPx"); } }

      double innerXOffsetPx = 100;
      public double InnerXOffsetPx { get { return innerXOffsetPx; } set { this.UpdateStruct<double>(ref innerXOffsetPx, value, "InnerXOffsetPx"); } }

      double innerYOffsetPx = 100;
      public double InnerYOffsetPx { get { return innerYOffsetPx; } set { this.UpdateStruct<double>(ref innerYOffsetPx, value, "InnerYOffsetPx"); } }
      #endregion

      //ORI_Model_309_28_0=ORI_Model_303_28_0
      string scaleWarningText = "";
      public string ScaleWarningText { get { return scaleWarningText; } set { UpdateString(ref scaleWarningText, value, "ScaleWarningText"); } }
      
      /// <summary>
      /// Field initializers run before this body, so each value set here overrides the initializer
      /// for the same field, and a default must be changed in both places. Fields are written
      /// directly, so no setter or update helper runs during construction.
      /// </summary>
      public TargetMapBase()
      {
         //ORI_Model_303_22_0: TargetMap
         #region targets
         targets = new ArrayList<TargetMapSymbolBase>();
         target1 = new TargetMapSymbolBase(); target1.Label = "T1";
         target2 = new TargetMapSymbolBase(); target2.Label = "T2";
         target3 = new TargetMapSymbolBase(); target3.Label = "T3";
         target4 = new TargetMapSymbolBase(); target4.Label = "T4";
         target5 = new TargetMapSymbolBase(); target5.Label = "T5";
         target6 = new TargetMapSymbolBase(); target6.Label = "T6";
         // Added in T1..T6 order, so that list positions line up with Target1..Target6.
         targets.Add(target1);
         targets.Add(target2);
         targets.Add(target3);
         targets.Add(target4);
         targets.Add(target5);
         targets.Add(target6);
         #endregion

         //ORI_Model_303_34_0: TargetMap
         selectedVesselIndex = 0;
         // Unlike the six targets, the vessel symbol gets no label.
         vessel = new TargetMapSymbolBase();
         antX =20;
         antY =6;
         antVisibility = Visibility.Visible;
         
         //ORI_Model_303_25_0, ORI_Model_303_26_0, ORI_Model_303_27_0
         #region text

         range = "-.-m";
         bearing = "-.-°";
         cogText = "-.-";
         sogText = "-.-";
         headingText = "-.-";
         #endregion

         //ORI_Model_303_28_0, ORI_Model_303_29_0, ORI_Model_303_30_0
         #region diplayInfo

         trackPlotVisibility = Visibility.Hidden;
         motionArrowX = 0;
         motionArrowY = 0;
         // Created only here and never replaced, so Bubbles always returns this one instance.
         bubbles = new ArrayList<BubbleBase>();
         cogValue = 0;
         cogVisibility = Visibility.Hidden;
         mapWidthPx = 0;
         mapHeightPx = 0;
         scaleText = "--m";
         scaleBarLength = 100;

         vesselLengthPx = 60;
         vesselWidthPx = 22;
         vesselCentreX = 30;
         vesselCentreY = 11;

         innerWidthPx = 100;
         innerHeightPx = 100;
         innerXOffsetPx = 100;
         innerYOffsetPx = 100;

         scaleWarningText = "";
         #endregion

      }
   }
}
