/*
 * Runs the tray side of the manageability service: an icon in the notification area with a context
 * menu, and a window that shows service status, driver versions and events. The constructor starts
 * two background workers. One is a task that watches the service state, through a WMI watcher
 * while that is active and by polling otherwise. The other is a thread that answers consent
 * requests arriving on a named pipe by showing a modal dialog. Both hand UI work to the window's
 * Dispatcher, because only the UI thread may touch controls. Driver and BIOS details are gathered
 * through WMI queries and a file scan into the shared driverElement, and power or session changes
 * restart the whole process.
 */
using AMSTRAYUI.AMSToaster;
using AMSTRAYUI.ViewModels;
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace AMSTRAYUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One logger for the class; its output goes where the configuration loaded at the start of
        /// the constructor sends it.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(MainWindow));

        // The service writes its status message (JSON, named as JsonAMSParameters) to this pipe.
        private const string AMS_ServiceToTrayUI_Pipe = "ServiceToTrayUI";
        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to select the window style word that
        /// DisableMaximizeButton edits.
        /// </summary>
        private const int GWL_STYLE = -16;
        // Poll interval until the service's first message, and pause between consent requests.
        private const int Busy_Icon_wait = 1000;
        /// <summary>
        /// Both values are in milliseconds; Busy_Icon_wait is also the sleep between passes of the
        /// service monitoring loop.
        /// </summary>
        private const int RPC_Sleep = 1000;

        /// <summary>
        /// The 32-bit style accessors; DisableMaximizeButton reads the style with GetWindowLong,
        /// changes one bit and writes it back with SetWindowLong.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Built in the constructor; the power and session handlers hide and dispose it before the
        /// process relaunches itself.
        /// </summary>
        private System.Windows.Forms.NotifyIcon ni;
        /// <summary>
        /// Assigned as DataContext at the end of the constructor, so bindings resolve only after
        /// the tray icon and the workers are in place.
        /// </summary>
        private MainViewModel _mainViewModel;
        /// <summary>
        /// Zero until MainWindow_SourceInitialized stores the native handle; DisableMaximizeButton
        /// throws while it is still zero.
        /// </summary>
        private IntPtr _windowHandle;
        private Thread ui_load_update;
        /// <summary>
        /// Service monitoring task created by CheckingserviceActivity; it runs until
        /// cancellationTokenSource is cancelled.
        /// </summary>
        private Task servicestate;
        private ManagementEventWatcher _serviceStatusWatcher;
        /// <summary>
        /// Volatile because the monitoring task reads it on every pass; while it is true, the loop
        /// neither polls the service nor re-arms the watcher.
        /// </summary>
        private volatile bool _isWmiMonitoringActive;
        private string _currentServiceName;
        private string serviceStatus;
        /// <summary>
        /// Cleared by OpenClicked after any state other than Stopped has been handled; a stopped
        /// service leaves it set.
        /// </summary>
        private bool isApplicationLaunchingfirst = true;
        private bool isClosingApp;
        /// <summary>
        /// Cancels the service monitoring loop; its token is also handed to the Task constructor.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private CancellationToken cancellationToken => cancellationTokenSource.Token;
        private readonly CancellationTokenSource uiLoadCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Ends the consent loop in CustomMessageBox, which checks it at the top of each pass,
        /// after a successful connect and while pausing between requests.
        /// </summary>
        private readonly CancellationTokenSource consentCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// These keep the consent log quiet while retrying: the attempt and timeout messages are
        /// written once, and both flags reset after a successful connect so the next outage is
        /// logged again.
        /// </summary>
        private bool _consentPipeAttemptLogged;
        private bool _consentPipeTimeoutLogged;
        /// <summary>
        /// Set after a failed read of the status pipe and cleared on the next successful connect,
        /// so a long outage writes a single log line.
        /// </summary>
        private bool _amsPipeFailureLogged;

        /// <summary>
        /// Parsed fields of the latest distinct status message; read_jsondata_fromams replaces the
        /// whole map rather than merging into it.
        /// </summary>
        private Dictionary<TrayKey, string> valuesFromAMS = new Dictionary<TrayKey, string>();
        private Dictionary<TrayKey, string> uiFields = new Dictionary<TrayKey, string>();
        /// <summary>
        /// Both become true together when a new status message arrives. got_ams_value decides
        /// whether the busy icon or the grid is shown.
        /// </summary>
        private volatile bool got_ams_value;
        private volatile bool hasvalue_from_ams;
        private Dictionary<string, string> driverInfo = new Dictionary<string, string>();
        private Dictionary<string, string> driverfields = new Dictionary<string, string>();
        /// <summary>
        /// Receives every driver and BIOS name and version gathered below; names are wrapped in
        /// brackets, and missing values read [Unavailable] for a name and Unavailable for a
        /// version.
        /// </summary>
        private readonly DriverElement driverElement = new DriverElement();
        private Eventlogs eventlogs;
        private string KVMStatus = string.Empty;
        private string kvmCurrentStatus = string.Empty;
        private bool isKVMStartedOnce;
        // Focusable TextBlocks of each tab, in tab order.
        private List<List<TextBlock>> tabTextBlocks;
        /// <summary>
        /// Cache of the window's buttons for ApplyCurrentTheme; null means the visual tree must be
        /// walked again.
        /// </summary>
        private List<Button> themeAwareButtons;

        public MainWindow()
        {
            // Configures log4net from the entry assembly's repository before anything else, so the
            // start line and all later logging reach the configured appenders.
            log4net.Config.XmlConfigurator.Configure(log4net.LogManager.GetRepository(System.Reflection.Assembly.GetEntryAssembly()));
            log.Info("########### Starting AMS Tray UI ###########");
            // Must come before any use of named elements such as dataGrid and rootPivot, which it
            // creates.
            InitializeComponent();
            Resourcesettings();
            HideGeneralStatusIndicatorsAtStartup();
            // The grid starts bound to the shared collection itself; Updateevents later rebinds
            // it.
            dataGrid.ItemsSource = Global.eventlogsCollection;
            // Only TextBlocks that are direct children of a tab's Grid are collected, one list per
            // tab in Items order. A tab whose content is not a Grid gets an empty list, which
            // keeps list indexes aligned with SelectedIndex.
            tabTextBlocks = rootPivot.Items.Cast<TabItem>()
                .Select(tab => tab.Content is Grid grid ? grid.Children.OfType<TextBlock>().ToList() : new List<TextBlock>())
                .ToList();

            // The icon shows the service as stopped until its state is known.
            ni = new System.Windows.Forms.NotifyIcon
            {
                Icon = Properties.Resources.appicon_stopped,
                Text = Global.rmLookup.GetString("productname"),
                ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip()
            };
            // Double-click goes to its own handler; the menu items below call OpenClicked,
            // OnHelpClicked and OnExitClicked.
            ni.DoubleClick += _notifyIcon_DoubleClick;
            ni.ContextMenuStrip.Items.Add("Open", null, OpenClicked);
            ni.ContextMenuStrip.Items.Add("Help", null, OnHelpClicked);
            ni.ContextMenuStrip.Items.Add("Exit", null, OnExitClicked);
            // Set only after the menu is complete, so the icon never appears without its items.
            ni.Visible = true;

            // Starts the monitoring task at once, so the first status check runs before the window
            // is ever shown.
            CheckingserviceActivity();
            // A background thread, so it does not keep the process alive once the foreground
            // threads have ended.
            new Thread(CustomMessageBox) { IsBackground = true }.Start();
            // Static system events; the handlers relaunch the process on resume, on suspend and on
            // certain session changes.
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            Microsoft.Win32.SystemEvents.SessionSwitch += OnSessionSwitch;

            _mainViewModel = new MainViewModel();
            DataContext = _mainViewModel;
        }

        /// <summary>
        /// Reads the service's status message from its pipe into Global.ServiceToTrayUI; a new
        /// message replaces valuesFromAMS. The busy icon shows until a first message has come.
        /// </summary>
        private void read_jsondata_fromams()
        {
            try
            {
                // A new client is opened for each call and disposed afterwards, so each call reads
                // over a new connection.
                using (var pipeClient = new NamedPipeClientStream(".", AMS_ServiceToTrayUI_Pipe, PipeDirection.In))
                {
                    // Waits at most one second for the server; a timeout throws into the catch
                    // below, which leaves the earlier values untouched.
                    pipeClient.Connect(1000);
                    _amsPipeFailureLogged = false;
                    // A single Read of up to 4096 characters is taken as the whole message; a
                    // longer message is cut to what that one call returns.
                    char[] buffer = new char[4096];
                    using (StreamReader sr = new StreamReader(pipeClient))
                    {
                        int charsRead = sr.Read(buffer, 0, buffer.Length);
                        // Trailing NUL characters are stripped, so padding does not make two equal
                        // messages compare as different.
                        Global.ServiceToTrayUI = new string(buffer, 0, charsRead).TrimEnd('\0');
                    }
                }
                // Only text that differs from the last stored message is parsed; a repeated
                // message leaves valuesFromAMS and both flags as they are.
                if (Global.ServiceToTrayUI != Global.StoredServiceToTrayUI)
                {
                    Global.StoredServiceToTrayUI = Global.ServiceToTrayUI;
                    // The result of getRPCValues replaces the map wholesale, so keys missing from
                    // the new message disappear from it.
                    valuesFromAMS = getRPCValues(Global.ServiceToTrayUI);
                    got_ams_value = true;
                    hasvalue_from_ams = true;
                }
            }
            catch (Exception ex)
            {
                // Logged once per run of failures; the last values stay on screen.
                if (!_amsPipeFailureLogged)
                {
                    log.Info("Could not read the service's status pipe, retrying: " + ex.Message);
                    _amsPipeFailureLogged = true;
                }
            }

            // got_ams_value is never cleared in this method, so once any message has arrived the
            // grid stays visible even while later reads fail.
            if (got_ams_value)
            {
                CollapseBusyIcon_ShowGrid();
            }
            else
            {
                showBusyIcon_CollapseGrid();
            }
        }

        /// <summary>
        /// Entry point for the recursive walk; the set and counters are new on each call, so IDs
        /// are unique within one walk, not across calls.
        /// </summary>
        private void EnsureAutomationPropertiesForVisibleTree(DependencyObject root)
        {
            EnsureAutomationPropertiesForVisibleTree(root, new HashSet<string>(), new Dictionary<string, int>());
        }

        /// <summary>
        /// The tooltip takes the window's current brushes when it is built; a later
        /// ApplyCurrentTheme gives the window new brushes but does not reach tooltips that already
        /// exist.
        /// </summary>
        private ToolTip ApplyBackgroundTooltip(string text)
        {
            return new ToolTip { Content = text, Background = Background, Foreground = Foreground };
        }

        /// <summary>
        /// Applies the Windows app theme (Settings, Personalize) to the window and its buttons;
        /// high contrast keeps the system colours.
        /// </summary>
        private void ApplyCurrentTheme()
        {
            bool dark = false;
            // High contrast skips the registry, so the window keeps the system brushes chosen
            // below.
            if (!SystemParameters.HighContrast)
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize"))
                {
                    // AppsUseLightTheme is a DWORD that comes back as int, and 0 means dark. A
                    // missing key, a missing value or a value of any other type leaves the light
                    // theme.
                    dark = key?.GetValue("AppsUseLightTheme") is int useLightTheme && useLightTheme == 0;
                }
            }
            // Dark uses fixed brushes; the light theme and high contrast take the system window
            // colours.
            Background = dark ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x20, 0x20, 0x20)) : System.Windows.SystemColors.WindowBrush;
            Foreground = dark ? System.Windows.Media.Brushes.White : System.Windows.SystemColors.WindowTextBrush;

            List<Button> buttons = themeAwareButtons;
            if (buttons == null)
            {
                buttons = new List<Button>();
                // Before Loaded, as when called from MainWindow_SourceInitialized, the tree is not
                // complete, so this list is used once and then dropped.
                FindButtons(this, buttons);
                // Cached only once the tree is complete.
                if (IsLoaded)
                {
                    themeAwareButtons = buttons;
                }
            }
            foreach (Button button in buttons)
            {
                if (dark)
                {
                    button.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x3A, 0x3A, 0x3A));
                    button.Foreground = System.Windows.Media.Brushes.White;
                }
                else
                {
                    // Clearing the local values lets each button's style and defaults apply again,
                    // undoing the brushes set by an earlier dark pass.
                    button.ClearValue(BackgroundProperty);
                    button.ClearValue(ForegroundProperty);
                }
            }
        }

        /// <summary>
        /// Depth-first walk of the visual tree that also descends into each button's own children,
        /// so nested buttons are found too. Only elements currently in the visual tree are visited.
        /// </summary>
        private static void FindButtons(DependencyObject parent, List<Button> buttons)
        {
            for (int index = 0; index < VisualTreeHelper.GetChildrenCount(parent); index++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, index);
                if (child is Button button)
                {
                    buttons.Add(button);
                }
                FindButtons(child, buttons);
            }
        }

        /// <summary>
        /// Call after buttons are added to or removed from the window, so the next
        /// ApplyCurrentTheme walks the tree again.
        /// </summary>
        private void InvalidateThemeAwareButtonsCache()
        {
            themeAwareButtons = null;
        }

        /// <summary>
        /// Recursive, depth-first pass that gives each FrameworkElement a unique AutomationId and a
        /// non-empty AutomationName. The set records every ID used so far in this walk, and the
        /// counter map remembers the last suffix used for each base name.
        /// </summary>
        private void EnsureAutomationPropertiesForVisibleTree(DependencyObject root, HashSet<string> usedAutomationIds, Dictionary<string, int> generatedCounters)
        {
            if (root == null)
            {
                return;
            }

            if (root is FrameworkElement element)
            {
                string automationId = AutomationProperties.GetAutomationId(element);
                if (!string.IsNullOrWhiteSpace(automationId))
                {
                    // Add returns false for a repeat, so the first element keeps its ID and each
                    // later element with the same ID gets a suffixed copy.
                    if (!usedAutomationIds.Add(automationId))
                    {
                        string uniqueId = BuildUniqueAutomationId(automationId, usedAutomationIds, generatedCounters);
                        AutomationProperties.SetAutomationId(element, uniqueId);
                    }
                }
                else
                {
                    // With no ID set, one is built from the element's Name, or from its type name
                    // when Name is empty; for example, the second unnamed Border becomes Border_2.
                    string baseIdSource = !string.IsNullOrWhiteSpace(element.Name) ? element.Name : element.GetType().Name;
                    string generatedAutomationId = BuildUniqueAutomationId(baseIdSource, usedAutomationIds, generatedCounters);
                    AutomationProperties.SetAutomationId(element, generatedAutomationId);
                }

                // A name is filled in only when none is set. Visible text is preferred, falling
                // back to the AutomationId assigned above, which at this point is never blank.
                if (string.IsNullOrWhiteSpace(AutomationProperties.GetName(element)))
                {
                    string resolvedName = null;

                    if (element is TextBlock tb && !string.IsNullOrWhiteSpace(tb.Text))
                    {
                        resolvedName = tb.Text;
                    }
                    else if (element is TextBox txtBox && !string.IsNullOrWhiteSpace(txtBox.Text))
                    {
                        resolvedName = txtBox.Text;
                    }
                    else if (element is ContentControl contentControl && contentControl.Content is string strContent && !string.IsNullOrWhiteSpace(strContent))
                    {
                        resolvedName = strContent;
                    }
                    
                    if (string.IsNullOrWhiteSpace(resolvedName))
                    {
                        resolvedName = AutomationProperties.GetAutomationId(element);
                    }

                    AutomationProperties.SetName(element, resolvedName);
                }
            }

            // Children are visited after their parent, so an element earlier in tree order keeps a
            // contested ID and later elements get the suffixes.
            int childCount = VisualTreeHelper.GetChildrenCount(root);
            for (int index = 0; index < childCount; index++)
            {
                EnsureAutomationPropertiesForVisibleTree(VisualTreeHelper.GetChild(root, index), usedAutomationIds, generatedCounters);
            }
        }

        /// <summary>
        /// Returns the trimmed baseId, or the base with the next free numeric suffix, and records
        /// the result as used. Counters start at 1, so the first suffix is _2. For example, with Ok
        /// and Ok_3 already used, successive calls return Ok_2 and then Ok_4.
        /// </summary>
        private static string BuildUniqueAutomationId(string baseId, HashSet<string> usedAutomationIds, Dictionary<string, int> generatedCounters)
        {
            // A blank base becomes Element, so the result is never empty.
            string normalizedBase = string.IsNullOrWhiteSpace(baseId) ? "Element" : baseId.Trim();
            string candidate = normalizedBase;

            if (!usedAutomationIds.Contains(candidate))
            {
                usedAutomationIds.Add(candidate);
                return candidate;
            }

            // The counter is kept per trimmed base, so a later search resumes after the last
            // suffix handed out instead of starting again at _2.
            if (!generatedCounters.TryGetValue(normalizedBase, out int counter))
            {
                counter = 1;
            }

            do
            {
                counter++;
                candidate = $"{normalizedBase}_{counter}";
            }
            while (usedAutomationIds.Contains(candidate));

            generatedCounters[normalizedBase] = counter;
            usedAutomationIds.Add(candidate);
            return candidate;
        }

        #region Tray icon operations
        /// <summary>
        /// Launch the Application on double click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenClicked(object sender, EventArgs e)
        {
            try
            {
                // CheckServiceStatus queues a UI update if the state has changed; CheckService is
                // then queried again for the value that picks the branch.
                CheckServiceStatus();
                string serviceState = CheckService();
                switch (serviceState)
                {
                    // For Stopped, only a toast is shown and the method returns early, so
                    // isApplicationLaunchingfirst stays set.
                    case "Stopped":
                    {
                        // Absolute file URI built from the application's base directory, so the
                        // logo is found wherever the app is installed.
                        Uri stoppedServiceToastLogo = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images/appicon-stopped40.png"), UriKind.Absolute);
                        new ToastContentBuilder()
                            .AddArgument("action", "viewConversation")
                            .AddArgument("conversationId", 2084)
                            .AddAppLogoOverride(stoppedServiceToastLogo)
                            .AddText("LANLETRA Manageability Service")
                            .AddText("Manageability service stopped. Please start AMS service to enable manageability")
                            .Show(toast =>
                            {
                                // Tag and Group identify this toast in the notification centre,
                                // and it expires five minutes after it is shown.
                                toast.Tag = "18363";
                                toast.Group = "AMS Tray";
                                toast.ExpirationTime = DateTime.Now.AddMinutes(5);
                            });
                        return;
                    }
                    // Running opens the window. Any other state string matches neither case and
                    // only clears the first-launch flag.
                    case "Running":
                        loadMainWindow();
                        break;
                }
                isApplicationLaunchingfirst = false;
            }
            catch (Exception ex)
            {
                // Any failure, including one raised by the toast or by loadMainWindow, is only
                // logged, and the tray icon stays usable.
                log.Error($"[Exception] :{ex.Message}");
            }
        }
        #endregion

        #region tabNavigation

        /// <summary>
        /// Handles Tab inside a page so that focus cycles through the TextBlocks listed in
        /// tabTextBlocks instead of leaving the page.
        /// </summary>
        private void TextBlock_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers is compared for equality, so only Shift on its own returns to the tab
            // strip; Ctrl+Shift+Tab falls through to the forward handling below.
            if (e.Key == Key.Tab)
            {
                // Check if SHIFT key is pressed
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // Set focus to the TabControl
                    rootPivot.Focus();

                    // Mark the event as handled
                    e.Handled = true;
                    return;
                }

                // If the focused element is not a TextBlock, the key is left to WPF's default
                // navigation.
                if (FocusManager.GetFocusedElement(this) is TextBlock currentFocusedTextBlock)
                {
                    // Check if the currently focused TextBlock is the TabItem's header
                    if (rootPivot.SelectedItem is TabItem selectedTabItem && selectedTabItem.Header is TextBlock tabHeaderTextBlock && currentFocusedTextBlock == tabHeaderTextBlock)
                    {
                        // Move focus to the next TabItem
                        int nextTabIndex = (rootPivot.SelectedIndex + 1) % rootPivot.Items.Count;
                        // Wraps from the last tab to the first; with three tabs, index 2 becomes
                        // 0.
                        rootPivot.SelectedIndex = nextTabIndex;

                        e.Handled = true; // Mark the event as handled
                        return;
                    }

                    // Find the index of the currently focused TextBlock in the TextBlock list for the selected tab
                    int currentIndex = tabTextBlocks[rootPivot.SelectedIndex].IndexOf(currentFocusedTextBlock);

                    // -1 means the TextBlock is not a direct Grid child listed for this tab; the
                    // event stays unhandled and WPF moves focus itself.
                    if (currentIndex >= 0)
                    {
                        // Move focus to the next TextBlock in the list
                        int nextIndex = (currentIndex + 1) % tabTextBlocks[rootPivot.SelectedIndex].Count;
                        // The modulo wraps the last TextBlock back to the first; for example,
                        // index 4 of 5 goes to 0.
                        tabTextBlocks[rootPivot.SelectedIndex][nextIndex].Focus();

                        e.Handled = true; // Mark the event as handled
                    }
                }
            }
        }

        /// <summary>
        /// Ctrl+Tab cycles tabs from anywhere inside the control, and a plain Tab on the tab strip
        /// itself moves into the selected page.
        /// </summary>
        private void TabControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                // Check if CTRL + TAB
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    // Same wrap-around as in TextBlock_PreviewKeyDown, so the last tab goes back
                    // to the first.
                    int nextTabIndex = (rootPivot.SelectedIndex + 1) % rootPivot.Items.Count;
                    rootPivot.SelectedIndex = nextTabIndex;

                    e.Handled = true; // Mark the event as handled
                    return;
                }

                // OriginalSource is the element that had focus, so this branch applies only when
                // the TabControl itself, not one of its children, received the key.
                if (e.OriginalSource is UIElement item && item == rootPivot)
                {
                    // Reset the focus to the first TextBox of the selected tab content
                    if (rootPivot.SelectedItem is TabItem selectedTabItem)
                    {
                        // Access the content of the selected TabItem (e.g., a Grid) using the ContentControl.Content property
                        if (selectedTabItem.Content is Grid contentGrid)
                        {
                            // The first TextBlock among the Grid's direct children gets focus, and
                            // the event is marked handled whether or not Focus succeeds. A Grid
                            // without one leaves Tab to WPF.
                            foreach (var child in contentGrid.Children)
                            {
                                if (child is TextBlock textBox)
                                {
                                    textBox.Focus();
                                    e.Handled = true; // Mark the event as handled
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts keyboard focus on the first tab header when the control loads.
        /// </summary>
        private void TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Set initial focus when the TabControl is loaded
            // Focus on the first TabItem in the TabControl
            if (rootPivot.Items.Count > 0)
            {
                if (rootPivot.Items[0] is TabItem firstTabItem)
                {
                    firstTabItem.Focus();
                }
            }
        }
        #endregion


        #region MessageBox
        /// <summary>
        /// Loop run on the consent thread. Each pass connects to the consent pipe, reads one
        /// request, shows the dialog when asked, writes the answer back, then waits a second and
        /// starts again, until consentCancellationTokenSource is cancelled.
        /// </summary>
        private void CustomMessageBox()
        {
            try
            {
                CancellationToken consentToken = consentCancellationTokenSource.Token;
                while (!consentToken.IsCancellationRequested)
                {
                    try
                    {
                        // Opened for both directions, because the same connection carries the
                        // request in and the reply out.
                        using (var pipeClient = new NamedPipeClientStream(".", "userconsentfeature", PipeDirection.InOut))
                        {
                            if (!_consentPipeAttemptLogged)
                            {
                                log.Info("Attempting to connect to pipe of the consent box...");
                                _consentPipeAttemptLogged = true;
                            }

                            try
                            {
                                // Waits up to five seconds for the server to accept a connection.
                                pipeClient.Connect(5000);
                            }
                            catch (System.TimeoutException)
                            {
                                if (!_consentPipeTimeoutLogged)
                                {
                                    log.Info("Consent pipe connect timed out, retrying...");
                                    _consentPipeTimeoutLogged = true;
                                }
                                // continue skips the one-second pause at the end of the loop; the
                                // five-second Connect already spaces out the retries.
                                continue;
                            }

                            _consentPipeAttemptLogged = false;
                            _consentPipeTimeoutLogged = false;

                            // A cancel that arrives during a successful connect is honoured before
                            // any message is read.
                            if (consentToken.IsCancellationRequested)
                            {
                                break;
                            }

                            log.Info("Connected to pipe of the consent box communication..");
                            string notification = "no";
                            int timeoutValue = 0;
                            char[] buffer = new char[512];
                            using (StreamReader sr = new StreamReader(pipeClient))
                            {
                                // One Read of up to 512 characters is taken as the whole request.
                                int bytesRead = sr.Read(buffer, 0, buffer.Length);
                                string serverMessage = new string(buffer, 0, bytesRead).TrimEnd('\0');

                                log.Info($"Received message from server: {serverMessage}");

                                // Split the incoming message into three parts by newline character
                                var messages = serverMessage.Split(new[] { '\n' }, StringSplitOptions.None);

                                // Ensure exactly three values are parsed
                                if (messages.Length == 3)
                                {
                                    // For example, the three lines yes, 1 and 30 give notification
                                    // yes, operation type 1 and timeout 30. A Windows line ending
                                    // leaves yes followed by a carriage return, which is not equal
                                    // to yes, and a trailing newline makes four parts; either way
                                    // no box appears.
                                    notification = messages[0];

                                    // A bad number drops this request without a reply. continue
                                    // also skips the pause, so the next connect is tried at once.
                                    if (!int.TryParse(messages[1], out int operationType))
                                    {
                                        log.Warn($"Consent pipe: could not parse type token '{messages[1]}', skipping message.");
                                        continue;
                                    }

                                    if (!int.TryParse(messages[2], out timeoutValue))
                                    {
                                        log.Warn($"Consent pipe: could not parse timeout token '{messages[2]}', skipping message.");
                                        continue;
                                    }

                                    // Log the parsed values
                                    log.Info($"Value received from namedpipe is: {notification}");
                                    log.Info($"Type of operation is: {operationType}");
                                    log.Info($"Timeout given by mpm is: {timeoutValue}");
                                }
                                else
                                {
                                    log.Info($"Did not receive 3 values named pipe");
                                }
                                // Anything other than exactly yes, including a malformed message,
                                // gets no reply; the pipe is simply closed.
                                if (notification == "yes")
                                {
                                    // Show the custom message box and get user input
                                    string resStr = msgbox_custom(timeoutValue);

                                    // Send the user input back to the pipe server
                                    using (StreamWriter writer = new StreamWriter(pipeClient))
                                    {
                                        // The answer goes back as one line on the same connection
                                        // and is flushed before the writer is disposed.
                                        writer.WriteLine(resStr);
                                        writer.Flush();
                                        log.Info("Sent user input to service using namedpipe is: " + resStr);
                                    }
                                }
                            }
                            // Check if successfully connected to the pipe
                            if (!pipeClient.IsConnected)
                            {
                                log.Info("Failed to connect to pipe.");
                            }

                            // Close the pipe
                            pipeClient.Close();
                        }
                    }
                    catch (IOException ex)
                    {
                        // A pipe that breaks or fails to connect ends only this request; the loop goes on
                        // and answers the next one.
                        log.Info("Consent pipe error : " + ex.Message);
                    }

                    // Pauses for one second between requests, but returns at once when
                    // cancellation is signalled.
                    consentToken.WaitHandle.WaitOne(RPC_Sleep);
                }
            }
            catch (OperationCanceledException)
            {
                log.Info("Consent thread cancelled.");
            }
            catch (Exception ex)
            {
                // Any exception other than IOException and OperationCanceledException ends the
                // loop, so no further consent requests are answered in this run.
                log.Info("Consent Exception : " + ex.Message);
            }
        }
        private string msgbox_custom(int timeout_mpm)
        {
                // Runs on the consent thread and blocks it. Invoke waits for the UI thread to run
                // the action, and ShowDialog returns only when the dialog closes. The answer is
                // then whatever value Global.user_input holds at that point.
                Dispatcher.Invoke(DispatcherPriority.Background,
                  new Action(() =>
                      {
                          ConsentBox msgBox = new ConsentBox(timeout_mpm);
                          msgBox.Activate();
                          msgBox.Focus();
                          msgBox.Topmost = true;
                          System.Media.SystemSounds.Exclamation.Play();
                          msgBox.ShowDialog();
                      }

                  ));
            return Global.user_input;
        }
        #endregion

        #region driver info
        /// <summary>
        /// Reads Win32_BIOS through WMI. The manufacturer, in brackets, becomes the BIOS name and
        /// the Name property becomes its version. With several instances the last one wins; with
        /// none, both fields read as unavailable.
        /// </summary>
        private void bios_name_fetch()
        {
            // Query BIOS information using ManagementObjectSearcher
            using (ManagementObjectSearcher biosSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS"))
            {
                bool biosNameFetched = false;

                foreach (ManagementObject biosObject in biosSearcher.Get())
                {
                    // Extract BIOS information and store in the biosData object
                    string manufacturer = (string)biosObject["Manufacturer"];
                    string biosName = (string)biosObject["Name"];

                    // Log and update driverElement with BIOS information
                    driverElement.BIOSdrv = string.IsNullOrEmpty(manufacturer) ? "[Unavailable]" : $"[{manufacturer}]";
                    driverElement.BIOSdrvVersion = string.IsNullOrEmpty(biosName) ? "Unavailable" : biosName;

                    log.Info($"BIOS name: {driverElement.BIOSdrv}");
                    log.Info($"BIOS version: {driverElement.BIOSdrvVersion}");


                    biosNameFetched = true;
                }

                // Handle cases where BIOS information cannot be fetched
                if (!biosNameFetched)
                {
                    driverElement.BIOSdrv = "[Unavailable]";
                    driverElement.BIOSdrvVersion = "Unavailable";

                    log.Info($"BIOS name: {driverElement.BIOSdrv}");
                    log.Info($"BIOS version: {driverElement.BIOSdrvVersion}");
                }
            }
        }

        /// <summary>
        /// Fills driverElement's graphics, PSP, WLAN and mailbox entries. Every signed PnP driver
        /// is read once into a map from DeviceName to version. Then each wanted name is resolved in
        /// list order: graphics by prefix with a fallback, PSP by prefix, WLAN through
        /// TryGetWlanDriverInfo, and the mailbox driver by exact name.
        /// </summary>
        private void driverinfofetch()
        {
            // This order matters. "Wi-Fi" and "WiFi" both reach the WLAN branch, but wifiFound
            // lets only the first trigger a query. "LANLETRA Radeon" is tried before "LANLETRA
            // Ryzen".
            var driverNamesToRetrieve = new List<string> { "AMS-MailBoxDrv", "LANLETRA PSP", "LANLETRA Radeon", "Wi-Fi", "WiFi", "LANLETRA Ryzen" };
            var driverVersionDictionary = new Dictionary<string, string>();

            using (ManagementObjectSearcher driverSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPSignedDriver"))
            {
                foreach (ManagementObject driverObject in driverSearcher.Get())
                {
                    string driverName = (string)driverObject["DeviceName"];
                    string driverVersion = (string)driverObject["DriverVersion"];
                    // Devices missing a name or a version are dropped, and a repeated DeviceName
                    // keeps the version of the last instance enumerated.
                    if (!string.IsNullOrEmpty(driverName) && !string.IsNullOrEmpty(driverVersion))
                    {
                        driverVersionDictionary[driverName] = driverVersion;
                    }
                }
            }

            bool lanletraGraphicsFound = false;
            bool wifiFound = false;
            foreach (var driverName in driverNamesToRetrieve)
            {
                // Once lanletraGraphicsFound is set, later graphics names skip this block and fall
                // through to the chain below, where they reach the default case and are only
                // logged.
                if (driverName.StartsWith("LANLETRA Radeon") || driverName.StartsWith("LANLETRA Ryzen") ||
                    driverName.StartsWith("Radeon") || driverName.Contains("Graphics"))
                {
                    // The flag is set only on a match. When the first graphics name finds nothing,
                    // the second graphics name repeats the whole search before the unavailable
                    // text becomes final.
                    if (!lanletraGraphicsFound)
                    {
                        bool driverMatched = false;
                        foreach (var kvp in driverVersionDictionary)
                        {
                            // This is a prefix match, so a DeviceName such as "LANLETRA Radeon(TM)
                            // Graphics" matches. When several names match, dictionary enumeration
                            // order decides which one is used.
                            if (kvp.Key.StartsWith(driverName))
                            {
                                string driverNameWithPrefix = $"[{kvp.Key}]";
                                string driverVersion = kvp.Value ?? "";
                                driverElement.LANLETRAGraphicsdrv = driverNameWithPrefix;
                                driverElement.LANLETRAGraphicsdrvVersion = driverVersion;
                                log.Info($"LANLETRAGraphics driver name: {driverElement.LANLETRAGraphicsdrv}");
                                log.Info($"LANLETRAGraphics driver version: {driverElement.LANLETRAGraphicsdrvVersion}");

                                driverMatched = true;
                                lanletraGraphicsFound = true;
                                break;
                            }
                        }

                        if (driverMatched)
                        {
                            continue;
                        }

                        // Fallback: the first device whose name starts with either of these
                        // prefixes is taken, whichever list entry is being processed.
                        foreach (var kvp in driverVersionDictionary)
                        {
                            if (kvp.Key.StartsWith("Ryzen") || kvp.Key.StartsWith("LANLETRA Ryzen"))
                            {
                                string driverNameWithPrefix = $"[{kvp.Key}]";
                                string driverVersion = kvp.Value ?? "";
                                driverElement.LANLETRAGraphicsdrv = driverNameWithPrefix;
                                driverElement.LANLETRAGraphicsdrvVersion = driverVersion;
                                log.Info($"LANLETRAGraphics driver name (Ryzen fallback): {driverElement.LANLETRAGraphicsdrv}");
                                log.Info($"LANLETRAGraphics driver version (Ryzen fallback): {driverElement.LANLETRAGraphicsdrvVersion}");

                                driverMatched = true;
                                lanletraGraphicsFound = true;
                                break;
                            }
                        }

                        if (driverMatched)
                        {
                            continue;
                        }

                        // Nothing matched; continue keeps this name out of the checks below.
                        driverElement.LANLETRAGraphicsdrv = "[Unavailable]";
                        driverElement.LANLETRAGraphicsdrvVersion = "Unavailable";
                        log.Info($"LANLETRAGraphics driver name: {driverElement.LANLETRAGraphicsdrv}");
                        log.Info($"LANLETRAGraphics driver version: {driverElement.LANLETRAGraphicsdrvVersion}");

                        continue;
                    }
                }

                // The PSP entry takes the first device name, in dictionary order, that starts with
                // the list entry; without one, it is marked unavailable.
                if (driverName.StartsWith("LANLETRA PSP"))
                {
                    bool driverMatched = false;
                    foreach (var kvp in driverVersionDictionary)
                    {
                        if (kvp.Key.StartsWith(driverName))
                        {
                            string driverNameWithPrefix = $"[{kvp.Key}]";
                            string driverVersion = kvp.Value ?? "";
                            driverElement.AMDpspdrv = driverNameWithPrefix;
                            driverElement.AMDpspdrvVersion = driverVersion;
                            log.Info($"LANLETRA PSP driver name: {driverElement.AMDpspdrv}");
                            log.Info($"LANLETRA PSP driver version: {driverElement.AMDpspdrvVersion}");

                            driverMatched = true;
                            break;
                        }
                    }

                    if (!driverMatched)
                    {
                        driverElement.AMDpspdrv = "[Unavailable]";
                        driverElement.AMDpspdrvVersion = "Unavailable";
                        log.Info($"LANLETRA PSP driver name: {driverElement.AMDpspdrv}");
                        log.Info($"LANLETRA PSP driver version: {driverElement.AMDpspdrvVersion}");
                    }
                }
                else if (!wifiFound && (driverName.IndexOf("Wi-Fi", StringComparison.OrdinalIgnoreCase) >= 0
                    || driverName.IndexOf("WiFi", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    // The flag is set even when the query below fails. The device map is not used
                    // for WLAN; the adapter comes from a separate WMI namespace.
                    wifiFound = true;

                    if (TryGetWlanDriverInfo(out string wlanDriverName, out string wlanDriverVersion))
                    {
                        driverElement.WLANdrv = $"[{wlanDriverName}]";
                        driverElement.WLANdrvVersion = wlanDriverVersion;
                    }
                    else
                    {
                        driverElement.WLANdrv = "[Unavailable]";
                        driverElement.WLANdrvVersion = "Unavailable";
                    }

                    log.Info($"LANLETRA WLAN driver name: {driverElement.WLANdrv}");
                    log.Info($"LANLETRA WLAN driver version: {driverElement.WLANdrvVersion}");
                }
                else
                {
                    // Exact key lookup, unlike the prefix matches above: the mailbox driver is
                    // found only under exactly this DeviceName.
                    string driverVersion = driverVersionDictionary.ContainsKey(driverName) ? driverVersionDictionary[driverName] : "Unavailable";
                    string driverVersionText = string.IsNullOrEmpty(driverVersion) ? "Unavailable" : driverVersion;

                    switch (driverName)
                    {
                        case "AMS-MailBoxDrv":
                            if (driverVersionDictionary.ContainsKey(driverName))
                            {
                                string amsMailboxName = string.IsNullOrEmpty(driverVersion) ? "[Unavailable]" : $"[{driverName}]";
                                driverElement.AMSMailboxDrv = amsMailboxName;
                                driverElement.AMSMailboxDrvVersion = driverVersionText;

                                log.Info($"LANLETRA AMSMaailbox driver name: {driverElement.AMSMailboxDrv}");
                                log.Info($"LANLETRA AMSMaailbox driver version: {driverElement.AMSMailboxDrvVersion}");
                            }
                            else
                            {
                                driverElement.AMSMailboxDrv = "[Unavailable]";
                                driverElement.AMSMailboxDrvVersion = "Unavailable";

                                log.Info($"LANLETRA AMSMaailbox driver name: {driverElement.AMSMailboxDrv}");
                                log.Info($"LANLETRA AMSMaailbox driver version: {driverElement.AMSMailboxDrvVersion}");
                            }
                            break;
                        default:
                            log.Debug("Entered Default case in driver name fetch");
                            // Handle the case where the driver name is not one of the expected ones
                            break;
                    }
                }
            }
        }

        // ── WLAN driver detection ──────────────────────────────────────────────
        // Uses MSFT_NetAdapter WMI class from root\StandardCimv2 namespace.
        // This provides adapter driver information via WMI.
        // ────────────────────────────────────────────────────────────────────────
        private bool TryGetWlanDriverInfo(out string wlanDriverName, out string wlanDriverVersion)
        {
            // Returns true with the description and driver version of the first adapter that has a
            // connector and a wireless interface type; otherwise it returns false with both values
            // set to Unavailable. An error on one adapter skips only that adapter, while a failure
            // to connect or query returns false.
            wlanDriverName = null;
            wlanDriverVersion = null;
            try
            {
                log.Info("WLAN: Querying MSFT_NetAdapter for WiFi driver info...");

                // MSFT_NetAdapter is the correct class to get network adapter driver version
                var scope = new ManagementScope(@"root\StandardCimv2");
                // Connect throws if the namespace cannot be opened, and the outer catch turns that
                // into a false result.
                scope.Connect();
                log.Info("WLAN: Connected to root\\StandardCimv2 scope");

                var query = new ObjectQuery("SELECT InterfaceDescription, DriverVersionString, InterfaceType, ConnectorPresent FROM MSFT_NetAdapter");

                using (var searcher = new ManagementObjectSearcher(scope, query))
                {
                    var results = searcher.Get();
                    log.Info($"WLAN: Found {results.Count} network adapters");

                    foreach (ManagementObject adapter in results)
                    {
                        try
                        {
                            // Check if this is a physical adapter (ConnectorPresent = 1)
                            bool connectorPresent = Convert.ToBoolean(adapter["ConnectorPresent"]);
                            uint interfaceType = Convert.ToUInt32(adapter["InterfaceType"]);
                            // The cast works because NetworkInterfaceType uses the same
                            // interface-type numbering that MSFT_NetAdapter reports, so
                            // Wireless80211 picks out Wi-Fi adapters.
                            var interfaceTypeEnum = (NetworkInterfaceType)interfaceType;
                            
                            log.Info($"WLAN: Adapter - Physical: {connectorPresent}, InterfaceType: {interfaceTypeEnum}");

                            // Check if it's a physical adapter with WiFi interface type
                            if (connectorPresent && interfaceTypeEnum == NetworkInterfaceType.Wireless80211)
                            {
                                // Missing properties give Unknown rather than null, so a matched
                                // adapter always reports some text.
                                wlanDriverName = adapter["InterfaceDescription"]?.ToString() ?? "Unknown";
                                wlanDriverVersion = adapter["DriverVersionString"]?.ToString() ?? "Unknown";
                                log.Info($"WLAN: Found WiFi adapter - Name: {wlanDriverName}, Version: {wlanDriverVersion}");
                                return true;
                            }
                        }
                        catch (Exception innerEx)
                        {
                            log.Warn($"WLAN: Error processing adapter: {innerEx.Message}");
                        }
                    }

                    log.Info("WLAN: No physical WiFi adapters found");

                    wlanDriverName = "Unavailable";
                    wlanDriverVersion = "Unavailable";
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Error($"WLAN: Exception during WLAN driver detection via MSFT_NetAdapter: {ex.Message}");
                log.Error($"WLAN: Exception stack trace: {ex.StackTrace}");

                wlanDriverName = "Unavailable";
                wlanDriverVersion = "Unavailable";
                return false;
            }
        }

        /// <summary>
        /// Looks for two driver files under the system drivers folder and the driver store, and
        /// reads the product name and version from the first copy found of each. Both names are
        /// processed, so when both files exist the second name's values overwrite the first's.
        /// </summary>
        private void s0i3_name_fetch()
        {
            string[] s0i3fileNames = { "ZenProMnf.sys", "zenpro.sys" };
            string[] directoriesToSearch = {
                                            Path.Combine(Environment.SystemDirectory, "drivers"),
                                            Path.Combine(Environment.SystemDirectory, "DriverStore", "FileRepository")
                                           };

            bool driverFileFound = false;

            foreach (var s0i3fileName in s0i3fileNames)
            {
                string filePath = null;

                foreach (var directoryPath in directoriesToSearch)
                {
                    // GetFiles with AllDirectories throws at the first folder it cannot read, so
                    // one denied subfolder abandons that whole directory and the next one is
                    // tried.
                    try
                    {
                        // Search for the driver file in the directory and its subdirectories
                        var files = Directory.GetFiles(directoryPath, s0i3fileName, SearchOption.AllDirectories);
                        // The search stops at the first directory with a hit, and within it at the
                        // first path returned.
                        if (files.Length > 0)
                        {
                            filePath = files[0];
                            break;
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Handle Access Denied exception
                        log.Warn($"Checking in this location '{directoryPath}' Access denied in location.");
                    }
                    catch (Exception ex)
                    {
                        // Handle other exceptions
                        log.Warn(ex.Message);
                    }
                }

                log.Warn($"Driver File name is: {s0i3fileName}");

                // A file that is found but whose version cannot be read still counts as found, so
                // the fields keep whatever they held before instead of the unavailable text.
                if (filePath != null)
                {
                    driverFileFound = true;
                    try
                    {
                        FileVersionInfo infoVersion = FileVersionInfo.GetVersionInfo(filePath);
                        driverElement.S0i3drv = string.IsNullOrEmpty(infoVersion.ProductName) ? "[Unavailable]" : $"[{infoVersion.ProductName}]";
                        driverElement.S0i3version = !string.IsNullOrEmpty(infoVersion.ProductVersion) ? infoVersion.ProductVersion : "Unavailable";

                        log.Info($"S0i3driver name :{driverElement.S0i3drv}");
                        log.Info($"S0i3driver version :{driverElement.S0i3version}");
                    }
                    catch (Exception ex)
                    {
                        log.Warn($"{ex.Message}");
                    }
                }
                else
                {
                    log.Info($"Driver file '{s0i3fileName}' not found or access denied in this path.");
                }
            }
            // Both fields get the unavailable text only when neither file was found in either
            // directory.
            if (!driverFileFound)
            {
                driverElement.S0i3drv = "[Unavailable]";
                driverElement.S0i3version = "Unavailable";

                log.Info($"S0i3driver name: {driverElement.S0i3drv}");
                log.Info($"S0i3driver version: {driverElement.S0i3version}");
            }
        }

        /// <summary>
        /// Clears one style bit through a read-modify-write of the window style word, leaving every
        /// other bit as it was. It must run after the handle exists, which is why
        /// MainWindow_SourceInitialized calls it.
        /// </summary>
        protected void DisableMaximizeButton()
        {
            if (_windowHandle == IntPtr.Zero)
                throw new InvalidOperationException("The window has not yet been completely initialized");

            int styleDword = GetWindowLong(_windowHandle, GWL_STYLE);
            styleDword &= ~0x00010000;
            SetWindowLong(_windowHandle, GWL_STYLE, styleDword);
        }

        /// <summary>
        /// SourceInitialized is the first point at which a native handle exists, and it comes
        /// before Loaded, so the theme applied here does not yet cache the button list.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            _windowHandle = new WindowInteropHelper(this).Handle;
            DisableMaximizeButton();
            ApplyCurrentTheme();
        }
        #endregion

        #region Event Viewer      
        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            try
            {
                // On resume or suspend the app relaunches itself. Kill skips normal shutdown, so
                // the tray icon is hidden and disposed by hand first. Then a new copy of the same
                // executable is started, and only after that is this process killed.
                if (e.Mode == Microsoft.Win32.PowerModes.Resume || e.Mode == Microsoft.Win32.PowerModes.Suspend)
                {
                    ni.Visible = false;
                    ni.Dispose();

                    log.Info("Application stoped due to change in the power state");
                    log.Info("########### Stopping AMS Tray UI ###########");

                    string sAppFullPath = Process.GetCurrentProcess().MainModule.FileName;
                    Process currentProcess = Process.GetProcessById(Process.GetCurrentProcess().Id);

                    var pri = new ProcessStartInfo
                    {
                        FileName = sAppFullPath,
                    };
                    // Start must come before Kill, because Kill ends this code too.
                    Process.Start(pri);
                    currentProcess.Kill();
                }
            }
            catch (Exception ex)
            {
                log.Error($"Power Mode change Error: {ex.Message} with mode: {e.Mode}");
            }
        }

        private void OnSessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            try
            {
                // The same relaunch as for power changes, for unlock, logon, remote disconnect and
                // console disconnect; lock, logoff and every other reason are ignored.
                if (e.Reason == Microsoft.Win32.SessionSwitchReason.SessionUnlock || e.Reason == Microsoft.Win32.SessionSwitchReason.RemoteDisconnect ||
                    e.Reason == Microsoft.Win32.SessionSwitchReason.SessionLogon || e.Reason == Microsoft.Win32.SessionSwitchReason.ConsoleDisconnect)
                {
                    ni.Visible = false;
                    ni.Dispose();

                    log.Info("Application closed due to change in the session change");
                    log.Info("########### Stopping AMS Tray UI ###########");

                    string sAppFullPath = Process.GetCurrentProcess().MainModule.FileName;
                    Process currentProcess = Process.GetProcessById(Process.GetCurrentProcess().Id);

                    var pri = new ProcessStartInfo
                    {
                        FileName = sAppFullPath,
                    };
                    Process.Start(pri);
                    currentProcess.Kill();
                }
            }
            catch (Exception ex)
            {
                log.Error($"Session switch change Error: {ex.Message} with reason: {e.Reason}");
            }

        }

        /// <summary>
        /// Marshals to the UI thread and adds the entry unless one with the same Event value is
        /// already present. It then rebinds the grid to a Distinct view of the collection, which
        /// uses the entry type's own equality.
        /// </summary>
        private void Updateevents(Eventlogs eventlogs)
        {
            Dispatcher.Invoke(DispatcherPriority.Background,
              new Action(() =>
              {
              if (!Global.eventlogsCollection.Any(p => p.Event == eventlogs.Event))
                  {
                      Global.eventlogsCollection.Add(eventlogs);
                  }
                  dataGrid.Items.Refresh();
                  // Clearing ItemsSource first makes the grid take the new sequence. That sequence
                  // is a query result rather than the collection, so entries added elsewhere
                  // appear only after the next call.
                  dataGrid.ItemsSource = null;
                  dataGrid.ItemsSource = Global.eventlogsCollection.Distinct();
              }
              ));
        }
        #endregion

        #region check services
        /// <summary>
        /// Creates and starts the monitoring task. The task arms the WMI watcher, checks the state
        /// once, and then ticks every second. While the watcher is inactive, it polls every 5
        /// seconds and tries to re-arm the watcher every 15. The first tick does both at once,
        /// because both timestamps start at MinValue.
        /// </summary>
        private void CheckingserviceActivity()
        {
            servicestate = new Task(() =>
            {
                try
                {
                    DateTime lastServicePoll = DateTime.MinValue;
                    DateTime lastWmiRearm = DateTime.MinValue;

                    InitializeServiceStatusWatcher();
                    CheckServiceStatus();

                    while (!cancellationToken.IsCancellationRequested)
                    {
                        if (!_isWmiMonitoringActive)
                        {
                            DateTime now = DateTime.UtcNow;

                            // For example, with the watcher down the status is polled at about 0,
                            // 5 and 10 seconds and the watcher is re-armed at about 0 and 15
                            // seconds, give or take the one-second tick.
                            if ((now - lastServicePoll).TotalSeconds >= 5)
                            {
                                CheckServiceStatus();
                                lastServicePoll = now;
                            }

                            if ((now - lastWmiRearm).TotalSeconds >= 15)
                            {
                                InitializeServiceStatusWatcher();
                                lastWmiRearm = now;
                            }
                        }

                        // The loop sleeps rather than waiting on the token, so a cancel is noticed
                        // only at the next check, up to a second later.
                        Thread.Sleep(Busy_Icon_wait);
                    }
                    log.Info("Service monitoring task ended.");
                }
                catch (OperationCanceledException)
                {
                    log.Info("Task was canceled.");
                }
                catch (Exception ex)
                {
                    log.Error($"[CheckingserviceActivity Exception]: {ex.Message}");
                }
                finally
                {
                    // The watcher is released however the loop ends, including after an unexpected
                    // exception.
                    CleanupServiceStatusWatcher();
                }
            }, cancellationToken);
            servicestate.Start();    //Giving our task a job
        }

        /// <summary>
        /// Callable from any thread. It queries the state here and, only when the result differs
        /// from serviceStatus, queues OnServiceStatusChanged on the UI thread with BeginInvoke, so
        /// the caller does not wait. Exceptions are logged and not rethrown.
        /// </summary>
        private void CheckServiceStatus()
        {
            string status;
            try
            {
                status = CheckService();
                if (serviceStatus != status)
                {
                    // Update the UI on the main thread
                    Dispatcher.BeginInvoke(() =>
                    {
                        // status is captured per call, so each queued update carries the value
                        // seen at the moment of its own check.
                        OnServiceStatusChanged(status);

                    });
                }
            }
            catch (Exception ex)
            {
                log.Error($"[CheckServiceStatus Exception]: {ex.Message}");
            }
        }
        #endregion
    }
}
