/*
 * Lets the user build and edit a list of RFID readers, one row of controls per reader, working on
 * a clone of the list handed in so the caller's list is only replaced through events. Each row's
 * controls sit in eight parallel lists that share their index with overallPanel.Children and
 * allReadersCopy, and every handler finds its row by looking up the sender in one of those lists.
 * Reader names come from subfolders of the profiles folder, and profile names come from the files
 * inside them. OK validates the rows, saves profile and reader settings files, raises Apply and
 * closes; any other close raises Cancel with the copy.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.IO;
using System.Windows.Data;
using System.Text;
using System.Net;
using System.Net.Sockets;
using ItemTest.source.regulatory;
using Unity;
using System.Linq;
using Impinj.OctaneSdk;

namespace ItemTest
{
    /// <summary>
    /// Interaction logic for ReaderSetupWindow.xaml
    /// </summary>
    public partial class ReaderSetupWindow
    {
        /// <summary>
        /// Passed to PromptWindow by PromptForReaderName when the New button asks for a hostname.
        /// </summary>
        public const string PROMPT_VALUE = "hostname";
        public const string PROMPT_TITLE = "Input hostname";

        #region Member Variables
        /// <summary>
        /// Handed on unchanged to every ProfileConfigurationWindow opened from OnConfigureClick.
        /// </summary>
        private IUnityContainer _unityContainer;
        /// <summary>
        /// Holds the window most recently opened by OnConfigureClick. OnProfileWindowApply reads
        /// its tab selection, so this field must still point at the window that raised Apply.
        /// </summary>
        private ProfileConfigurationWindow profileConfigurationWindow;

        #endregion Member Variables

        #region Member Properties
        /// <summary>
        /// Remembered tab choices from the last configuration window that was applied for an active
        /// reader. OnConfigureClick uses them to preselect tabs the next time, limited by whether
        /// the reader is an xArray or xSpan.
        /// </summary>
        public bool WAMTabSelected
        {
            get;
            set;
        }
        public bool LocationTabSelected
        {
            get;
            set;
        }
        public bool DirectionTabSelected
        {
            get;
            set;
        }
        /// <summary>
        /// A relative path, so it resolves against the process's current directory. OnOKClick
        /// writes the whole reader list to it after raising Apply.
        /// </summary>
        public static string READER_SETTINGS_FILE = Path.Combine("app", "ReaderSettings.xml");
        /// <summary>
        /// isAntennaHubEnabled treats a Speedway R420 reporting 32 antennas, or a Speedway R120
        /// reporting 8, as a reader with an antenna hub. Any other count or model gives false.
        /// </summary>
        public static uint R420_ANTENNA_HUB_ANTENNA_COUNT = 32;
        public static uint R120_ANTENNA_HUB_ANTENNA_COUNT = 8;

        #endregion Member Properties

        #region Events
        /// <summary>
        /// Apply is raised by OnOKClick with allReadersCopy as Result. Cancel is raised by
        /// ReaderSetupWindow_OnClose when the window closes without a true DialogResult.
        /// </summary>
        public event EventHandler<ApplySettingsEventArgs<AllReaders>> Apply;
        public event EventHandler<CancelSettingsEventArgs<AllReaders>> Cancel;

        #endregion Events

        /// <summary>
        /// Gets and sets the copy of allReaders maintained by this window for cancelation purposes. 
        /// </summary>
        private AllReaders allReadersCopy;

        // we want to override the previous profile selection window tab index when
        // the readers first load. when a new reader or new profile
        // is loaded, keep the tabs on the same window. whether or not the tab applies
        // depends on the ReaderModel
        private bool utilitiesSelectedLast;

        #region ColumnLists
        /// <summary>
        /// The eight lists are parallel: index i in each one, in overallPanel.Children and in
        /// allReadersCopy all describe row i. AddRow, RemoveRow and DeleteReader must change all of
        /// them together, or IndexOf lookups in the handlers will address the wrong reader.
        /// </summary>
        private List<Label> readerNameLabels = new List<Label>();
        private List<ComboBox> readerNameComboBoxes = new List<ComboBox>();
        private List<Button> configButtons = new List<Button>();
        private List<Button> activeButtons = new List<Button>();
        private List<TextBox> nicknameTextBoxes = new List<TextBox>();
        private List<ComboBox> profileComboBoxes = new List<ComboBox>();
        private List<Button> browseProfileButtons = new List<Button>();
        private List<Button> removeRowButtons = new List<Button>();
        #endregion ColumnLists

        #region Construction
        /// <summary>
        /// The caller must set Owner before the dialogs opened from here are shown, because several
        /// handlers copy Owner.Icon. Rows are built in list order, and Compare starts enabled only
        /// if at least one reader is active.
        /// </summary>
        public ReaderSetupWindow(IUnityContainer unityContainer, AllReaders allReaders)
        {
            InitializeComponent();
            _unityContainer = unityContainer;

            //Copy allReaders
            allReadersCopy = (AllReaders)allReaders.Clone();

            cancelButton.Click += OnCancelClick;
            okButton.Click += OnOKClick;

            compareButton.IsEnabled = false;

            //Populate widgets with logic from allReaders.
            for (int c = 0; c < allReaders.Count; c++)
            {
                // Here index is always below the copy's count, so AddRow reuses the existing entry
                // and clears its IsNewRow flag instead of appending a blank reader.
                AddRow(c);
                if (allReaders[c].IsActive)
                {
                    compareButton.IsEnabled = true;
                }
            }

            addButton.Click += OnAddClick;
            deleteButton.Click += OnDeleteClick;
            newButton.Click += OnNewClick;
            compareButton.Click += OnCompareClick;
        }
        #endregion Construction

        #region Widget Creation
        /// <summary>
        /// Removes a specific row from the list view.
        /// </summary>
        /// <param name="index">The index to use to find the sub-items to remove.</param>
        private void RemoveRow(int index)
        {
            // Removes the row at the same index from every parallel list, the panel and the copy,
            // then renumbers the labels. For example, removing row 2 of 4 leaves labels 1:, 2:,
            // 3:. Control names keep their old index, but nothing looks controls up by name.
            readerNameLabels.RemoveAt(index);
            readerNameComboBoxes.RemoveAt(index);
            configButtons.RemoveAt(index);
            activeButtons.RemoveAt(index);
            nicknameTextBoxes.RemoveAt(index);
            profileComboBoxes.RemoveAt(index);
            browseProfileButtons.RemoveAt(index);
            removeRowButtons.RemoveAt(index);
            overallPanel.Children.RemoveAt(index);
            allReadersCopy.Remove(index);

            // Update the row labels with the row index.
            for (int c = 0; c < readerNameComboBoxes.Count; c++)
            {
                readerNameLabels[c].Content = string.Format("{0}: ", c + 1);
            }
        }

        /// <summary>
        /// Copies the name, the active state and the nickname from each row into the copy before
        /// showing the comparison, so edits not yet validated are included. The active state is
        /// read back from the button text, which SetActiveButtonProperties sets.
        /// </summary>
        private void OnCompareClick(Object sender, EventArgs e)
        {
            for (int c = 0; c < allReadersCopy.Count; c++)
            {
                allReadersCopy[c].Name = readerNameComboBoxes[c].Text;
                allReadersCopy[c].IsActive = (string)activeButtons[c].Content == ENABLED_STRING;
                allReadersCopy[c].Nickname = nicknameTextBoxes[c].Text;
            }
            ComparisonWindow window = new ComparisonWindow(allReadersCopy);
            window.Owner = this;
            window.Icon = this.Owner.Icon;
            window.ShowDialog();
        }


        /// <summary>
        /// When the add a new row button is clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Any arguments for the event.</param>
        private void OnAddClick(object sender, EventArgs e)
        {
            // Passing the current count makes AddRow append a new blank reader that starts active.
            AddRow(allReadersCopy.Count);
        }

        /// <summary>
        /// Returns a suggested nickname, or currentNickName unchanged when the user has edited the
        /// nickname, the host name is null, or no rule below applies. Only the part before the
        /// first dot is searched for dashes. If that part has two or more dashes, the text after
        /// the second-to-last dash is used. Otherwise an IPv4 address gives its last two octets
        /// joined by a dash, and an IPv6 address gives its last two non-empty groups joined by a
        /// dash.
        /// </summary>
        private string ProposedNickName(string currentNickName, bool bUserChanged, string HostName)
        {
            // If the current Nicname for a reaer was not changed and we do have a non-empty, non-null hostname
            // then we will try to propose a "sensible" Nickname for this reader that is made up of portions
            // of the hostname
            string nickname = currentNickName;
            if ((false == bUserChanged) && (null != HostName))
            {
                // Only look at the part of the hostname before the domain-name
                int dotIndex = HostName.IndexOf('.');

                int num_dashes = 0;
                Stack<char> host_name_stack = new Stack<char>();
                // Walks backwards from the character just before the first dot, or from the last
                // character when there is no dot, collecting characters in reverse.
                for (int i = (dotIndex > -1 ? dotIndex : HostName.Length) - 1; i >= 0; i--)
                {
                    if (HostName[i] == '-')
                    {
                        num_dashes++;
                        // The loop stops before pushing the second dash found. For example,
                        // name-ab-cd.domain pushes d, c, -, b, a and then stops at the dash before
                        // ab, which leaves ab-cd.
                        if (num_dashes > 1)
                            break;
                    }

                    host_name_stack.Push(HostName[i]);
                }

                // Popping the stack restores the original character order. With zero or one dash
                // the code falls through to the IP address checks.
                if (num_dashes > 1)
                {
                    StringBuilder sb = new StringBuilder();
                    while (host_name_stack.Count > 0)
                        sb.Append(host_name_stack.Pop());

                    nickname = sb.ToString();
                }
                else
                {
                    IPAddress address;
                    if (IPAddress.TryParse(HostName, out address))
                    {
                        if (address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            string[] hostname = HostName.Split('.');
                            int sz = hostname.Length;
                            // For a dotted IPv4 string w.x.y.z this gives y-z. A string without
                            // dots that still parses as IPv4 has no dots to replace, so it is
                            // returned as it is.
                            if (2 <= sz)
                                nickname = hostname[sz - 2] + "-" + hostname[sz - 1];
                            else
                                nickname = HostName.Replace(".", "-");
                        }
                        else if (address.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            string[] hostname = HostName.Split(':');
                            int sz = hostname.Length;
                            Stack<string> hostname_stack = new Stack<string>();
                            int pieces = 0;
                            // Empty pieces, which come from :: runs or from a leading or trailing
                            // colon, are skipped. For example, groups ending ...:g7::g8 give g7
                            // and g8.
                            while (sz > 0 && pieces < 2)
                            {
                                sz--;
                                if (string.IsNullOrEmpty(hostname[sz]))
                                    continue;

                                pieces++;
                                hostname_stack.Push(hostname[sz]);
                            }

                            // A Stack enumerates from the top, and the later group was pushed
                            // first, so the join comes out in address order: g7-g8.
                            nickname = string.Join("-", hostname_stack);
                        }
                    }
                }
            }

            return nickname;
        }

        /// <summary>
        /// Sets both Content and Foreground together. OnCompareClick reads Content back as the
        /// active state, and OnIsActiveButtonClicked compares Foreground with ENABLED_COLOR to
        /// decide which way to toggle.
        /// </summary>
        private void SetActiveButtonProperties(Button isActiveButton, bool isActive)
        {
            if (isActive)
            {
                isActiveButton.Content = ENABLED_STRING;
                isActiveButton.Foreground = ENABLED_COLOR;
                isActiveButton.FontWeight = FontWeights.UltraBold;
            }
            else
            {
                isActiveButton.Content = DISABLED_STRING;
                isActiveButton.Foreground = DISABLED_COLOR;
                isActiveButton.FontWeight = FontWeights.Normal;
            }
        }

        /// <summary>
        /// Takes in an index in order to create and update the widgets that represent the information
        /// in the model at the index.
        /// </summary>
        /// <param name="index">The index of the reader to show.</param>
        private void AddRow(int index)
        {
            // An index past the end creates a new active ReaderConfiguration. A lower index builds
            // controls for an existing entry and marks it as not new, which keeps
            // ReaderSetupWindow_OnClose from stopping its RDD capture on cancel.
            if (index >= allReadersCopy.Count)
            {
                ReaderConfiguration reader = new ReaderConfiguration();

                reader.IsActive = true;
                allReadersCopy.Add(reader);
            }
            else
            {
                allReadersCopy[index].IsNewRow = false;
            }

            StackPanel rowPanel = new StackPanel();
            rowPanel.Orientation = Orientation.Horizontal;

            // Add the reader index column
            Label indexLabel = new Label();
            // Labels number rows from 1, so index 0 shows as 1:. RemoveRow and DeleteReader
            // rewrite these labels after removing rows.
            indexLabel.Content = string.Format("{0}: ", index + 1);
            indexLabel.Height = 23;
            indexLabel.HorizontalAlignment = HorizontalAlignment.Left;
            indexLabel.Name = "label" + index;
            indexLabel.VerticalAlignment = VerticalAlignment.Center;
            readerNameLabels.Add(indexLabel);
            rowPanel.Children.Add(indexLabel);

            // Add the is active column
            Button buttonIsActive = new Button();
            buttonIsActive.Width = 80;
            buttonIsActive.Name = string.Format("buttonIsActive{0}", index + 1);
            buttonIsActive.Height = 23;
            buttonIsActive.VerticalAlignment = VerticalAlignment.Center;
            buttonIsActive.HorizontalAlignment = HorizontalAlignment.Left;
            buttonIsActive.Margin = new Thickness(5, 0, 0, 0);
            buttonIsActive.Click += OnIsActiveButtonClicked;
            // The button starts out showing the model's IsActive value, and clicks are routed to
            // OnIsActiveButtonClicked.
            SetActiveButtonProperties(buttonIsActive, allReadersCopy[index].IsActive);
            activeButtons.Add(buttonIsActive);
            rowPanel.Children.Add(buttonIsActive);

            //Add the reader name column
            ComboBox readerNameComboBox = new ComboBox();
            readerNameComboBox.Height = 23;
            readerNameComboBox.HorizontalAlignment = HorizontalAlignment.Left;
            readerNameComboBox.Name = "readerNameComboBox" + index;
            readerNameComboBox.VerticalAlignment = VerticalAlignment.Center;
            readerNameComboBox.Width = 200;
            readerNameComboBox.IsEditable = false;
            readerNameComboBox.SelectedItem = allReadersCopy[index].Name;
            // The list of reader names is read from the profiles folder when the row is built.
            // OnReaderNameClick reloads it whenever the drop-down is pressed.
            readerNameComboBox.ItemsSource = GetReaderComboBoxItems(); 
            // The binding reads the reader's RDDActive value through RDDCaptureInvertConverter and
            // drives IsEnabled. The same binding object is also applied to the profile combo box,
            // Browse and remove buttons, so all four follow the same value.
            Binding activeBinding = new Binding("RDDActive");
            activeBinding.Source = allReadersCopy[index];
            activeBinding.Converter = new source.converters.RDDCaptureInvertConverter();
            activeBinding.Mode = BindingMode.OneWay;
            readerNameComboBox.SetBinding(IsEnabledProperty, activeBinding);
            Thickness margin = new Thickness();
            margin.Left = 5;
            readerNameComboBox.Margin = margin;
            readerNameComboBoxes.Add(readerNameComboBox);
            rowPanel.Children.Add(readerNameComboBox);
            // Both key releases and selection changes run OnReaderNameChanged, so a key press
            // alone resets the row's model and region and re-proposes a nickname.
            readerNameComboBox.KeyUp += OnReaderNameChanged;
            readerNameComboBox.SelectionChanged += OnReaderNameChanged;

            // To allow the reader name combo-box to be updated (if reader profiles are
            // added through the setup window), register event-handler callbacks on events
            // indicating the user is interacting with the drop-down.
            readerNameComboBox.PreviewMouseLeftButtonDown += OnReaderNameClick;

            // Add the configure button
            Button configButton = new Button();
            configButton.Content = "Configure";
            configButton.Height = 23;
            configButton.HorizontalAlignment = HorizontalAlignment.Left;
            configButton.Name = "configButton" + index;
            configButton.VerticalAlignment = VerticalAlignment.Center;
            configButton.Width = 75;
            // Configure starts disabled for a row with no reader name. OnReaderNameChanged turns
            // it on once a name is chosen.
            configButton.IsEnabled = !string.IsNullOrEmpty(allReadersCopy[index].Name);
            Thickness configButtonMargin = new Thickness();
            configButtonMargin.Left = 5;
            configButton.Margin = configButtonMargin;
            configButton.Click += OnConfigureClick;
            configButtons.Add(configButton);
            rowPanel.Children.Add(configButton);

            // Add the nickname column
            TextBox nicknameTextBox = new TextBox();
            nicknameTextBox.Text = allReadersCopy[index].Nickname;
            nicknameTextBox.Height = 23;
            nicknameTextBox.HorizontalAlignment = HorizontalAlignment.Left;
            nicknameTextBox.Name = "textBoxNickname" + index;
            nicknameTextBox.VerticalAlignment = VerticalAlignment.Center;
            nicknameTextBox.Width = 75;
            // Make sure we know to not set the nickname to anything besides what the user specified anymore.
            nicknameTextBox.KeyUp += OnNickNameChanged;
            nicknameTextBox.MouseUp += OnNickNameChanged;
            Thickness nicknameMargin = new Thickness();
            nicknameMargin.Left = 5;
            nicknameTextBox.Margin = nicknameMargin;
            nicknameTextBoxes.Add(nicknameTextBox);
            rowPanel.Children.Add(nicknameTextBox);

            // Add the profile column
            ComboBox profileComboBox = new ComboBox();
            profileComboBox.Height = 23;
            profileComboBox.HorizontalAlignment = HorizontalAlignment.Left;
            profileComboBox.Name = "profile" + index;
            profileComboBox.VerticalAlignment = VerticalAlignment.Center;
            profileComboBox.Width = 100;
            profileComboBox.IsEditable = false;
            profileComboBox.SelectedItem = allReadersCopy[index].Profile;
            // Pressing the drop-down rebuilds its item list from disk through
            // RefreshProfileComboBox, so profiles added since the row was built appear.
            profileComboBox.PreviewMouseLeftButtonDown += OnProfileClick;
            profileComboBox.SetBinding(IsEnabledProperty, activeBinding);

            var profileNames = GetProfilesAtReaderDirectory(allReadersCopy[index].Name);
            // A reader folder with no profile files gets default profiles created for the
            // SpeedwayR120 model, and the folder is then listed again.
            if( profileNames.Count == 0 )
            {
                // there will always be a profile, for new readers create the default ones
                FileSystem.CreateReader(allReadersCopy[index].Name, ReaderModel.SpeedwayR120);
                profileNames = GetProfilesAtReaderDirectory(allReadersCopy[index].Name);
            }

            profileComboBox.ItemsSource = profileNames;
            Thickness profileMargin = new Thickness();
            profileMargin.Left = 5;
            profileComboBox.Margin = margin;
            profileComboBoxes.Add(profileComboBox);
            rowPanel.Children.Add(profileComboBox);
            // Subscribed only after the items and selection are set, so building the row does not
            // run OnProfileChanged or load a profile file.
            profileComboBox.SelectionChanged += OnProfileChanged;

            // Add the browse profile column
            Button browseProfile = new Button();
            browseProfile.Height = 23;
            browseProfile.Name = "browse" + index;
            browseProfile.VerticalAlignment = VerticalAlignment.Center;
            browseProfile.Width = 60;
            browseProfile.Content = "Browse";
            browseProfile.Margin = new Thickness(5, 0, 0, 0);
            browseProfile.Click += OnBrowseProfileClick;
            browseProfile.SetBinding(IsEnabledProperty, activeBinding);
            browseProfileButtons.Add(browseProfile);
            rowPanel.Children.Add(browseProfile);

            // Add the remove button column

            Button removeRowButton = new Button();
            removeRowButton.Height = 23;
            removeRowButton.Name = "remove" + index;
            removeRowButton.VerticalAlignment = VerticalAlignment.Center;
            removeRowButton.Width = 25;
            removeRowButton.Content = "X";
            removeRowButton.Foreground = REMOVE_COLOR;
            removeRowButton.Margin = new Thickness(18, 0, 0, 0);
            removeRowButton.Click += OnRemoveRowClick;
            removeRowButton.SetBinding(IsEnabledProperty, activeBinding);
            removeRowButtons.Add(removeRowButton);
            rowPanel.Children.Add(removeRowButton);

            // The row panel is appended last. Its child index matches the list index only while
            // overallPanel holds nothing but rows.
            overallPanel.Children.Add(rowPanel);
        }
        #endregion Widget Creation

        #region Events
        /// <summary>
        /// Returns one entry per subfolder of profiles, and each '~' in a folder name is shown as
        /// ':'. CreateDirectory makes the folder when it is missing and does nothing when it
        /// exists, so an empty list rather than an exception comes back on first use. An
        /// IOException also yields whatever names were gathered before it.
        /// </summary>
        internal static List<string> GetReaderComboBoxItems()
        {
            List<string> returnNames = new List<string>();

            try
            {
                Directory.CreateDirectory("profiles");
                foreach (string directory in Directory.GetDirectories("profiles"))
                {
                    string directoryToAdd = Path.GetFileName(directory);
                    returnNames.Add(directoryToAdd.Replace('~', ':'));
                }
            }
            catch (IOException)
            {
                // The profiles directory could not be read.
            }

            return returnNames;
        }

        private void OnCancelClick(Object sender, EventArgs e)
        {
            // Setting DialogResult to false lets ReaderSetupWindow_OnClose raise Cancel.
            // DialogResult can only be set when the window was opened with ShowDialog.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Validates only the clicked row, then fetches its capabilities if they are still unknown,
        /// loads the chosen profile, checks for an antenna hub and opens the configuration window.
        /// Each failure stops with a message box and nothing is opened.
        /// </summary>
        private void OnConfigureClick(Object sender, EventArgs e)
        {
            Button configButton = (Button)sender;
            int index = configButtons.IndexOf(configButton);
            if (!ValidateReaderSettings(index))
            {
                return;
            }
            bool continueToOpenWindow = true;
            if (!allReadersCopy[index].AreReaderCapabilitiesKnown())
            {
                string message;
                // The && chain stops at the first step that fails, so message holds that step's
                // error text.
                bool success = allReadersCopy[index].SetReaderCapabilities(out message)
                    && allReadersCopy[index].SetLLRPReaderCapabilities(out message)
                    && allReadersCopy[index].SetReaderConfig(out message);
                if( !success )
                {
                    System.Windows.MessageBox.Show(message, "Error");
                    continueToOpenWindow = false;
                }
            }
            // The window needs a profile name. A row whose capabilities failed has already shown
            // its error, so it gets no second message.
            if (continueToOpenWindow == true && !string.IsNullOrEmpty(profileComboBoxes[index].Text))
            {
                if (profileComboBoxes[index].SelectedItem != null)
                {
                    // Load the selected profile before putting it in the profile configuration window.
                    LoadSelectedProfile(index, profileComboBoxes[index].SelectedItem.ToString());
                }

                // Connects to the reader and disconnects again each time Configure is used, so an
                // unreachable reader shows an error here but still opens the window with the hub
                // disabled.
                bool enableAntennaHub = isAntennaHubEnabled(allReadersCopy[index]);

                profileConfigurationWindow = new ProfileConfigurationWindow(this._unityContainer, readerNameComboBoxes[index].Text, profileComboBoxes[index].Text, allReadersCopy[index].ReaderModel, allReadersCopy[index].Region, allReadersCopy[index], index,false, enableAntennaHub);
                profileConfigurationWindow.Owner = this;
                profileConfigurationWindow.Icon = Owner.Icon;
                // Set the selected tab to the last saved window
                bool isXArray = allReadersCopy[index].IsXArray();
                bool isXSpan = allReadersCopy[index].IsXSpan();
                // WAM is selected when it was remembered or when the reader is neither an xArray
                // nor an xSpan. Location needs an xArray, and Tag Direction needs an xArray or an
                // xSpan, so remembered tabs a model lacks are not reselected.
                profileConfigurationWindow.tabItemWAM.IsSelected = WAMTabSelected || (!isXArray && !isXSpan);
                profileConfigurationWindow.tabItemLocation.IsSelected = LocationTabSelected && isXArray;
                profileConfigurationWindow.tabItemTagDirection.IsSelected = DirectionTabSelected
                    && (isXArray || isXSpan);
                // even though the Utilities tab does not deal with reader config,
                // launch it to the last selected tab
                profileConfigurationWindow.tabItemUtilities.IsSelected = utilitiesSelectedLast;
               
                // OnProfileWindowApply gets the row index and profile name from this window, and
                // uses them to refresh the profile list and record the tab choices.
                profileConfigurationWindow.Apply += OnProfileWindowApply;
                profileConfigurationWindow.ShowDialog();
            }
            else if (continueToOpenWindow == true)
            {
                System.Windows.MessageBox.Show("No profile selected.", "Error");
            }
        }

        /// <summary>
        /// Connects, queries the feature set, then disconnects. An Octane failure counts as no hub;
        /// a reader left connected by a failed query is disconnected as well.
        /// </summary>
        public static bool isAntennaHubEnabled(ReaderConfiguration readerConfiguration)
        {
            // The result starts false, so a null configuration, a null Reader, or a failed query
            // all report no hub.
            bool antennaHubEnabled = false;

            if (readerConfiguration != null && readerConfiguration.Reader != null)
            {
                try
                {
                    readerConfiguration.Reader.Connect();

                    FeatureSet readerFeatures = readerConfiguration.Reader.QueryFeatureSet();
                    if ((readerFeatures.AntennaCount == R420_ANTENNA_HUB_ANTENNA_COUNT && readerFeatures.ModelName == "Speedway R420")
                        || (readerFeatures.AntennaCount == R120_ANTENNA_HUB_ANTENNA_COUNT && readerFeatures.ModelName == "Speedway R120"))
                        antennaHubEnabled = true;
                }
                catch (OctaneSdkException ex)
                {
                    System.Windows.MessageBox.Show(ex.Message + "\nFailed to check for antenna hub.");
                }
                finally
                {
                    // Runs on success and on failure alike, so the reader is not left connected
                    // after the query.
                    if (readerConfiguration.Reader.IsConnected)
                        readerConfiguration.Reader.Disconnect();
                }
            }

            return antennaHubEnabled;
        }

        /// <summary>
        /// Result.Item1 is the row index that OnConfigureClick passed to the window, and Item2 is
        /// the profile name to select.
        /// </summary>
        private void OnProfileWindowApply(Object sender, ApplySettingsEventArgs<Tuple<int, string>> e)
        {
            // Update the preview when it is closed.
            int index = e.Result.Item1;
            string profileName = e.Result.Item2;

            // Remember the current tab selection to use it for the next reader / profile added
            // this also updates it for the current selected reader / profile if the cancel 
            // button is clicked out of the reader setup window
            if (this.allReadersCopy[index].IsActive)
            {
                WAMTabSelected = profileConfigurationWindow.tabItemWAM.IsSelected;
                LocationTabSelected = profileConfigurationWindow.tabItemLocation.IsSelected;
                DirectionTabSelected = profileConfigurationWindow.tabItemTagDirection.IsSelected;
            }
            utilitiesSelectedLast = profileConfigurationWindow.tabItemUtilities.IsSelected;

            // The item list is rebuilt first, so a profile saved under a new name in the
            // configuration window is present before it is selected.
            RefreshProfileComboBox(index);
            profileComboBoxes[index].SelectedItem = profileName;
        }

        /// <summary>
        /// Resolves readerName and adds each of its addresses to activeReaderIPAddresses, which the
        /// caller shares across rows. It returns false, after a message box, when resolution fails
        /// or when an address is already in the set from an earlier row. For example, if row 1
        /// resolves to A and row 2 also resolves to A, row 2 is reported.
        /// </summary>
        private bool IsUniqueAddress(string readerName, ref HashSet<string> activeReaderIPAddresses)
        {
            bool returnIsNotDuplicateAddress = true;

            string errorMessage = string.Empty;

            bool isDuplicateAddress = false;

            string address = string.Empty;

            IEnumerable<IPAddress> ipAddresses;

            if (TryGetIpAddress(readerName, out ipAddresses, out errorMessage))
            {
                HashSet<string> ownAddresses = new HashSet<string>();
                
                foreach (IPAddress ipAddress in ipAddresses)
                {
                    address = ipAddress.ToString();

                    // ownAddresses stops a name that resolves to the same address twice from
                    // flagging itself.
                    if (activeReaderIPAddresses.Contains(address) && !ownAddresses.Contains(address))
                    {
                        isDuplicateAddress = true;
                        break;
                    }

                    // Addresses added before a duplicate is found stay in the shared set. The
                    // caller stops at the first failure, so the set is not used again after that.
                    activeReaderIPAddresses.Add(address);

                    if (!ownAddresses.Contains(address))
                    {
                        ownAddresses.Add(address);
                    }
                }
            }

            // A resolution error is reported in preference to a duplicate. On a duplicate, address
            // holds the address that collided.
            if (returnIsNotDuplicateAddress && !string.IsNullOrEmpty(errorMessage))
            {
                returnIsNotDuplicateAddress = false;
                System.Windows.MessageBox.Show("Invalid reader name \"" + readerName + "\": " + errorMessage, "Error");
            }
            else if (returnIsNotDuplicateAddress && isDuplicateAddress)
            {
                returnIsNotDuplicateAddress = false;

                // Popup warning message box
                System.Windows.MessageBox.Show("Duplicate reader name \"" + readerName + "\": Address -> " + address, "Error");
            }

            return returnIsNotDuplicateAddress;
        }

        /// <summary>
        /// With the default of -1, every active row is checked from top to bottom, so the later of
        /// two clashing rows is reported. With a row index, only that row is checked, and the
        /// address and nickname sets start out empty for it. The first failure shows a message and
        /// stops the loop.
        /// </summary>
        private bool ValidateReaderSettings(int targettedRow = -1)
        {
            bool returnIsValid = true;
            HashSet<string> validatedActiveReaders = new HashSet<string>(); // List of names of readers that are active.
            HashSet<string> nicknames = new HashSet<string>(); // This will tell us if we have duplicate nicknames
            HashSet<string> activeReaderIPAddresses = new HashSet<string>(); // We don't want duplicate IP Addresses (if the reader name is an IP Address)
            // Rows above the targeted row are skipped entirely, and rows below it only have their
            // nickname copied.
            int startIndex = (targettedRow >= 0 ? targettedRow : 0);
            //For this to work as intended it must iterate from top to bottom in the setup window.
            for (int i = startIndex; i < allReadersCopy.Count; i++)
            {
                string readerNickname = nicknameTextBoxes[i].Text;
                // Nicknames are copied into the model for every row the loop reaches, whether it
                // is validated or not.
                allReadersCopy[i].Nickname = readerNickname;

                if ((targettedRow < 0 && allReadersCopy[i].IsActive) || targettedRow == i)
                {
                    string readerName = readerNameComboBoxes[i].Text;
                    string readerProfile = profileComboBoxes[i].Text;
                    // A row without a reader name is switched to inactive instead of being
                    // reported as an error, so OK can still succeed when such rows exist.
                    if (string.IsNullOrEmpty(readerName))
                    {
                        // Not a valid reader
                        SetActiveButtonProperties(activeButtons[i], false);
                        allReadersCopy[i].IsActive = false;
                    }
                    else if (string.IsNullOrEmpty(readerProfile))
                    {
                        returnIsValid = false;
                        System.Windows.MessageBox.Show("Invalid profile for Reader " + (i + 1)
                                                        + "\nProfile does not exist.", "Error");
                        // One of the validated readers or trying to validate all, no reader selected, break early
                        break;
                    }
                    else
                    {
                        // Determine if the reader is a valid hostname or IP address
                        if (!IsUniqueAddress(readerName, ref activeReaderIPAddresses))
                        {
                            returnIsValid = false;
                            break;
                        }

                        // Nicknames must be unique among the validated rows. Two rows with empty
                        // nicknames also count as duplicates here.
                        if (nicknames.Contains(readerNickname))
                        {
                            returnIsValid = false;
                            System.Windows.MessageBox.Show("Duplicate reader nickname \"" + readerNickname + "\"", "Error");
                            break;
                        }

                        validatedActiveReaders.Add(readerName);
                        nicknames.Add(readerNickname);
                        // The name and profile are written to the model only after the address and
                        // nickname checks pass.
                        allReadersCopy[i].Name = readerName;
                        allReadersCopy[i].Profile = readerProfile;
                    }
                }
            }

            return returnIsValid;
        }

        /// <summary>
        /// Wraps Dns.GetHostAddresses and returns false with the exception message instead of
        /// throwing. On failure, addressList stays null.
        /// </summary>
        public bool TryGetIpAddress(string readerName, out IEnumerable<IPAddress> addressList, out string errorMessage)
        {
            string hostName = string.Empty;

            bool success = true;
            errorMessage = string.Empty;
            addressList = null;

            try
            {
                addressList = Dns.GetHostAddresses(readerName);
            }
            catch (ArgumentNullException ex)
            {
                errorMessage = ex.Message;
                success = false;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                errorMessage = ex.Message;
                success = false;
            }
            catch (SocketException ex)
            {
                errorMessage = ex.Message;
                success = false;
            }
            catch (ArgumentException ex)
            {
                // ArgumentNullException and ArgumentOutOfRangeException derive from
                // ArgumentException, so they are caught first. The out-of-range case covers host
                // names longer than DNS allows.
                errorMessage = ex.Message;
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Steps run in a fixed order: validate, fill in unknown capabilities for active readers,
        /// reload their profiles from file, save profile files for every named row, raise Apply,
        /// save the reader settings file, then close with DialogResult true so that no Cancel is
        /// raised.
        /// </summary>
        private void OnOKClick(Object sender, EventArgs e)
        {
            HashSet<string> validatedActiveReaders = new HashSet<string>(); // List of names of readers that are active.
            HashSet<string> nicknames = new HashSet<string>(); // This will tell us if we have duplicate nicknames

            // Validate reader settings
            if (!ValidateReaderSettings())
            {
                return;
            }

            // We only want to run this code if we didn't run it earlier when we click the "Configure" Button.
            for (int i = 0; i < allReadersCopy.Count; ++i)
            {
                if (allReadersCopy[i].IsActive)
                {
                    // Unlike OnConfigureClick, this path does not call SetLLRPReaderCapabilities.
                    // Any failure shows its message and returns, leaving the window open.
                    if (!allReadersCopy[i].AreReaderCapabilitiesKnown())
                    {
                        string message;
                        bool success = allReadersCopy[i].SetReaderCapabilities(out message)
                            && allReadersCopy[i].SetReaderConfig(out message);

                        if (!success)
                        {
                            System.Windows.MessageBox.Show(message, "Error");
                            return;
                        }
                    }

                    // Reset profile configuration to default, because we are saving back all profiles we have edited.
                    allReadersCopy[i].ProfileConfiguration = new ProfileConfiguration();
                    // The active reader's profile is replaced with a fresh ProfileConfiguration
                    // and filled from its profile file. LoadSelectedProfile does nothing when the
                    // file or the selected reader name is missing, and the fresh default is then
                    // what is saved below.
                    LoadSelectedProfile(i, allReadersCopy[i].Profile);
                }
            }

            // Save all profiles that have been edited.
            for (int i = 0; i < allReadersCopy.Count; ++i)
            {
                // Every row with a name is saved, including inactive ones. The profile folder is
                // created when missing, and the file is written as profiles/<sanitized
                // name>/<profile>.profile.
                if (!string.IsNullOrEmpty(allReadersCopy[i].Name))
                {
                    string replacedName = FileSystem.GetSanitizedDirectoryName(allReadersCopy[i].Name);
                    string readerFilename = Path.Combine("profiles", replacedName);

                    Directory.CreateDirectory(readerFilename);
                    string profileFile = Path.Combine(readerFilename, allReadersCopy[i].Profile + ".profile");
                    ProfileSettingsXML.SaveSettingsFile(profileFile, allReadersCopy[i].ProfileConfiguration);
                }
            }

            // Apply is raised only when it has subscribers, and before the settings file is
            // written.
            if (Apply != null)
            {
                Apply(this, new ApplySettingsEventArgs<AllReaders>
                {
                    Result = allReadersCopy
                });
            }

            // Save the persistent configuration to file.
            ReaderSettingsXML.SaveSettingsFile(READER_SETTINGS_FILE, allReadersCopy);

            // Close the setup window
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Runs on KeyUp and MouseUp. The flag it sets makes ProposedNickName keep the user's text
        /// from then on.
        /// </summary>
        private void OnNickNameChanged(Object sender, EventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            if (textBox != null)
            {
                int index = nicknameTextBoxes.IndexOf(textBox);

                allReadersCopy[index].NickNameOverridden = true;
            }
        }

        /// <summary>
        /// Runs on every key release and on every selection change in a reader combo box. The model
        /// and region are reset to unknown because they belonged to the previous reader.
        /// </summary>
        private void OnReaderNameChanged(Object sender, EventArgs e)
        {
            ComboBox readerNameComboBox = (ComboBox)sender;

            int index = readerNameComboBoxes.IndexOf(readerNameComboBox);

            allReadersCopy[index].Region = RegulatoryRegionFactory.REGION_UNKNOWN;
            allReadersCopy[index].ReaderModel = ReaderModel.Unknown;
            string readerName = readerNameComboBox.Text;
            if (readerNameComboBox.SelectedItem != null)
            {
                // A selected name takes priority over the combo box text. The row's profile list
                // is rebuilt from that reader's folder.
                readerName = readerNameComboBox.SelectedItem.ToString();

                List<string> profiles = GetProfilesAtReaderDirectory(readerName);
                profileComboBoxes[index].ItemsSource = profiles;
                ReaderConfiguration readerConfiguration = allReadersCopy[index];
                allReadersCopy[index].Name = readerConfiguration.Name = readerName;

                // Only want to do this if we are actually changing the reader. Otherwise there will
                // be two changes saved. One, when the component is updated in the GUI, and one when
                // it is saved back to the reader component in the model.
                if (profiles.Count > 0)
                {
                    // will always select default if it exists
                    profileComboBoxes[index].SelectedIndex = GetDefaultProfileIndex(profileComboBoxes[index]);
                    // Setting SelectedIndex above can already have run OnProfileChanged, which
                    // stores and loads the same profile. The profile is loaded again below in
                    // either case.
                    readerConfiguration.Profile = (string) profileComboBoxes[index].SelectedItem;
                }

                LoadSelectedProfile(index, allReadersCopy[index].Profile);
            }
            else
            {
                allReadersCopy[index].Name = readerName;
            }

            // Get a proposed nickname for this reader, based on its name.
            string nickname = ProposedNickName(nicknameTextBoxes[index].Text, allReadersCopy[index].NickNameOverridden, readerName);

            // The row is marked active in the model as well as on the button.
            allReadersCopy[index].Nickname = nicknameTextBoxes[index].Text = nickname;
            // Changing the name always makes the row active and enables Configure and the profile
            // combo box when the name is not empty. The nickname box is overwritten with the
            // proposal, which is the current text when the user has set it.
            allReadersCopy[index].IsActive = true;
            SetActiveButtonProperties(activeButtons[index], true);
            configButtons[index].IsEnabled = !string.IsNullOrEmpty(readerName);
            profileComboBoxes[index].IsEnabled = !string.IsNullOrEmpty(readerName);
        }

        /// <summary>
        /// Returns the index of the item whose text is exactly Default, or 0 when there is none.
        /// The only caller runs it just after filling the items.
        /// </summary>
        private int GetDefaultProfileIndex(ComboBox comboBox)
        {
            for( int i = 0; i < comboBox.Items.Count; ++i )
            {
                if( comboBox.Items[i].ToString() == "Default" )
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Pressing the profile drop-down reloads its items for the row's current reader name.
        /// </summary>
        private void OnProfileClick(Object sender, EventArgs e)
        {
            ComboBox profileComboBox = (ComboBox)sender;
            int index = profileComboBoxes.IndexOf(profileComboBox);
            RefreshProfileComboBox(index);
        }

        /// <summary>
        /// Lists the profile files for the reader named in the model. When there are none it
        /// creates the SpeedwayR120 defaults and lists again, so the drop-down is filled in again
        /// after profiles are added elsewhere.
        /// </summary>
        private void RefreshProfileComboBox(int index)
        {
            ComboBox profileComboBox = profileComboBoxes[index];
            List<string> profileItems = GetProfilesAtReaderDirectory(allReadersCopy[index].Name);
            
            if (profileItems.Count == 0)
            {
                // there will always be a profile, for new readers create the default ones
                FileSystem.CreateReader(allReadersCopy[index].Name, ReaderModel.SpeedwayR120);
                profileItems = GetProfilesAtReaderDirectory(allReadersCopy[index].Name);
            }
            profileComboBox.ItemsSource = profileItems;
        }

        private void OnReaderNameClick(Object sender, EventArgs e)
        {
            ComboBox readerNameComboBox = (ComboBox)sender;
            UpdateReaderNameItems(readerNameComboBox);
        }

        /// <summary>
        /// Re-reads the reader folders so that readers created by New appear in every drop-down
        /// when it is opened.
        /// </summary>
        private void UpdateReaderNameItems(ComboBox readerNameComboBox)
        {
            readerNameComboBox.ItemsSource = GetReaderComboBoxItems();
        }

        /// <summary>
        /// Finds the clicked button's row by reference and opens the custom profile browser for
        /// that row.
        /// </summary>
        private void OnBrowseProfileClick(Object sender, EventArgs e)
        {
            for (int i = 0; i < browseProfileButtons.Count; ++i)
            {
                if (ReferenceEquals(browseProfileButtons[i], sender))
                {
                    CustomBrowse(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Copies the chosen file into the row's reader folder, overwriting any file of the same
        /// name. A cancelled dialog leaves FileName empty, so nothing is copied.
        /// </summary>
        private void OSBrowse(int index)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            // FileName returned by the dialog box is the entire path.
            dlg.ShowDialog();
            string filePath = dlg.FileName;
            if (!string.IsNullOrEmpty(filePath))
            {
                string fileName = Path.GetFileName(filePath);
                string replacedName = FileSystem.GetSanitizedDirectoryName(allReadersCopy[index].Name);
                File.Copy(filePath, Path.Combine("profiles", replacedName, fileName), true);
            }
        }

        /// <summary>
        /// BrowseProfileWindow receives the row index, and passes it back in Apply so that
        /// OnApplyProfile knows which reader's folder to copy into.
        /// </summary>
        private void CustomBrowse(int index)
        {
            BrowseProfileWindow browse = new BrowseProfileWindow(index, allReadersCopy[index].Name);
            browse.Icon = this.Owner.Icon;
            browse.Owner = this;
            browse.Apply += OnApplyProfile;
            browse.ShowDialog();
        }

        /// <summary>
        /// Item2 is the source path and Item3 is the file name to use inside the reader's profile
        /// folder. A failed copy shows a message and skips the reload.
        /// </summary>
        private void OnApplyProfile(Object sender, ApplySettingsEventArgs<Tuple<int, string, string>> e)
        {
            int index = e.Result.Item1;
            string filePath = e.Result.Item2;
            string fileName = e.Result.Item3;

            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    File.Copy(filePath, Path.Combine("profiles", FileSystem.GetSanitizedDirectoryName(allReadersCopy[index].Name), fileName), true);
                }
                catch (IOException)
                {
                    System.Windows.MessageBox.Show(string.Format("Failed to copy to file: {0}.", fileName), "Error");
                    return;
                }
            }

            // Load the saved configuration in the readers copy anyway ... since the list of profiles could have changed
            LoadSelectedProfile(index, allReadersCopy[index].Profile);
        }

        /// <summary>
        /// Returns every file name in profiles/&lt;sanitized reader name&gt;, with the extension
        /// removed and whatever the extension is. A missing folder gives an empty list.
        /// </summary>
        private List<string> GetProfilesAtReaderDirectory(string readerName)
        {
            List<string> returnedProfileNames = new List<string>();
            string replacedName = FileSystem.GetSanitizedDirectoryName(readerName);
            string readerPath = Path.Combine("profiles", replacedName);

            if (Directory.Exists(readerPath))
            {
                foreach (string path in Directory.GetFiles(readerPath))
                {
                    string pathToAdd = Path.GetFileNameWithoutExtension(path);
                    returnedProfileNames.Add(pathToAdd);
                }
            }

            return returnedProfileNames;
        }

        private void OnProfileChanged(Object sender, EventArgs e)
        {
            ComboBox profileComboBox = (ComboBox)sender;
            int index = profileComboBoxes.IndexOf(profileComboBox);

            // The selection is stored as the row's profile and loaded at once. A cleared selection
            // stores null.
            allReadersCopy[index].Profile = (string) profileComboBox.SelectedItem;

            LoadSelectedProfile(index, allReadersCopy[index].Profile);
        }

        /// <summary>
        /// Reads profiles/&lt;reader&gt;/&lt;profile&gt;.profile into the row's existing
        /// ProfileConfiguration, parsing it for the reader's model, region and MaxPowerIndex.
        /// Nothing happens when no reader name is selected in the combo box or when the file does
        /// not exist. The folder name comes from the combo box selection, not from the model's
        /// Name.
        /// </summary>
        private void LoadSelectedProfile(int index, string profile)
        {
            if (readerNameComboBoxes[index].SelectedItem != null)
            {
                // this control is still allowing reader select, only combobox is to select readers now
                string fileName = Path.Combine("profiles", FileSystem.GetSanitizedDirectoryName(readerNameComboBoxes[index].SelectedItem.ToString()),
                profile + ".profile");
                if (File.Exists(fileName))
                {
                    ProfileConfiguration profileConfiguration = allReadersCopy[index].ProfileConfiguration;

                    ProfileSettingsXML.ParseSettingsXML(fileName, profileConfiguration,
                        allReadersCopy[index].ReaderModel, allReadersCopy[index].Region, allReadersCopy[index].MaxPowerIndex);

                    // For the DRMInventory and WaveHandling recommended profiles, the antenna IDs
                    // are replaced with the model's recommended set. This happens only when the
                    // capabilities are known, because the model is needed to choose that set and
                    // its maximum antenna number.
                    if (profileConfiguration.RecommendedProfile != ProfileConfiguration.RecommendedProfiles.NoSelection
                        && (profileConfiguration.RecommendedProfile == ProfileConfiguration.RecommendedProfiles.DRMInventory
                        || profileConfiguration.RecommendedProfile == ProfileConfiguration.RecommendedProfiles.WaveHandling))
                    // Grand Prix does not mean to be this exclusive, but this makes these first two profiles work right away.
                    {
                        if (allReadersCopy[index].AreReaderCapabilitiesKnown())
                        {
                            string recommendedAntennas = ReaderUtilities.GetRecommendedAntennaString(allReadersCopy[index].ReaderModel);
                            uint maxAntenna = ReaderUtilities.GetMaxAntenna(allReadersCopy[index].ReaderModel);
                            allReadersCopy[index].ProfileConfiguration.WAMConfiguration.TrySetAntennaIDs(recommendedAntennas, maxAntenna);
                        }
                    }
                }
            }
        }

        private void OnDeleteClick(Object sender, EventArgs e)
        {
            // When no reader names exist, a message is shown instead of the delete dialog.
            if (DeleteReaderWindow.GetAllReaderNames().Count == 0)
            {
                System.Windows.MessageBox.Show("Error: no readers to delete.");
            }
            else
            {
                DeleteReaderWindow window = new DeleteReaderWindow();
                window.Icon = this.Owner.Icon;
                window.Owner = this;
                window.Delete += OnDeleteReader;
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Deletes the reader's profile folder recursively, then removes every row with that name
        /// even when the delete failed. A missing folder raises DirectoryNotFoundException, which
        /// is an IOException, so it is reported and the rows are still removed.
        /// </summary>
        private void DeleteReader(string readerName)
        {
            try
            {
                string replacedName = FileSystem.GetSanitizedDirectoryName(readerName);
                Directory.Delete(Path.Combine("profiles", replacedName), true);
            }
            catch (IOException)
            {
                System.Windows.MessageBox.Show(string.Format("Could not delete reader {0}.", readerName), "Error");
            }

            // Delete the reader even if the configuration does not exist on disk
            {
                // Iterating from the end keeps the indexes of rows not yet visited valid as
                // matching rows are removed.
                for (int index = readerNameComboBoxes.Count - 1; index >= 0; --index)
                {
                    if (allReadersCopy[index].Name == readerName && !string.IsNullOrEmpty(allReadersCopy[index].Name))
                    {
                        readerNameLabels.RemoveAt(index);
                        readerNameComboBoxes.RemoveAt(index);
                        configButtons.RemoveAt(index);
                        activeButtons.RemoveAt(index);
                        nicknameTextBoxes.RemoveAt(index);
                        profileComboBoxes.RemoveAt(index);
                        browseProfileButtons.RemoveAt(index);
                        removeRowButtons.RemoveAt(index);
                        overallPanel.Children.RemoveAt(index);

                        // A removed row's RDD capture is stopped so that it does not keep running
                        // after its row is gone.
                        if (allReadersCopy[index].RDDActive)
                        {
                            allReadersCopy[index].StopRDDCapture();
                        }
                        allReadersCopy.Remove(index);
                    }
                }

                // Update the row labels with the row index.
                for (int c = 0; c < readerNameComboBoxes.Count; c++)
                {
                    readerNameLabels[c].Content = string.Format("{0}: ", c + 1);
                }

                // Compare is only switched off here, never switched on, because a delete cannot
                // make a reader active.
                if (!allReadersCopy.AreThereAnyActiveReaders())
                {
                    this.compareButton.IsEnabled = false;
                }
            }
        }

        private void OnDeleteReader(Object sender, ApplySettingsEventArgs<string> toDeleteArgs)
        {
            string toDelete = toDeleteArgs.Result;
            DeleteReader(toDelete);
        }

        /// <summary>
        /// Toggles the row between active and inactive. Turning one off disables Compare only when
        /// no active reader remains, and turning one on always enables it.
        /// </summary>
        private void OnIsActiveButtonClicked(object sender, RoutedEventArgs e)
        {
            Button clickedActiveButton = sender as Button;
            int index = activeButtons.IndexOf(clickedActiveButton);
            // The state is taken from the button's Foreground, which works because
            // SetActiveButtonProperties is the only code that sets it.
            if (clickedActiveButton.Foreground == ENABLED_COLOR)
            {
                allReadersCopy[index].IsActive = false;
                SetActiveButtonProperties(clickedActiveButton, false);

                //Checks to see if we should turn compare back off
                foreach (ReaderConfiguration reader in allReadersCopy)
                {
                    if (reader.IsActive)
                    {
                        compareButton.IsEnabled = true;
                        return; //exit once if finds compare isn't needed to be turned off
                    }
                }
                compareButton.IsEnabled = false;
            }
            else
            {
                allReadersCopy[index].IsActive = true;
                compareButton.IsEnabled = true;
                SetActiveButtonProperties(clickedActiveButton, true);
            }
        }

        private void OnRemoveRowClick(Object sender, EventArgs e)
        {
            Button removeRowButton = sender as Button;

            int row = removeRowButtons.IndexOf(removeRowButton);

            // A button not in the list gives -1, which is ignored.
            if (row >= 0)
            {
                RemoveRow(row);
            }
        }

        /// <summary>
        /// Prefills the prompt with the previous input and puts the caret after it. okPressed
        /// reports whether the dialog was confirmed, and the result is trimmed of surrounding
        /// whitespace.
        /// </summary>
        private string PromptForReaderName(string initialInput, out bool okPressed)
        {
            PromptWindow window = new PromptWindow(PROMPT_VALUE, PROMPT_TITLE);
            window.Icon = this.Owner.Icon;
            window.Owner = this;
            window.textBoxPrompt.Text = initialInput;
            window.textBoxPrompt.CaretIndex = initialInput.Length;
            window.ShowDialog();
            okPressed = window.OK;
            return window.Result.Trim();
        }

        /// <summary>
        /// Keeps prompting until a test connection succeeds or the user cancels. After a failure
        /// the prompt reopens with the text that was entered. A cancel leaves readerName empty and
        /// returns false.
        /// </summary>
        private bool TryGetReaderName(out string readerName)
        {
            bool keepPrompting = true; // Keep prompting while this is set.
            bool goodReaderName = false;
            bool okPressed = false;
            readerName = string.Empty;
            while (!goodReaderName && keepPrompting)
            {
                readerName = PromptForReaderName(readerName, out okPressed);

                keepPrompting = false; // Stop prompting unless connecting to the reader fails.

                if (okPressed)
                {
                    try
                    {
                        // A name that resolves is replaced by the host name DNS returns, so an IP
                        // address may become a host name. A SocketException leaves the input as it
                        // was, for the connection test below.
                        IPHostEntry entry = Dns.GetHostEntry(readerName);
                        readerName = entry.HostName;
                    }
                    catch (SocketException)
                    {
                        // Silently handle this exception so we can check it again with the API. We can support IP address and hostname
                    }

                    try
                    {
                        // A connect followed by a disconnect is the only check that the reader
                        // answers. Only SocketException and OctaneSdkException are turned into a
                        // re-prompt.
                        ImpinjReaderAdapter readerAdapter = new ImpinjReaderAdapter(String.Empty, String.Empty);
                        readerAdapter.Connect(readerName);
                        readerAdapter.Disconnect();
                        goodReaderName = true; // No problem connecting to the reader.
                    }
                    catch (SocketException)
                    {
                        System.Windows.Forms.MessageBox.Show("Error! The hostname could not be resolved. Please specify a valid hostname.", "Invalid Reader Hostname Specified!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        keepPrompting = true;
                        okPressed = false;
                    }
                    catch (OctaneSdkException ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message, "Reader Error!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        keepPrompting = true;
                        okPressed = false; // We couldn't connect to the reader.
                    }
                }
                else
                {
                    readerName = string.Empty;
                }
            }

            return okPressed; // Indicates whether a reader name was successfully selected.
        }

        /// <summary>
        /// Checks a new reader's capabilities, LLRP capabilities and configuration in that order,
        /// showing the message from the first step that fails. It then creates the reader's profile
        /// folder and places the reader in the first row with no name, or in a new row.
        /// </summary>
        private void OnNewClick(object sender, EventArgs e)
        {
            bool foundReader = false;

            string newReaderName = string.Empty;

            // Check that the reader exists.
            if(TryGetReaderName(out newReaderName))
            {
                string message;
                ReaderConfiguration config = new ReaderConfiguration();
                config.Name = newReaderName;
                // Check the reader capabilities and model.
                if (config.SetReaderCapabilities(out message))
                {
                    if (config.SetLLRPReaderCapabilities(out message))
                    {
                        if (config.SetReaderConfig(out message))
                        {
                            // Warn if profile might be overwriten.
                            if( FileSystem.ReaderFolderExists(newReaderName) &&
                                System.Windows.Forms.MessageBox.Show("Warning! A profile for this reader already exists! Do you want to overwrite?", "Reader Already Setup", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes )
                            {
                                // Answering Yes deletes the existing folder and also removes every
                                // row already showing this reader. Answering No leaves both in
                                // place before CreateReader runs.
                                DeleteReader(newReaderName);
                            }

                            // Reader read without error, call it and create profiles
                            if (FileSystem.CreateReader(newReaderName, config.ReaderModel))
                            {
                                // A row with an empty name is reused before any new row is added.
                                for (int i = 0; i < allReadersCopy.Count; ++i)
                                {
                                    if (string.IsNullOrEmpty(allReadersCopy[i].Name))
                                    {
                                        // We found an empty line, fill it up with reader data
                                        this.UpdateReaderNameItems(readerNameComboBoxes[i]);
                                        // The items are refreshed first so the new name can be
                                        // selected. Selecting it runs OnReaderNameChanged, which
                                        // resets the model and region to unknown, so the values
                                        // from config must be assigned after this line.
                                        readerNameComboBoxes[i].SelectedItem = newReaderName;
                                        allReadersCopy[i].Reader = config.Reader;
                                        allReadersCopy[i].ReaderModel = config.ReaderModel;
                                        allReadersCopy[i].Region = config.Region;
                                        allReadersCopy[i].IsActive = true;
                                        foundReader = true;

                                        break;
                                    }
                                }

                                if (!foundReader)
                                {
                                    // Add in the new reader.
                                    int index = allReadersCopy.Count;
                                    // AddRow appends a blank active row at this index, and the
                                    // assignments that follow the selection overwrite the unknown
                                    // model and region.
                                    AddRow(index);
                                    readerNameComboBoxes[index].SelectedItem = newReaderName;

                                    allReadersCopy[index].Reader = config.Reader;
                                    allReadersCopy[index].ReaderModel = config.ReaderModel;
                                    allReadersCopy[index].Region = config.Region;
                                    allReadersCopy[index].IsActive = true;
                                }
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(message, "Error");
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(message, "Error");
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(message, "Error");
                }
            }
        }

        /// <summary>
        /// Recomputes Compare from scratch: it is enabled when any reader in the copy is active.
        /// </summary>
        private void checkBoxActive_OnClick(Object sender, RoutedEventArgs e)
        {
            this.compareButton.IsEnabled = false; //default off, turn back on if something does have isActive
            foreach (ReaderConfiguration reader in allReadersCopy)
            {
                if (reader.IsActive)
                {
                    compareButton.IsEnabled = true;
                    break; // exit the loop early since compare will be blue if even one reader is active
                }
            }
        }

        /// <summary>
        /// Runs on every close. Only a close without a true DialogResult stops RDD capture for rows
        /// still flagged as new and raises Cancel with the copy.
        /// </summary>
        private void ReaderSetupWindow_OnClose(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!DialogResult.HasValue || !DialogResult.Value)
            {
                foreach (ReaderConfiguration reader in allReadersCopy)
                {
                    if (reader.IsNewRow)
                    {
                        reader.StopRDDCapture();
                        reader.RDDActive = false;
                    }
                }

                Cancel(this, new CancelSettingsEventArgs<AllReaders>
                {
                    Result = allReadersCopy
                });
            }
        }
        #endregion Events
    }
}
