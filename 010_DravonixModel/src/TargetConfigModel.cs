/*
 * Edit model for one target, which the user enters either as latitude/longitude in degree, minute
 * and second boxes or as range and bearing. The constructor routes change notifications from the
 * model and its text boxes into one handler. That handler locks out whichever entry method is not
 * in use, validates the active boxes, and turns Apply, Cancel and Enable on or off.
 * UpdateFromConfig loads a stored target into the boxes. OnApply edits a copy of the worker's
 * target list, converts between the two entry forms through the worker's TargetManager, saves, and
 * reloads. The isUpdating flag is raised around changes made by code so the handler ignores the
 * notifications they cause.
 */
using System;
using IXMETRA.Coord;
using System.Linq;

namespace Dravonix.Model
{
    public class TargetConfigModel : TargetConfigBase
    {
        #region Constructors

        public TargetConfigModel(Dravonix.Work.IWorker worker)
            : base()
        {
            this.worker = worker;

            // The model's own notifications also reach the handler, with the model as sender. That
            // is why LatChar and LonChar are matched by property name rather than by sender.
            this.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TargetConfigModel_PropertyChanged);
            // Name has its own handler, which forwards only Text changes and uses focus to mark
            // this target active.
            this.Name.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Name_PropertyChanged);
            this.Range.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TargetConfigModel_PropertyChanged);
            this.Bearing.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TargetConfigModel_PropertyChanged);
            this.LatDeg.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TargetConfigModel_PropertyChanged);
            this.LatMin.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TargetConfigModel_PropertyChanged);
            this.LatSec.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TargetConfigModel_PropertyChanged);
            this.LonDeg.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TargetConfigModel_PropertyChanged);
            this.LonMin.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TargetConfigModel_PropertyChanged);
            this.LonSec.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TargetConfigModel_PropertyChanged);

            // Enable starts disallowed and is re-enabled by the handler only after the input
            // passes validation.
            this.SetEnableAllowed(false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// This sets cfg first, then fills the name, the enabled flag and the coordinate boxes. The
        /// catch discards any exception, including the one a null cfg raises at cfg.Name, so a
        /// failure part way leaves the remaining fields as they were.
        /// </summary>
        public void UpdateFromConfig(Dravonix.Work.ITargetConfig cfg)
        {
            this.isUpdating = true;

            try
            {
                this.cfg = cfg;

                this.Name.Text = cfg.Name;

                Dravonix.Work.TargetState status = cfg.Status;

                // Blank counts as disabled here. It differs from Disabled only later, where it
                // empties the coordinate boxes instead of filling them.
                switch (status)
                {
                    case Dravonix.Work.TargetState.Enabled:
                        IsEnabled = true;
                        break;
                    case Dravonix.Work.TargetState.Disabled:
                        IsEnabled = false;
                        break;
                    case Dravonix.Work.TargetState.Blank:
                        IsEnabled = false;
                        break;
                }

                // Loading a stored target clears the entry lockout and the editing flag so that
                // Apply and Cancel begin from a clean state.
                this.hasEntry = false;
                this.IsEditing = false;

                SLatitude slat = SLatitude.FromDegrees(cfg.Latitude);
                SLongitude slon = SLongitude.FromDegrees(cfg.Longitude);

                // The text is printed to three decimal places and then split apart by SplitDMS.
                // That method needs degree, minute and second symbols in that order, each followed
                // by one separator character and then a direction character.
                this.Latitude = slat.Print(3, SLatitude.PrintMode.NOHEMISPHERE);
                this.Longitude = slon.Print(3, SLongitude.PrintMode.NOHEMISPHERE);

                UpdatePositionTextBoxes(status == Dravonix.Work.TargetState.Blank);
            }
            catch (Exception)
            { }
            finally
            {
                this.isUpdating = false;
            }
        }

        /// <summary>
        /// A blank target empties all six boxes and resets the hemispheres to N and E. Both paths
        /// clear every error flag.
        /// </summary>
        private void UpdatePositionTextBoxes(bool isBlank)
        {
            if (isBlank)
            {
                LatDeg.Text = "";
                LatMin.Text = "";
                LatSec.Text = "";
                LatChar = "N";

                LonDeg.Text = "";
                LonMin.Text = "";
                LonSec.Text = "";
                LonChar = "E";
            }
            else
            {
                string deg, min, sec, dir;

                SplitDMS(Latitude, out deg, out min, out sec, out dir);

                LatDeg.Text = deg;
                LatMin.Text = min;
                LatSec.Text = sec;
                LatChar = dir;

                SplitDMS(Longitude, out deg, out min, out sec, out dir);

                LonDeg.Text = deg;
                LonMin.Text = min;
                LonSec.Text = sec;
                LonChar = dir;
            }

            LatDeg.HasError = false;
            LatMin.HasError = false;
            LatSec.HasError = false;

            LonDeg.HasError = false;
            LonMin.HasError = false;
            LonSec.HasError = false;
        }

        /// <summary>
        /// This cuts the text at the degree, minute and second symbols, skipping each symbol and
        /// the character after it. For the input 12° 34' 56.789" N it gives 12, 34, 56.789 and N.
        /// If a symbol is missing, IndexOf returns -1 and Substring throws.
        /// </summary>
        private static void SplitDMS(string dms, out string deg, out string min, out string sec, out string direction)
        {
            int idxDeg = dms.IndexOf('°');
            int idxMin = dms.IndexOf('\'');
            int idxSec = dms.IndexOf('"');

            int idx = 0;

            deg = dms.Substring(idx, idxDeg);
            idx = idxDeg + 2;

            min = dms.Substring(idx, idxMin - idx);
            idx = idxMin + 2;

            sec = dms.Substring(idx, idxSec - idx);
            idx = idxSec + 2;

            direction = dms.Substring(idx, 1);

        }

        #endregion

        #region Event Handlers

        private void TargetConfigModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes made by code under isUpdating are ignored, as are focus and IsEditing
            // notifications, so the handler does not react to its own output.
            if (isUpdating) return;

            if (e.PropertyName == "Focused")
                return;

            if (e.PropertyName == "IsEditing") return;

            // Don't do visibility changed. Otherwise you can end up into an endless loop.
            if (e.PropertyName == "CancelButtonDisabledVisibility" ||
               e.PropertyName == "ApplyButtonDisabledVisibility")
                return;

            bool hasChanged = false;

            // Capture the current state each time.
            bool latLongBoxesEmpty = AreLatLongBoxesEmpty();
            bool rangeBearingEmpty = AreRangeBearingEmpty();

            // If all boxes are empty then clear the lockout.
            if (latLongBoxesEmpty && (rangeBearingEmpty != false))
            {
                hasEntry = false; // This will enable all boxes.
                SetEditState(false, false); // This resets the enabled state of each text box.
            }
            else if (((isEditingLatLong && (latLongBoxesEmpty != false)) ||   // If the user clears the box they are using then clear the lockout
                       (isEditingRangeBearing && (rangeBearingEmpty != false))))
            {
                hasEntry = true;
                SetEditState(false, false); // This resets the enabled state of each text box.
            }
            else if (object.ReferenceEquals(sender, LatDeg) ||
                object.ReferenceEquals(sender, LatMin) ||
                object.ReferenceEquals(sender, LatSec) ||
                string.Compare("LatChar", e.PropertyName) == 0 ||
                object.ReferenceEquals(sender, LonDeg) ||
                object.ReferenceEquals(sender, LonMin) ||
                object.ReferenceEquals(sender, LonSec) ||
                string.Compare("LonChar", e.PropertyName) == 0)
            {
                if (!latLongBoxesEmpty)
                {
                    hasEntry = true;
                    SetEditState(false, true);
                }
            }
            else if (object.ReferenceEquals(sender, Range) ||
                object.ReferenceEquals(sender, Bearing))
            {
                if (!rangeBearingEmpty)
                {
                    hasEntry = true;
                    SetEditState(true, false);
                }
            }
            
            // If the user has changed the name, the target has changed.
            if (object.ReferenceEquals(sender, Name) &&
                (cfg == null || string.Compare(Name.Text, cfg.Name) != 0))
                hasChanged = true;

            // Validate Input
            bool isValid = true;

            // Only the group being edited is validated. If hasEntry is set but both editing flags
            // are off, as after the second branch above, isValid stays true.
            if (hasEntry)
            {
                if (isEditingRangeBearing)
                {
                    if (!ValidateRangeBearingInput(ref hasChanged))
                        isValid = false;
                }
                else if (isEditingLatLong)
                {
                    if (!ValidateLatLongInput(ref hasChanged))
                        isValid = false;
                }
            }
            else
            {
                Range.HasError = false;
                Bearing.HasError = false;
                LatDeg.HasError = false;
                LatMin.HasError = false;
                LatSec.HasError = false;
                LonDeg.HasError = false;
                LonMin.HasError = false;
                LonSec.HasError = false;
            }

            // A stored Blank target counts as changed once anything is entered. The enabled state
            // counts as changed when it differs from the stored status: for a stored Disabled
            // target with IsEnabled true, true == true, so hasChanged is set.
            if (cfg != null)
            {
                if ((hasEntry) && (cfg.Status == Dravonix.Work.TargetState.Blank))
                    hasChanged = true;

                if (IsEnabled == (cfg.Status != Dravonix.Work.TargetState.Enabled))
                    hasChanged = true;
            }

            if (!hasEntry)
                isValid = true;

            // The flag is raised so that changes to Apply, Cancel, IsEditing and Enable made below
            // do not come back into this handler.
            this.isUpdating = true;

            // Apply needs input that is both valid and changed. Cancel needs only a change, so the
            // user can throw away invalid input.
            SetApplyAllowed(isValid ? hasChanged : false);
            SetCancelAllowed(hasChanged);
            IsEditing = hasChanged;

            SetEnableAllowed(isValid);

            this.isUpdating = false;
        }

        void Name_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsFocused")
            {
                // Focusing the name box marks this target active. Losing focus does not clear
                // IsActive.
                if (Name.IsFocused)
                    IsActive = true;
            }
            else if (e.PropertyName == "Text")
            {
                this.TargetConfigModel_PropertyChanged(sender, e);
            }
        }

        #endregion

        #region Private and Protected Methods

        private bool ValidateLatLongInput(ref bool hasChanged)
        {
            bool isValid = true;

            double maxMin = 59;
            double maxSec = 59.999;

            double val;

            bool latDeg = TextBoxModel.ValidateTextBoxNumeric(LatDeg, -90, 90, out val);

            // At ±90 degrees the minutes and seconds must be 0. The val written by the degree
            // check decides this before it is overwritten by the minute and second checks.
            if ((val == 90) || (val == -90))
            {
                maxMin = 0;
                maxSec = 0;
            }

            bool latMin = TextBoxModel.ValidateTextBoxNumeric(LatMin, 0, maxMin, out val);
            bool latSec = TextBoxModel.ValidateTextBoxNumeric(LatSec, 0, maxSec, out val);

            // The limits are reset before the longitude checks so that a latitude of ±90 does not
            // tighten the longitude's minutes and seconds.
            maxMin = 59;
            maxSec = 59.999;
            bool lonDeg = TextBoxModel.ValidateTextBoxNumeric(LonDeg, -180, 180, out val);

            if ((val == 180) || (val == -180))
            {
                maxMin = 0;
                maxSec = 0;
            }

            bool lonMin = TextBoxModel.ValidateTextBoxNumeric(LonMin, 0, maxMin, out val);
            bool lonSec = TextBoxModel.ValidateTextBoxNumeric(LonSec, 0, maxSec, out val);

            if (!latDeg || !latMin || !latSec || !lonDeg || !lonMin || !lonSec)
                isValid = false;

            double newLatitude;

            // A target that has not been saved yet (cfg null) counts as changed once a latitude
            // parses. A latitude that does not parse, such as one with a fractional degree, adds
            // no change.
            if (ParseLatitude(out newLatitude))
            {
                if (cfg == null || newLatitude != cfg.Latitude)
                    hasChanged = true;
            }

            double newLongitude;

            if (ParseLongitude(out newLongitude))
            {
                if (cfg == null || newLongitude != cfg.Longitude)
                    hasChanged = true;
            }

            return isValid;
        }

        private bool ValidateRangeBearingInput(ref bool hasChanged)
        {
            bool isValid = true;

            double val;

            bool range = TextBoxModel.ValidateTextBoxNumeric(Range, 0.0, 99999.9, out val);

            // The entered values are compared with rangeValue and bearingValue. Cancel and Clear
            // set these to -1, so after either one any entered value, including 0, counts as a
            // change.
            if (val != rangeValue) hasChanged = true;

            bool bearing = TextBoxModel.ValidateTextBoxNumeric(Bearing, 0, 360, out val);

            if (val != bearingValue) hasChanged = true;

            if (!range || !bearing)
                isValid = false;

            return isValid;
        }

        /// <summary>
        /// This method sets the enabled state on the two entry methods of the target config screen.
        /// </summary>
        private void SetEditState(bool editingRangeBearing, bool editingLatLong)
        {
            isUpdating = true;
            this.isEditingRangeBearing = editingRangeBearing;
            this.isEditingLatLong = editingLatLong;

            // Lock up to the user.
            if (!isEditingLatLong && !isEditingRangeBearing)
            {
                Range.IsEnabled = true;
                Bearing.IsEnabled = true;

                LatDeg.IsEnabled = true;
                LatMin.IsEnabled = true;
                LatSec.IsEnabled = true;

                LonDeg.IsEnabled = true;
                LonMin.IsEnabled = true;
                LonSec.IsEnabled = true;

                this.LatLongEntryEnabled = true;

                isUpdating = false;

                return;
            }

            if (isEditingRangeBearing)
            {
                Range.IsEnabled = true;
                Bearing.IsEnabled = true;

                LatDeg.IsEnabled = false;
                LatMin.IsEnabled = false;
                LatSec.IsEnabled = false;

                LonDeg.IsEnabled = false;
                LonMin.IsEnabled = false;
                LonSec.IsEnabled = false;

                this.LatLongEntryEnabled = false;
            }
            else
            {

                Range.IsEnabled = false;
                Bearing.IsEnabled = false;

                LatDeg.IsEnabled = true;
                LatMin.IsEnabled = true;
                LatSec.IsEnabled = true;

                LonDeg.IsEnabled = true;
                LonMin.IsEnabled = true;
                LonSec.IsEnabled = true;

                this.LatLongEntryEnabled = true;
            }

            isUpdating = false;
        }

        /// <summary>
        /// A null or empty string counts as empty, but whitespace counts as content. The hemisphere
        /// letters are not checked.
        /// </summary>
        private bool AreLatLongBoxesEmpty()
        {
            if (string.IsNullOrEmpty(this.LatDeg.Text) == false)
                return false;

            if (string.IsNullOrEmpty(this.LatMin.Text) == false)
                return false;

            if (string.IsNullOrEmpty(this.LatSec.Text) == false)
                return false;

            if (string.IsNullOrEmpty(this.LonDeg.Text) == false)
                return false;

            if (string.IsNullOrEmpty(this.LonMin.Text) == false)
                return false;

            if (string.IsNullOrEmpty(this.LonSec.Text) == false)
                return false;

            return true;
        }

        private bool AreRangeBearingEmpty()
        {
            if (string.IsNullOrEmpty(this.Range.Text) == false)
                return false;

            if (string.IsNullOrEmpty(this.Bearing.Text) == false)
                return false;

            return true;
        }

        /// <summary>
        /// Associate the entered lat long with the contained target.
        /// </summary>
        protected override void OnSetAtCurrentLocation()
        {
            // The flags are set directly instead of through SetEditState, so the boxes' enabled
            // states stay as they were. The range and bearing boxes are cleared before isUpdating
            // is raised, so those two changes still reach the handler.
            isEditingLatLong = true;
            isEditingRangeBearing = false;

            Range.Text = "";
            Bearing.Text = "";

            this.isUpdating = true;

            try
            {
                base.OnSetAtCurrentLocation();

                // The grid delta is requested before RefPosition is read, and this order is kept
                // here.
                Dravonix.Work.TargetManager.GetCurrentGridDelta(worker);

                Geog loc = worker.RefPosition;

                Latitude lat = loc.Latitude;
                Longitude lon = loc.Longitude;

                Latitude = lat.Print(3, IXMETRA.Coord.Latitude.PrintMode.NOHEMISPHERE);
                Longitude = lon.Print(3, IXMETRA.Coord.Longitude.PrintMode.NOHEMISPHERE);

                UpdatePositionTextBoxes(false);

                this.SetApplyAllowed(true);
                this.SetCancelAllowed(true);
            }
            finally
            {
                this.isUpdating = false;
            }

            IsEditing = true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            IsEnabled = true;

            // For a stored, non-blank target that is not being edited by range and bearing,
            // enabling or disabling empties those boxes. This runs outside isUpdating, so the
            // handler sees the change.
            if (cfg != null && cfg.Status != Dravonix.Work.TargetState.Blank && !isEditingRangeBearing)
            {
                Range.Text = "";
                Bearing.Text = "";
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            IsEnabled = false;
            if (cfg != null && cfg.Status != Dravonix.Work.TargetState.Blank && !isEditingRangeBearing)
            {
                Range.Text = "";
                Bearing.Text = "";
            }
        }

        protected override void OnFocus()
        {
            base.OnFocus();
            // The handler ignores this notification by name.
            FireChange("Focused");
        }

        protected override void OnApply()
        {
            isUpdating = true;

            try
            {
                // Edits go to a copy of the worker's targets configuration, which is handed back
                // through UpdateConfig only at the end.
                Dravonix.Work.TargetsConfig tc = new Dravonix.Work.TargetsConfig(worker.TargetsConfig);

                // Add a new target if need to.
                if (cfg == null)
                {
                    // A new target takes an ident one above the highest stored ident, or 1 if
                    // there are none: with idents 1, 2 and 5 it gets 6.
                    int ident = 1;

                    var sortedTargets = from t in tc.Targets
                                        orderby t.Ident descending
                                        select t;

                    if (sortedTargets != null)
                    {
                        if (sortedTargets.Count() > 0)
                            ident = sortedTargets.First().Ident + 1;
                    }

                    Dravonix.Work.TargetConfig c = new Dravonix.Work.TargetConfig();
                    c.Ident = ident;

                    tc.AddTarget(c);
                    cfg = c;
                }

                // Find the target the user wants to update.
                Dravonix.Work.ITargetConfig sel = tc.Targets.FirstOrDefault(t => t.Ident == cfg.Ident);
                // Returning here skips saving, and also skips SetEditState and base.OnApply below.
                // Only the finally block runs.
                if (sel == null) return;

                // Update the one the user wants to update.
                Dravonix.Work.TargetConfig newConfig = new Dravonix.Work.TargetConfig(sel);

                bool isValid = true;

                if (isEditingRangeBearing)
                {
                    if (!double.TryParse(Range.Text, out rangeValue))
                        isValid = false;

                    if (!double.TryParse(Bearing.Text, out bearingValue))
                        isValid = false;

                    // The target is created whether or not both values parsed. Its coordinates are
                    // copied only when both parsed and a target came back. On a parse failure
                    // UpdatePositionTextBoxes(!isValid) empties the coordinate boxes.
                    Dravonix.Work.TargetInfo target = worker.TargetManager.CreateTargetAt(newConfig.Ident, rangeValue, new IXMETRA.Heading(bearingValue));

                    if (isValid && target != null)
                    {
                        newConfig.Latitude = target.Location.Latitude.AsDegree.Value;
                        newConfig.Longitude = target.Location.Longitude.AsDegree.Value;

                        this.Latitude = target.Location.Latitude.Print(3, IXMETRA.Coord.Latitude.PrintMode.NOHEMISPHERE);
                        this.Longitude = target.Location.Longitude.Print(3, IXMETRA.Coord.Longitude.PrintMode.NOHEMISPHERE);
                    }

                    UpdatePositionTextBoxes(!isValid);
                }
                else
                {
                    double dLat;

                    if (ParseLatitude(out dLat))
                    {
                        newConfig.Latitude = dLat;
                    }
                    else
                    {
                        isValid = false;
                    }

                    double dLon;

                    if (ParseLongitude(out dLon))
                    {
                        newConfig.Longitude = dLon;
                    }
                    else
                    {
                        isValid = false;
                    }

                    if (isValid)
                    {
                        // The height is passed as 0. The computed range and bearing are written
                        // back with one decimal place, so a range of 1234.56 shows as 1234.6.
                        Dravonix.Work.TargetInfo target = worker.TargetManager.CreateTargetAt(newConfig.Ident, new Geog(new Latitude(IXMETRA.SAngle.FromDegrees(newConfig.Latitude)), new Longitude(IXMETRA.SAngle.FromDegrees(newConfig.Longitude)), 0));
                        this.Range.Text = string.Format("{0:F1}", target.Range);
                        this.Bearing.Text = string.Format("{0:F1}", target.Bearing.Value);
                    }
                }

                newConfig.Name = Name.Text;

                // Input that does not parse stores the target as Blank. For example, applying
                // right after Clear leaves every box empty, so the parse fails and the target is
                // saved as Blank.
                if (!isValid)
                {
                    newConfig.Status = Dravonix.Work.TargetState.Blank;
                }
                else if (IsEnabled)
                {
                    newConfig.Status = Dravonix.Work.TargetState.Enabled;

                    // Enabling this target disables every other Enabled target in the copy, so at
                    // most one target in it stays Enabled.
                    foreach (Dravonix.Work.ITargetConfig it in tc.Targets)
                    {
                        if (it.Ident != newConfig.Ident)
                        {
                            if (it.Status == Dravonix.Work.TargetState.Enabled)
                            {
                                Dravonix.Work.TargetConfig disabledConfig = new Dravonix.Work.TargetConfig(it);
                                disabledConfig.Status = Dravonix.Work.TargetState.Disabled;
                                tc.UpdateTarget(disabledConfig);
                            }
                        }
                    }
                }
                else
                {
                    newConfig.Status = Dravonix.Work.TargetState.Disabled;
                }

                tc.UpdateTarget(newConfig);

                worker.UpdateConfig(tc);
                worker.SaveTargetsConfig();

                // Reloading from the saved config sets cfg to newConfig, so a target created here
                // counts as stored on the next edit.
                UpdateFromConfig(newConfig);
                SetApplyAllowed(false);
                SetCancelAllowed(false);
            }
            finally
            {
                this.isUpdating = false;
            }

            SetEditState(false, false);
            base.OnApply();
        }

        private bool ParseLatitude(out double lat)
        {
            lat = 0;

            int deg;

            // Degrees and minutes must parse as whole numbers and seconds may have a fraction.
            // TryParse uses the current culture's number format.
            if (!int.TryParse(LatDeg.Text, out deg))
                return false;

            int min;

            if (!int.TryParse(LatMin.Text, out min))
                return false;

            double sec;

            if (!double.TryParse(LatSec.Text, out sec))
                return false;

            // A negative deg carries its sign into minutes and seconds; LatChar then applies the hemisphere.
            double val = deg < 0 ? deg - (min / 60.0) - (sec / 3600.0) : deg + (min / 60.0) + (sec / 3600.0);

            if (LatChar == "N")
            {
                lat = val;
            }
            else if (LatChar == "S")
            {
                lat = -val;
            }

            return true;
        }

        private bool ParseLongitude(out double lon)
        {
            lon = 0;

            int deg;

            if (!int.TryParse(LonDeg.Text, out deg))
                return false;

            int min;

            if (!int.TryParse(LonMin.Text, out min))
                return false;

            double sec;

            if (!double.TryParse(LonSec.Text, out sec))
                return false;

            // A negative deg carries its sign into minutes and seconds; LonChar then applies the hemisphere.
            double val = deg < 0 ? deg - (min / 60.0) - (sec / 3600.0) : deg + (min / 60.0) + (sec / 3600.0);

            if (LonChar == "E")
            {
                lon = val;
            }
            else if (LonChar == "W")
            {
                lon = -val;
            }

            return true;
        }

        protected override void OnCancel()
        {
            base.OnCancel();

            // This reloads the stored target. For a target that was never saved, cfg is null and
            // UpdateFromConfig discards the resulting exception.
            UpdateFromConfig(cfg);
            Range.Text = "";
            Bearing.Text = "";
            SetEditState(false, false);

            this.SetApplyAllowed(false);
            this.SetCancelAllowed(false);

            // The -1 sentinel makes any later range or bearing entry count as a change in
            // ValidateRangeBearingInput.
            rangeValue = -1;
            bearingValue = -1;
        }

        protected override void OnClear()
        {
            this.isUpdating = true;

            try
            {
                base.OnClear();

                Reset();
                // Apply and Cancel are allowed after clearing so that the emptied target can be
                // stored, and it will be saved as Blank.
                this.SetApplyAllowed(true);
                this.SetCancelAllowed(true);

                rangeValue = -1;
                bearingValue = -1;
            }
            finally
            {
                this.isUpdating = false;
            }
        }

        /// <summary>
        /// This empties every box, restores the hemispheres to N and E, and unlocks both entry
        /// methods. Once its final SetEditState call returns, isUpdating is left false.
        /// </summary>
        private void Reset()
        {
            hasEntry = false;

            IsEditing = false;
            IsEnabled = false;

            Name.Text = "";
            Range.Text = "";
            Bearing.Text = "";
            LatDeg.Text = "";
            LatMin.Text = "";
            LatSec.Text = "";
            LonDeg.Text = "";
            LonMin.Text = "";
            LonSec.Text = "";
            LatChar = "N";
            LonChar = "E";

            LatLongEntryEnabled = true;

            Range.IsEnabled = true;
            Bearing.IsEnabled = true;
            SetEditState(false, false);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Showing a target focuses its name box and hiding it removes that focus.
        /// </summary>
        public void SetActive(bool isActive)
        {
            if (isActive)
            {
                ActiveVisibility = System.Windows.Visibility.Visible;
                Name.IsFocused = true;
            }
            else
            {
                ActiveVisibility = System.Windows.Visibility.Hidden;
                Name.IsFocused = false;
            }
        }

        public void SetEditEnabled(bool isEnabled)
        {
            EditEnabled = isEnabled;
        }

        #endregion

        #region Member Variables

        private Dravonix.Work.IWorker worker;
        /// <summary>
        /// This stays null for a target that has not been applied yet. Several checks treat null as
        /// "everything is a change".
        /// </summary>
        private Dravonix.Work.ITargetConfig cfg;

        /// <summary>
        /// This is true while either entry group holds text, and it decides whether validation
        /// runs.
        /// </summary>
        private bool hasEntry;
        private bool isEditingRangeBearing;
        private bool isEditingLatLong;

        /// <summary>
        /// While this is true the main handler returns at once. It is raised around changes made by
        /// code.
        /// </summary>
        private bool isUpdating;

        /// <summary>
        /// These hold the last range and bearing parsed by OnApply, or -1 after Cancel or Clear,
        /// and serve as the baseline for change detection.
        /// </summary>
        private double rangeValue;
        private double bearingValue;

        #endregion
    }
}
