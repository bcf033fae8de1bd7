/*
 * Edits the WAM, location and direction parts of a VisualizationConfiguration in a dialog, loading
 * every control from it in the constructor and writing values back only when OK is pressed.
 * OnOKButtonClick first runs ValidUserInputs, then copies the controls into the configuration,
 * checking floor plan and countdown fields as it goes and returning early with a message box on a
 * bad value. It saves the whole configuration to the settings file and sets DialogResult from
 * whether a run is active and whether any tracked location value changed. The TextChanged and
 * Clicked handlers keep related controls in step while the user types, such as selecting the heat
 * map mode or enabling a threshold box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ItemTest.source.controls;
using Microsoft.Win32;

namespace ItemTest
{
    public partial class VisualizationConfigurationWindow : Window
    {
        /// <summary>
        /// Inclusive bounds for the confidence threshold, checked in ValidUserInputs only when its
        /// check box is ticked: 1 and 100 pass, 0 and 101 fail.
        /// </summary>
        const int CONFIDENCE_THRESHOLD_MIN = 1;
        const int CONFIDENCE_THRESHOLD_MAX = 100;
        /// <summary>
        /// Inclusive bounds for heat map intensity; they also keep the later Convert.ToByte of that
        /// text in OnOKButtonClick within byte range.
        /// </summary>
        const int HEAT_MAP_INTENSITY_MIN = 0;
        const int HEAT_MAP_INTENSITY_MAX = 255;

        /// <summary>
        /// The configuration being edited; OnOKButtonClick writes the accepted values into it and
        /// saves it.
        /// </summary>
        private VisualizationConfiguration visualizationInfo;
        /// <summary>
        /// When true, the heat map boxes, location mode radio buttons and tag of interest selection
        /// are disabled, and it feeds into the DialogResult rule in OnOKButtonClick.
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// Copies each setting into its control, locks the controls that can't change during a run,
        /// and attaches the OK and Cancel handlers.
        /// </summary>
        public VisualizationConfigurationWindow(VisualizationConfiguration visualizationInfo, bool isRunning)
        {
            this.visualizationInfo = visualizationInfo;
            this.isRunning = isRunning;

            // The named controls are created by InitializeComponent, so every control access below
            // must come after it.
            InitializeComponent();

            checkBoxAverageRSSI.IsChecked = visualizationInfo.WAMConfiguration.AverageRSSI;
            checkBoxMaxRSSI.IsChecked = visualizationInfo.WAMConfiguration.MaxRSSI;
            checkBoxMinRSSI.IsChecked = visualizationInfo.WAMConfiguration.MinRSSI;
            checkBoxFirstTimestamp.IsChecked = visualizationInfo.WAMConfiguration.FirstTimestamp;
            checkBoxLastTimestamp.IsChecked = visualizationInfo.WAMConfiguration.LastTimestamp;
            checkBoxDelta.IsChecked = visualizationInfo.WAMConfiguration.Delta;
            checkBoxAntenna.IsChecked = visualizationInfo.WAMConfiguration.Antenna;
            checkBoxPower.IsChecked = visualizationInfo.WAMConfiguration.Power;
            // The two view radio buttons are set as a pair from the one IsListView flag, so
            // exactly one starts selected.
            radioButtonListView.IsChecked = visualizationInfo.WAMConfiguration.IsListView;
            radioButtonTableView.IsChecked = !visualizationInfo.WAMConfiguration.IsListView;
            checkBoxShowTotals.IsChecked = visualizationInfo.WAMConfiguration.ShowTotals;
            checkBoxFlipGrid.IsChecked = visualizationInfo.WAMConfiguration.FlipGrid;
            checkBoxShowUniqueTagsPlot.IsChecked = visualizationInfo.WAMConfiguration.ShowUniqueTagPlot;

            textBoxUpdateInterval.Text = Convert.ToString(visualizationInfo.WAMConfiguration.UpdateInterval);

            textBoxDistance.Text = Convert.ToString(visualizationInfo.LocationConfiguration.Distance);
            textBoxMovementThreshold.Text = Convert.ToString(visualizationInfo.LocationConfiguration.MovementThreshold);
            textBoxConfidenceThreshold.Text = Convert.ToString(visualizationInfo.LocationConfiguration.ConfidenceThreshold);

            // The check boxes are set after the text boxes above, so the stored flags overwrite
            // anything textBoxDistance_TextChanged or the heat map TextChanged handlers set while
            // the text was filled in.
            checkBoxUserDefinedCanvas.IsChecked = visualizationInfo.LocationConfiguration.EnableUserDefinedCanvasBounds;
            checkBoxGridLinesVisible.IsChecked = visualizationInfo.LocationConfiguration.GridLinesVisible;
            checkBoxReadersVisible.IsChecked = visualizationInfo.LocationConfiguration.ReadersVisible;
            checkBoxMaximizeWindowSize.IsChecked = visualizationInfo.LocationConfiguration.MaximizeWindowSize;
            checkBoxLocationBlackBackground.IsChecked = visualizationInfo.LocationConfiguration.LocationBlackBackground;
            checkBoxEnableTOISummary.IsChecked = visualizationInfo.LocationConfiguration.TagOfInterestSummaryEnabled;
            checkBoxMovementThreshold.IsChecked = visualizationInfo.LocationConfiguration.MovementThresholdEnabled;
            checkBoxSmoothMovement.IsChecked = visualizationInfo.LocationConfiguration.SmoothMovementEnabled;
            checkBoxConfidenceThreshold.IsChecked = visualizationInfo.LocationConfiguration.ConfidenceThresholdEnabled;
            textBoxSmoothMovementDelay.Text = Convert.ToString(visualizationInfo.LocationConfiguration.TagTransitionTime);
            textBoxHeatMapPersistence.Text = Convert.ToString(visualizationInfo.LocationConfiguration.HeatMapPersistence);
            textBoxHeatMapPersistence.IsEnabled = !isRunning;
            textBoxHeatMapRadius.Text = Convert.ToString(visualizationInfo.LocationConfiguration.HeatMapRadius);
            textBoxHeatMapRadius.IsEnabled = !isRunning;
            textBoxHeatMapIntensity.Text = Convert.ToString(visualizationInfo.LocationConfiguration.HeatMapIntensity);
            textBoxHeatMapIntensity.IsEnabled = !isRunning;

            // The threshold and delay boxes start enabled only when their check box is ticked; the
            // Clicked handlers later just invert IsEnabled, so they rely on this starting state.
            textBoxSmoothMovementDelay.IsEnabled = (checkBoxSmoothMovement.IsChecked == true);
            textBoxMovementThreshold.IsEnabled = (checkBoxMovementThreshold.IsChecked == true);
            textBoxConfidenceThreshold.IsEnabled = (checkBoxConfidenceThreshold.IsChecked == true);

            // Any mode other than the first three named ones selects the heat map radio button.
            if (visualizationInfo.LocationConfiguration.LocationMode == LocationModes.OnlyShowAverage)
            { radioButtonOnlyShowAveragedTags.IsChecked = true; }
            else if (visualizationInfo.LocationConfiguration.LocationMode == LocationModes.OnlyShowReadPoints)
            { radioButtonOnlyShowReadPoints.IsChecked = true; }
            else if (visualizationInfo.LocationConfiguration.LocationMode == LocationModes.ShowBothAveragesAndReadPoints)
            { radioButtonShowBothAveragesAndReadPoints.IsChecked = true; }
            else
            { radioButtonShowHeatMap.IsChecked = true; }

            radioButtonOnlyShowAveragedTags.IsEnabled = !isRunning;
            radioButtonOnlyShowReadPoints.IsEnabled = !isRunning;
            radioButtonShowBothAveragesAndReadPoints.IsEnabled = !isRunning;
            radioButtonShowHeatMap.IsEnabled = !isRunning;

            toiSelectionControl.IsEnabled = !isRunning;

            // The floor plan text is filled in before its check box, so the stored
            // FloorPlanEnabled flag wins over the check that HandleNewFloorPlan derives from the
            // text.
            textBoxFloorPlan.Text = visualizationInfo.LocationConfiguration.FloorPlanFilename;
            checkBoxFloorPlan.IsChecked = visualizationInfo.LocationConfiguration.FloorPlanEnabled;
            textBoxFloorPlanX.Text = visualizationInfo.LocationConfiguration.FloorPlanX.ToString();
            textBoxFloorPlanY.Text = visualizationInfo.LocationConfiguration.FloorPlanY.ToString();
            textBoxFloorPlanHeight.Text = visualizationInfo.LocationConfiguration.FloorPlanHeight.ToString();
            textBoxFloorPlanWidth.Text = visualizationInfo.LocationConfiguration.FloorPlanWidth.ToString();
            textBoxFloorPlanRotation.Text = visualizationInfo.LocationConfiguration.FloorPlanRotation.ToString();

            checkBoxKeepOutArea.IsChecked = visualizationInfo.LocationConfiguration.KeepOutAreaEnabled;
            textBoxKeepOutArea.Text = visualizationInfo.LocationConfiguration.KeepOutAreaFilename;

            textBoxEntryCountdown.Text = visualizationInfo.DirectionConfiguration.EntryCountdown.ToString();
            textBoxExitCountdown.Text = visualizationInfo.DirectionConfiguration.ExitCountdown.ToString();

            buttonOK.Click += OnOKButtonClick;
            buttonCancel.Click += OnCancelButtonClick;
        }

        private List<string> GetFloorPlanFilenames()
        {
            return null;
        }

        /// <summary>
        /// Checks the dialog's integer and file fields before OnOKButtonClick reads them, showing
        /// one message box per failure and returning false if any check failed. Checks run in order
        /// and each location check is skipped once one has failed.
        /// </summary>
        private bool ValidUserInputs()
        {
            bool isValid = true;
            string message = string.Empty;

            // The tag of interest control is checked first; if it fails, all of the location
            // checks in the else branch are skipped.
            if (!toiSelectionControl.IsValid(out message))
            {
                MessageBox.Show(message);
                isValid = false;
            }
            else
            {
                // A check box with no value (null) is treated like an unticked one, so its field
                // isn't checked.
                if (checkBoxUserDefinedCanvas.IsChecked.HasValue)
                {
                    if (checkBoxUserDefinedCanvas.IsChecked.Value)
                    {
                        // TryParse fails on text such as "abc" or "", and negatives are refused:
                        // "-5" fails, "0" and "12" pass.
                        if (!Int32.TryParse(textBoxDistance.Text, out int iTemp) || iTemp < 0)
                        {
                            MessageBox.Show(@"Location parameter ""Distance"" invalid. Must be positive integer.", "Error");
                            isValid = false;
                        }
                    }
                }


                if (isValid && checkBoxMovementThreshold.IsChecked.HasValue)
                {

                    if (checkBoxMovementThreshold.IsChecked.Value)
                    {
                        if (!Int32.TryParse(textBoxMovementThreshold.Text, out int iTemp) || iTemp < 0)
                        {
                            MessageBox.Show(@"Location parameter ""Movement Threshold"" invalid. Must be positive integer.", "Error");
                            isValid = false;
                        }
                    }

                }

                if (isValid && checkBoxSmoothMovement.IsChecked.HasValue)
                {
                    if (checkBoxSmoothMovement.IsChecked.Value)
                    {
                        if (!Int32.TryParse(textBoxSmoothMovementDelay.Text, out int iTemp) || iTemp < 0)
                        {
                            MessageBox.Show(@"Location parameter ""Smooth Movement"" invalid. Must be positive integer.", "Error");
                            isValid = false;
                        }

                    }
                }


                if (isValid && checkBoxConfidenceThreshold.IsChecked.HasValue)
                {
                    if (checkBoxConfidenceThreshold.IsChecked.Value)
                    {
                        // Example: "0" fails the lower bound, "100" passes, "150" fails the upper
                        // bound; text that doesn't parse fails before either bound is tried.
                        if (!Int32.TryParse(textBoxConfidenceThreshold.Text, out int iTemp) || iTemp < CONFIDENCE_THRESHOLD_MIN ||
                            iTemp > CONFIDENCE_THRESHOLD_MAX)
                        {
                            MessageBox.Show($@"Location parameter ""Confidence Threshold"" invalid. Must be positive integer between {CONFIDENCE_THRESHOLD_MIN} and {CONFIDENCE_THRESHOLD_MAX}.", "Error");
                            isValid = false;
                        }

                    }
                }

                if (isValid && checkBoxKeepOutArea.IsChecked.HasValue)
                {
                    if (checkBoxKeepOutArea.IsChecked.Value)
                    {
                        // Whether the keep-out file is acceptable is decided by
                        // KeepOutAreas.IsValidKeepOutAreaFile on the text as typed.
                        if (!KeepOutAreas.IsValidKeepOutAreaFile(textBoxKeepOutArea.Text))
                        {
                            MessageBox.Show(@"Location parameter ""KeepOutAreaFilename"" invalid. Must be a valid filename.");
                            isValid = false;
                        }
                    }
                }

            }

            // This block sits outside the else above and has no isValid guard, so it runs even
            // after an earlier check failed and can show a second message box.
            if (radioButtonShowHeatMap.IsChecked.HasValue)
            {
                if (radioButtonShowHeatMap.IsChecked.Value)
                {
                    // The three heat map fields are checked in order in an else-if chain, so only
                    // the first bad one is reported; radius must be at least 1, persistence may be
                    // 0.
                    if (!Int32.TryParse(textBoxHeatMapPersistence.Text, out int iTemp) || iTemp < 0)
                    {
                        MessageBox.Show(@"Location parameter ""Persistence"" invalid. Must be positive integer.", "Error");
                        isValid = false;
                    }
                    else if (!Int32.TryParse(textBoxHeatMapRadius.Text, out iTemp) || iTemp < 1)
                    {
                        MessageBox.Show(@"Location parameter ""Radius"" invalid. Must be positive non-zero integer.", "Error");
                        isValid = false;
                    }
                    else if (!Int32.TryParse(textBoxHeatMapIntensity.Text, out iTemp) || iTemp < HEAT_MAP_INTENSITY_MIN ||
                        iTemp > HEAT_MAP_INTENSITY_MAX)
                    {
                        MessageBox.Show($@"Location parameter ""Intensity"" invalid. Must be positive integer between {HEAT_MAP_INTENSITY_MIN} and {HEAT_MAP_INTENSITY_MAX}.", "Error");
                        isValid = false;
                    }
                }
            }

            // Only parsing is checked here; any int, including a negative one, is accepted as the
            // update interval.
            if (isValid && !Int32.TryParse(textBoxUpdateInterval.Text, out int updateInterval))
            {
                MessageBox.Show(@"WAM parameter ""Update Interval"" invalid. Must be integer in milliseconds.", "Error");
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Shows a range message; unit is appended after max, and callers here pass an empty unit.
        /// </summary>
        private void DisplayErrorMessage(string propertyName, string min, string max, string unit = "")
        {
            MessageBox.Show($@"Invalid {propertyName}. Value must be between {min} and {max} {unit}.");
        }

        /// <summary>
        /// Validates, copies the controls into visualizationInfo, saves it and closes the dialog. A
        /// failing floor plan or countdown check returns early and leaves the dialog open;
        /// assignments made before that point have already been made.
        /// </summary>
        private void OnOKButtonClick(object sender, EventArgs e)
        {
            // Set when a location setting differs from its stored value; each tracked field is
            // compared before it is overwritten, since the comparison needs the old value.
            bool valuesChanged = false;

            // ValidUserInputs having passed is what lets the Convert.ToInt32 calls below parse
            // text that was checked there.
            if (!ValidUserInputs())
            { return; }

            // The tag of interest settings are saved before the floor plan and countdown checks,
            // so they are saved even when one of those checks returns early.
            toiSelectionControl.SaveSettings();
            // WAM settings are copied without touching valuesChanged, so changing only them
            // doesn't by itself make DialogResult true.
            visualizationInfo.WAMConfiguration.AverageRSSI = checkBoxAverageRSSI.IsChecked.Value;
            visualizationInfo.WAMConfiguration.MaxRSSI = checkBoxMaxRSSI.IsChecked.Value;
            visualizationInfo.WAMConfiguration.MinRSSI = checkBoxMinRSSI.IsChecked.Value;
            visualizationInfo.WAMConfiguration.FirstTimestamp = checkBoxFirstTimestamp.IsChecked.Value;
            visualizationInfo.WAMConfiguration.LastTimestamp = checkBoxLastTimestamp.IsChecked.Value;
            visualizationInfo.WAMConfiguration.Delta = checkBoxDelta.IsChecked.Value;
            visualizationInfo.WAMConfiguration.Antenna = checkBoxAntenna.IsChecked.Value;
            visualizationInfo.WAMConfiguration.Power = checkBoxPower.IsChecked.Value;
            visualizationInfo.WAMConfiguration.IsListView = radioButtonListView.IsChecked.Value;
            visualizationInfo.WAMConfiguration.UpdateInterval = Convert.ToInt32(textBoxUpdateInterval.Text);
            visualizationInfo.WAMConfiguration.ShowTotals = checkBoxShowTotals.IsChecked.Value;
            visualizationInfo.WAMConfiguration.FlipGrid = checkBoxFlipGrid.IsChecked.Value;
            visualizationInfo.WAMConfiguration.ShowUniqueTagPlot = checkBoxShowUniqueTagsPlot.IsChecked.Value;

            valuesChanged |= visualizationInfo.LocationConfiguration.EnableUserDefinedCanvasBounds != checkBoxUserDefinedCanvas.IsChecked.Value;
            visualizationInfo.LocationConfiguration.EnableUserDefinedCanvasBounds = checkBoxUserDefinedCanvas.IsChecked.Value;
            // Distance is read only when user-defined canvas bounds are on; otherwise the stored
            // distance is kept as is.
            if (checkBoxUserDefinedCanvas.IsChecked.Value)
            {
                valuesChanged |= visualizationInfo.LocationConfiguration.Distance != Convert.ToInt32(textBoxDistance.Text);
                visualizationInfo.LocationConfiguration.Distance = Convert.ToInt32(textBoxDistance.Text);
            }

            valuesChanged |= visualizationInfo.LocationConfiguration.GridLinesVisible != checkBoxGridLinesVisible.IsChecked.Value;
            visualizationInfo.LocationConfiguration.GridLinesVisible = checkBoxGridLinesVisible.IsChecked.Value;
            valuesChanged |= visualizationInfo.LocationConfiguration.ReadersVisible != checkBoxReadersVisible.IsChecked.Value;
            visualizationInfo.LocationConfiguration.ReadersVisible = checkBoxReadersVisible.IsChecked.Value;
            valuesChanged |= visualizationInfo.LocationConfiguration.MaximizeWindowSize != checkBoxMaximizeWindowSize.IsChecked.Value;
            visualizationInfo.LocationConfiguration.MaximizeWindowSize = checkBoxMaximizeWindowSize.IsChecked.Value;
            valuesChanged |= visualizationInfo.LocationConfiguration.LocationBlackBackground != checkBoxLocationBlackBackground.IsChecked.Value;
            visualizationInfo.LocationConfiguration.LocationBlackBackground = checkBoxLocationBlackBackground.IsChecked.Value;
            // The tag of interest summary flag and the three enabled flags below are stored
            // without updating valuesChanged.
            visualizationInfo.LocationConfiguration.TagOfInterestSummaryEnabled = checkBoxEnableTOISummary.IsChecked.Value;

            visualizationInfo.LocationConfiguration.MovementThresholdEnabled = checkBoxMovementThreshold.IsChecked.Value;
            visualizationInfo.LocationConfiguration.SmoothMovementEnabled = checkBoxSmoothMovement.IsChecked.Value;
            visualizationInfo.LocationConfiguration.ConfidenceThresholdEnabled = checkBoxConfidenceThreshold.IsChecked.Value;

            // Each threshold value is read only when its check box is ticked, matching the
            // conditions under which ValidUserInputs parsed it.
            if (checkBoxMovementThreshold.IsChecked.Value)
            {
                valuesChanged |= visualizationInfo.LocationConfiguration.MovementThreshold != Convert.ToInt32(textBoxMovementThreshold.Text);
                visualizationInfo.LocationConfiguration.MovementThreshold = Convert.ToInt32(textBoxMovementThreshold.Text);
            }

            if (checkBoxConfidenceThreshold.IsChecked.Value)
            {
                valuesChanged |= visualizationInfo.LocationConfiguration.ConfidenceThreshold != Convert.ToInt32(textBoxConfidenceThreshold.Text);
                visualizationInfo.LocationConfiguration.ConfidenceThreshold = Convert.ToInt32(textBoxConfidenceThreshold.Text);
            }

            if (checkBoxSmoothMovement.IsChecked.Value)
            {
                valuesChanged |= visualizationInfo.LocationConfiguration.TagTransitionTime != Convert.ToInt32(textBoxSmoothMovementDelay.Text);
                visualizationInfo.LocationConfiguration.TagTransitionTime = Convert.ToInt32(textBoxSmoothMovementDelay.Text);
            }

            // The location mode is taken from whichever radio button is checked, with the heat map
            // as the fallback branch, matching the order used in the constructor.
            if (radioButtonOnlyShowAveragedTags.IsChecked.Value)
            {
                valuesChanged |= visualizationInfo.LocationConfiguration.LocationMode != LocationModes.OnlyShowAverage;
                visualizationInfo.LocationConfiguration.LocationMode = LocationModes.OnlyShowAverage;
            }
            else if (radioButtonOnlyShowReadPoints.IsChecked.Value)
            {
                valuesChanged |= visualizationInfo.LocationConfiguration.LocationMode != LocationModes.OnlyShowReadPoints;
                visualizationInfo.LocationConfiguration.LocationMode = LocationModes.OnlyShowReadPoints;
            }
            else if (radioButtonShowBothAveragesAndReadPoints.IsChecked.Value)
            {
                valuesChanged |= visualizationInfo.LocationConfiguration.LocationMode != LocationModes.ShowBothAveragesAndReadPoints;
                visualizationInfo.LocationConfiguration.LocationMode = LocationModes.ShowBothAveragesAndReadPoints;
            }
            else
            {
                valuesChanged |= visualizationInfo.LocationConfiguration.LocationMode != LocationModes.ShowHeatMap;
                visualizationInfo.LocationConfiguration.LocationMode = LocationModes.ShowHeatMap;

                // Heat map parameters are read only in heat map mode, the same condition
                // ValidUserInputs used to check them; in other modes the stored values stay.
                valuesChanged |= visualizationInfo.LocationConfiguration.HeatMapPersistence != Convert.ToInt32(textBoxHeatMapPersistence.Text);
                visualizationInfo.LocationConfiguration.HeatMapPersistence = Convert.ToInt32(textBoxHeatMapPersistence.Text);

                valuesChanged |= visualizationInfo.LocationConfiguration.HeatMapRadius != Convert.ToInt32(textBoxHeatMapRadius.Text);
                visualizationInfo.LocationConfiguration.HeatMapRadius = Convert.ToInt32(textBoxHeatMapRadius.Text);

                // Convert.ToByte can't overflow here because ValidUserInputs already limited
                // intensity to 0..255; for example "255" becomes 255.
                valuesChanged |= visualizationInfo.LocationConfiguration.HeatMapIntensity != Convert.ToByte(textBoxHeatMapIntensity.Text);
                visualizationInfo.LocationConfiguration.HeatMapIntensity = Convert.ToByte(textBoxHeatMapIntensity.Text);
            }

            // The filename is stored even when empty or unticked, so the last typed path is kept.
            valuesChanged |= visualizationInfo.LocationConfiguration.FloorPlanFilename != textBoxFloorPlan.Text;
            visualizationInfo.LocationConfiguration.FloorPlanFilename = textBoxFloorPlan.Text;

            // The file must exist only when the floor plan is ticked and a name is given; an empty
            // name skips this check.
            if (checkBoxFloorPlan.IsChecked.Value && !string.IsNullOrEmpty(visualizationInfo.LocationConfiguration.FloorPlanFilename))
            {
                if (!File.Exists(visualizationInfo.LocationConfiguration.FloorPlanFilename))
                {
                    MessageBox.Show(@"Floor Plan file """ + visualizationInfo.LocationConfiguration.FloorPlanFilename + @""" defined in Application Settings - Location does not exist.", "Error");
                    return;
                }
            }

            // Position, size and rotation are parsed only when the configuration reports its floor
            // plan as an image; each value is stored as soon as it passes, before the next one is
            // checked.
            if (visualizationInfo.LocationConfiguration.IsFloorPlanAnImage())
            {
                if (!double.TryParse(textBoxFloorPlanX.Text, out double tempD))
                {
                    MessageBox.Show(@"Floor Plan parameter ""X"" invalid. Must be number in centimeters.", "Error");
                    return;
                }
                valuesChanged |= visualizationInfo.LocationConfiguration.FloorPlanX != tempD;
                visualizationInfo.LocationConfiguration.FloorPlanX = tempD;

                if (!double.TryParse(textBoxFloorPlanY.Text, out tempD))
                {
                    MessageBox.Show(@"Floor Plan parameter ""Y"" invalid. Must be number in centimeters.", "Error");
                    return;
                }
                valuesChanged |= visualizationInfo.LocationConfiguration.FloorPlanY != tempD;
                visualizationInfo.LocationConfiguration.FloorPlanY = tempD;

                // Height and width must be greater than zero: "0" and "-3" fail, "0.5" passes.
                if (!double.TryParse(textBoxFloorPlanHeight.Text, out tempD) || tempD <= 0)
                {
                    MessageBox.Show(@"Floor Plan parameter ""Height"" invalid. Must be positive number in centimeters.", "Error");
                    return;
                }
                valuesChanged |= visualizationInfo.LocationConfiguration.FloorPlanHeight != tempD;
                visualizationInfo.LocationConfiguration.FloorPlanHeight = tempD;

                if (!double.TryParse(textBoxFloorPlanWidth.Text, out tempD) || tempD <= 0)
                {
                    MessageBox.Show(@"Floor Plan parameter ""Width"" invalid. Must be positive number in centimeters.", "Error");
                    return;
                }
                valuesChanged |= visualizationInfo.LocationConfiguration.FloorPlanWidth != tempD;
                visualizationInfo.LocationConfiguration.FloorPlanWidth = tempD;

                // Rotation is checked inclusive of both ends: -180 and 180 pass, 180.5 fails.
                if (!double.TryParse(textBoxFloorPlanRotation.Text, out tempD) || tempD < -180 || tempD > 180)
                {
                    MessageBox.Show(@"Floor Plan parameter ""Rotation"" invalid. Must be in range -180 to 180.", "Error");
                    return;
                }
                valuesChanged |= visualizationInfo.LocationConfiguration.FloorPlanRotation != tempD;
                visualizationInfo.LocationConfiguration.FloorPlanRotation = tempD;
            }

            // The floor plan counts as enabled only when ticked and the filename text is
            // non-empty, so ticking it with no file stores false.
            valuesChanged |= visualizationInfo.LocationConfiguration.FloorPlanEnabled != (checkBoxFloorPlan.IsChecked.Value && !string.IsNullOrEmpty(textBoxFloorPlan.Text));
            visualizationInfo.LocationConfiguration.FloorPlanEnabled = checkBoxFloorPlan.IsChecked.Value && !string.IsNullOrEmpty(textBoxFloorPlan.Text);

            // The keep-out area follows the same ticked-and-non-empty rule and, like the file name
            // below, isn't tracked in valuesChanged.
            visualizationInfo.LocationConfiguration.KeepOutAreaEnabled = checkBoxKeepOutArea.IsChecked.Value && !string.IsNullOrEmpty(textBoxKeepOutArea.Text);
            visualizationInfo.LocationConfiguration.KeepOutAreaFilename = textBoxKeepOutArea.Text;

            uint uiTemp = 0;
            // UInt32.TryParse rejects negative text outright; the value must then sit inside the
            // DirectionConfiguration bounds, inclusive.
            if (!UInt32.TryParse(textBoxEntryCountdown.Text, out uiTemp)
                || uiTemp < DirectionConfiguration.ENTRY_COUNTDOWN_INTERVAL_MIN
                || uiTemp > DirectionConfiguration.ENTRY_COUNTDOWN_INTERVAL_MAX)
            {
                DisplayErrorMessage("entry countdown", DirectionConfiguration.ENTRY_COUNTDOWN_INTERVAL_MIN.ToString(), DirectionConfiguration.ENTRY_COUNTDOWN_INTERVAL_MAX.ToString(), "");
                return;
            }
            // The entry countdown is stored before the exit countdown is checked, so a bad exit
            // value returns with the new entry value already set.
            visualizationInfo.DirectionConfiguration.EntryCountdown = uiTemp;

            if (!UInt32.TryParse(textBoxExitCountdown.Text, out uiTemp)
                || uiTemp < DirectionConfiguration.EXIT_COUNTDOWN_INTERVAL_MIN
                || uiTemp > DirectionConfiguration.EXIT_COUNTDOWN_INTERVAL_MAX)
            {
                DisplayErrorMessage("exit countdown", DirectionConfiguration.EXIT_COUNTDOWN_INTERVAL_MIN.ToString(), DirectionConfiguration.EXIT_COUNTDOWN_INTERVAL_MAX.ToString(), "");
                return;
            }
            visualizationInfo.DirectionConfiguration.ExitCountdown = uiTemp;

            // Saving happens before DialogResult is chosen, so the settings file is written even
            // when DialogResult ends up false.
            VisualizationSettingsXML.SaveSettingsFile(VisualizationConfiguration.GUI_SETTINGS_FILE, visualizationInfo);

            // Example: during a run, with the location tab selected and only the tag of interest
            // summary toggled, valuesChanged stays false and DialogResult is false; with no run
            // active it is always true.
            DialogResult = (isRunning == false) || valuesChanged || !tabItemGUILocation.IsSelected;
            Close();
        }

        /// <summary>
        /// Closes with DialogResult false and writes nothing back to visualizationInfo or the
        /// settings file.
        /// </summary>
        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Lets the user pick a floor plan, either an image or a floor plan file, and puts the path
        /// in the text box.
        /// </summary>
        private void BrowseFloorPlan_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.DefaultExt = VisualizationConfiguration.FLOOR_PLAN_EXTENSION;
            // The filter offers image types first and the floor plan type second, so images are
            // listed first when the dialog opens.
            openFileDialog.Filter = "Image files (*.bmp, *.dib, *.gif, *.jfif, *.jpe, *.jpg, *.jpeg, *.png, *.tif, *.tiff)|*.bmp;*.dib;*.gif;*.jfif;*.jpe;*.jpg;*.jpeg;*.png;*.tif;*.tiff" + "|Floor Plan (.fpn)|*.fpn";

            // Display OpenFileDialog by calling ShowDialog method
            Nullable<bool> result = openFileDialog.ShowDialog();

            // Get the selected file name and display in a TextBox
            if (result == true)
            {
                string filename = openFileDialog.FileName;
                textBoxFloorPlan.Text = filename;
                // HandleNewFloorPlan is called directly so the check box and field visibility
                // follow the new path right away.
                HandleNewFloorPlan();
            }
        }

        /// <summary>
        /// Lets the user pick a text file for the keep-out area and ticks its check box through
        /// HandleNewKeepOutArea.
        /// </summary>
        private void BrowseKeepOutArea_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.DefaultExt = FileSystem.KEEP_OUT_AREA_FILE_EXTENSION;
            openFileDialog.Filter = "Text file (.txt)|*.txt";


            // Display OpenFileDialog by calling ShowDialog method
            Nullable<bool> result = openFileDialog.ShowDialog();

            // Get the selected file name and display in a TextBox
            if (result == true)
            {
                string filename = openFileDialog.FileName;
                textBoxKeepOutArea.Text = filename;
                HandleNewKeepOutArea();
            }
        }
        /// <summary>
        /// Typing a floor plan path updates the check box and field visibility in the same way as
        /// browsing does.
        /// </summary>
        private void textBoxFloorPlan_TextChanged(object sender, TextChangedEventArgs e)
        {
            HandleNewFloorPlan();
        }

        /// <summary>
        /// Ticks the floor plan check box when there is a path and shows the position, size and
        /// rotation fields unless the path ends in the floor plan extension.
        /// </summary>
        private void HandleNewFloorPlan()
        {
            checkBoxFloorPlan.IsChecked = !string.IsNullOrEmpty(textBoxFloorPlan.Text);

            Visibility visibility = Visibility.Visible;

            // The path is lowercased before the comparison, so the extension is matched whatever
            // its case, for example upper case.
            if (textBoxFloorPlan.Text.ToLower().EndsWith(VisualizationConfiguration.FLOOR_PLAN_EXTENSION))
            {
                visibility = Visibility.Collapsed;
            }

            labelPictureCenter.Visibility = visibility;
            labelFloorPlanX.Visibility = visibility;
            textBoxFloorPlanX.Visibility = visibility;
            labelFloorPlanY.Visibility = visibility;
            textBoxFloorPlanY.Visibility = visibility;
            labelPicture.Visibility = visibility;
            labelFloorPlanWidth.Visibility = visibility;
            textBoxFloorPlanWidth.Visibility = visibility;
            labelFloorPlanHeight.Visibility = visibility;
            textBoxFloorPlanHeight.Visibility = visibility;
            labelFloorPlanRotation.Visibility = visibility;
            textBoxFloorPlanRotation.Visibility = visibility;
        }

        /// <summary>
        /// Ticks the keep-out check box when its path is non-empty and unticks it when the path is
        /// cleared.
        /// </summary>
        private void HandleNewKeepOutArea()
        {
            checkBoxKeepOutArea.IsChecked = !string.IsNullOrEmpty(textBoxKeepOutArea.Text);
        }

        /// <summary>
        /// Editing the distance turns on user-defined canvas bounds, since OnOKButtonClick reads
        /// distance only when they are on.
        /// </summary>
        private void textBoxDistance_TextChanged(object sender, TextChangedEventArgs e)
        {
            checkBoxUserDefinedCanvas.IsChecked = true;
        }

        /// <summary>
        /// Editing any heat map field selects heat map mode, the only mode in which these fields
        /// are checked and stored.
        /// </summary>
        private void textBoxHeatMapPersistence_TextChanged(object sender, TextChangedEventArgs e)
        {
            radioButtonShowHeatMap.IsChecked = true;
        }

        private void textBoxHeatMapRadius_TextChanged(object sender, TextChangedEventArgs e)
        {
            radioButtonShowHeatMap.IsChecked = true;
        }

        private void textBoxHeatMapIntensity_TextChanged(object sender, TextChangedEventArgs e)
        {
            radioButtonShowHeatMap.IsChecked = true;
        }

        /// <summary>
        /// Inverting IsEnabled keeps the box in step with the check box only if the two started
        /// matched, as the constructor sets them; the same holds for the two handlers below.
        /// </summary>
        private void checkBoxMovementThreshold_Clicked(object sender, RoutedEventArgs e)
        {
            textBoxMovementThreshold.IsEnabled = !textBoxMovementThreshold.IsEnabled;
        }

        private void checkBoxSmoothMovement_Clicked(object sender, RoutedEventArgs e)
        {
            textBoxSmoothMovementDelay.IsEnabled = !textBoxSmoothMovementDelay.IsEnabled;
        }

        private void checkBoxConfidenceThreshold_Clicked(object sender, RoutedEventArgs e)
        {
            textBoxConfidenceThreshold.IsEnabled = !textBoxConfidenceThreshold.IsEnabled;
        }
    }
}
