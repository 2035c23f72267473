/*
 * Shows values polled from the manageability service in the tray app's main window, and controls
 * how that window opens, hides to the tray and shuts down. A background thread started by
 * loadMainWindow keeps refreshing the data. It compares each result with the last displayed
 * snapshot (uiFields, driverfields) and, only when something changed, sends the values to the UI
 * thread through PopulateDataToUI and setResultToUI, or through one dispatcher call for the driver
 * fields. Global.Windowloaded is the shared switch: Window_Loaded and MainWindow_IsVisibleChanged
 * set it, hiding to the tray clears it, and the polling loop idles while it is false. A real
 * shutdown happens only when isClosingApp is set; it cancels the token sources, disposes the tray
 * icon and ends the process. Tooltip handlers build their text on each hover from resource strings
 * and the values currently shown.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace AMSTRAYUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Any value other than exactly "Completed", including null or a different casing, is shown
        /// as not completed. The provisioning tooltips test the displayed text against the same
        /// "Completed" literal, so the two must stay in step.
        /// </summary>
        private void setProvisioningStatus(string result)
        {
            if (result == "Completed")
            {
                IconProvisionStatusDone.Visibility = Visibility.Visible;
                IconProvisionStatusClose.Visibility = Visibility.Collapsed;
                txtprovisionedstatus.Text = "Completed";
            }
            else
            {
                IconProvisionStatusDone.Visibility = Visibility.Collapsed;
                IconProvisionStatusClose.Visibility = Visibility.Visible;
                txtprovisionedstatus.Text = "Not Completed";
            }
        }

        /// <summary>
        /// KVMStatus keeps the latest raw value for the tooltips, while kvmCurrentStatus remembers
        /// the previous one so start and end events are logged only on a transition. Trace:
        /// readings NO, YES, YES, NO log nothing, "started", nothing, "ended".
        /// </summary>
        private void setKVMStatus(string result)
        {
            KVMStatus = result;
            bool isUpdated = false;
            // Equals is called on kvmCurrentStatus, so that field must hold a non-null value
            // before the first call.
            if (!kvmCurrentStatus.Equals(KVMStatus))
            {
                this.kvmCurrentStatus = KVMStatus;
                isUpdated = true;
            }
            // Only the exact string "YES" counts as an active session; every other value takes the
            // NO branch.
            if(KVMStatus=="YES")
            {
                IconKVMStatusDone.Visibility = Visibility.Visible;
                IconKVMStatusClose.Visibility = Visibility.Collapsed;
                if(isUpdated)
                {
                    // The timestamp uses a 12-hour clock (hh) with an AM/PM designator (tt) and
                    // millisecond precision.
                    eventlogs = new Eventlogs("Information", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff tt"), "AMS", "KVM session started");
                    Updateevents(eventlogs);
                    isKVMStartedOnce = true;
                }
                txtkvmstatus.Text = "YES";
            } else {
                IconKVMStatusDone.Visibility = Visibility.Collapsed;
                IconKVMStatusClose.Visibility = Visibility.Visible;
                // Requiring isKVMStartedOnce means an end event is logged only after a start event
                // was logged in this process, so an initial NO at launch is not reported as a
                // session ending.
                if(isUpdated && isKVMStartedOnce)
                {
                    eventlogs = new Eventlogs("Information", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff tt"), "AMS", "KVM session ended");
                    Updateevents(eventlogs);
                }
                txtkvmstatus.Text = "NO";
            }
        }

        /// <summary>
        /// The first four elements returned by getIPNibblesFromIPNBO are joined with dots in index
        /// order. The setters below do the same and differ only in the target text box.
        /// </summary>
        private void setIPv4(string result) 
        {
            var ipComponents = getIPNibblesFromIPNBO(result);
            txtipaddress.Text = ipComponents[0] + "." + ipComponents[1] + "." + ipComponents[2] + "." + ipComponents[3];
        }

        private void setSubnetMask(string result) 
        {
            var ipComponents = getIPNibblesFromIPNBO(result);
            txtsubnetmask.Text = ipComponents[0] + "." + ipComponents[1] + "." + ipComponents[2] + "." + ipComponents[3];
        }

        private void setIPv4Gateway(string result) 
        {
            var ipComponents = getIPNibblesFromIPNBO(result);
            txtgateway.Text = ipComponents[0] + "." + ipComponents[1] + "." + ipComponents[2] + "." + ipComponents[3];
        }

        private void setIPv4DNS(string result) 
        {
            var ipComponents = getIPNibblesFromIPNBO(result);
            txtdns.Text = ipComponents[0] + "." + ipComponents[1] + "." + ipComponents[2] + "." + ipComponents[3];
        }

        private void setDHCPServer(string result)
        {
            var ipComponents = getIPNibblesFromIPNBO(result);
            txtDHCPF.Text = ipComponents[0] + "." + ipComponents[1] + "." + ipComponents[2] + "." + ipComponents[3];
        }

        /// <summary>
        /// Must run on the UI thread because every branch touches controls; PopulateDataToUI is the
        /// path that gets it there. Keys whose values need no formatting go straight to their text
        /// boxes, address keys go through the dotted-quad setters, and status keys go through
        /// setters that also switch icons.
        /// </summary>
        private void setResultToUI(string result, TrayKey args)
        {
            switch (args)
            {
                case TrayKey.ServiceState:
                    setManageabilityStatus(result);
                    break;
                case TrayKey.ProvisionStatus:
                    setProvisioningStatus(result);
                    break;
                case TrayKey.MPMVersion:
                    txtmpmversion.Text = result;
                    break;
                case TrayKey.KVMStatus:
                    setKVMStatus(result);
                    break;
                case TrayKey.LANLETRAProductVersion:
                    txtamsversion.Text = result;
                    break;
                case TrayKey.IPv4Adresss:
                    setIPv4(result);
                    break;
                case TrayKey.SubnetMask:
                    setSubnetMask(result);
                    break;
                case TrayKey.IPv4Gateway:
                    setIPv4Gateway(result);
                    break;
                case TrayKey.IPv4DnsServer:
                    setIPv4DNS(result);
                    break;
                case TrayKey.AddressOrigin:
                    txtIPType.Text = result;
                    break;
                case TrayKey.ProvisionedPort:
                    txtProvisionedPort.Text = result;
                    break;
                case TrayKey.Network:
                    txtConnectionType.Text = result;
                    break;
                case TrayKey.DHCPServer:
                    setDHCPServer(result);
                    break;
                case TrayKey.AIMTversion:
                    txtaimtversion.Text = result;
                    break;
                // Unknown keys are only logged at debug level, so a new TrayKey value shows
                // nothing until a case is added here.
                default:
                    log.Debug("Unrecognized input " + args);
                    break;
            }
        }

        /// <summary>
        /// Pushes a value received from the service to the UI thread.
        /// </summary>
        private void PopulateDataToUI(string result, TrayKey args)
        {
            // Dispatcher.Invoke is synchronous, so the polling thread blocks until the UI thread
            // has run setResultToUI at Background priority. That priority lets input and rendering
            // go first. An exception thrown by a setter is rethrown on this thread and logged
            // here, so one bad value does not stop the remaining pairs in update_from_amstoui.
            try
            {
                log.Debug(result);
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    setResultToUI(result, args);
                }));
            }
            catch (Exception ex)
            {
                log.Error("[Exception] :" + ex.Message);
            }
        }

        /// <summary>
        /// Load the elements of the Main Window on Page Load
        /// </summary>
        private void loadMainWindow()
        {
            // These three refreshes run on the caller's thread before the window is shown, so the
            // first display does not wait for a polling interval.
            read_jsondata_fromams();
            update_from_amstoui();
            Display_abouttab_elements();

            // The first refresh above runs synchronously before the window is shown. After that,
            // one thread, started on the first open and kept for every later one, keeps refreshing
            // it. Because the thread is a background thread, it does not keep the process alive.
            if (ui_load_update == null || !ui_load_update.IsAlive)
            {
                ui_load_update = new Thread(new ThreadStart(load_window_open))
                {
                    IsBackground = true
                };
                ui_load_update.Start();
            }

            Focus();
            // ShowDialog blocks this caller until the dialog ends; refreshes during that time come
            // from the background thread.
            ShowDialog();
        }

        private void load_window_open()
        {
            // The token comes from uiLoadCancellationTokenSource, which Window_Closing cancels on
            // real exit. Every wait below uses its WaitHandle, so cancellation wakes the thread at
            // once instead of after the full delay.
            var cancellationToken = uiLoadCancellationTokenSource.Token;
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // While the window is hidden, Windowloaded is false, so the thread only checks
                    // again every 5000 ms and fetches nothing.
                    if (!Global.Windowloaded)
                    {
                        cancellationToken.WaitHandle.WaitOne(5000);
                        continue;
                    }
                    // The service data and the driver data are read in parallel, and both must
                    // finish before the UI is updated. A failure in either one surfaces from Wait
                    // as an AggregateException and is handled by the catch below.
                    Task.WhenAll(
                        Task.Run(() => read_jsondata_fromams()),
                        Task.Run(() => fetch_abouttab_elements()))
                        .Wait();
                    update_from_amstoui();
                    Display_abouttab_elements();
                    // After service values were read, the next pass comes 6000 ms later; otherwise
                    // Busy_Icon_wait sets the interval.
                    int waitTime = got_ams_value ? 6000 : Busy_Icon_wait;
                    cancellationToken.WaitHandle.WaitOne(waitTime);
                }
                catch (Exception ex)
                {
                    // Errors raised during shutdown end the loop quietly. Any other error is
                    // logged, and the loop goes straight to its next pass without the usual wait.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    log.Error("[load_window_open Exception]: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// uiFields holds what was last pushed to the window. An empty uiFields forces the first
        /// full push. After that, values are sent only when isCurrentDifferentFromNewValues reports
        /// a change, and then every pair is resent, not only the changed ones.
        /// </summary>
        private void update_from_amstoui()
        {
            if (uiFields.Count == 0 || isCurrentDifferentFromNewValues(ref valuesFromAMS))
            {
                // hasvalue_from_ams gates only the logging of the new values; the UI is updated
                // either way.
                if (hasvalue_from_ams)
                {
                    printNewValuesFromAMS(ref valuesFromAMS);
                }
                foreach (var pair in valuesFromAMS)
                {
                    PopulateDataToUI(pair.Value, pair.Key);
                }
                // Unlike driverfields, which receives a new Dictionary built from driverInfo,
                // uiFields is assigned valuesFromAMS itself.
                this.uiFields = valuesFromAMS;  // refresh the UI fields only when there is a difference in values
            }
        }

        /// <summary>
        /// Applies the same change test as update_from_amstoui, but to the about-tab driver data.
        /// All twelve text boxes are set in one dispatcher call, and a key missing from driverInfo
        /// leaves its box empty instead of throwing.
        /// </summary>
        private void Display_abouttab_elements()
        {
            if (driverfields.Count == 0 || isCurrentDifferentFromNewValues_drivers(ref driverInfo))
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    txtamsdriverversion.Text = driverInfo.ContainsKey("AMSMailboxDrvVersion") ? driverInfo["AMSMailboxDrvVersion"] : string.Empty;
                    txtlblsysbiosdrvversion.Text = driverInfo.ContainsKey("BIOSdrvVersion") ? driverInfo["BIOSdrvVersion"] : string.Empty;
                    txtpspdrvversion.Text = driverInfo.ContainsKey("AMDpspdrvVersion") ? driverInfo["AMDpspdrvVersion"] : string.Empty;
                    txtwlandrvversion.Text = driverInfo.ContainsKey("WLANdrvVersion") ? driverInfo["WLANdrvVersion"] : string.Empty;
                    txtgraphicsdrvversion.Text = driverInfo.ContainsKey("LANLETRAGraphicsdrvVersion") ? driverInfo["LANLETRAGraphicsdrvVersion"] : string.Empty;
                    txts0i3driverversion.Text = driverInfo.ContainsKey("S0i3version") ? driverInfo["S0i3version"] : string.Empty;
                    txtamsdrivername.Text = driverInfo.ContainsKey("AMSMailboxDrv") ? driverInfo["AMSMailboxDrv"] : string.Empty;
                    txtlsysbiosdrvname.Text = driverInfo.ContainsKey("BIOSdrv") ? driverInfo["BIOSdrv"] : string.Empty;
                    txtpspdrvname.Text = driverInfo.ContainsKey("AMDpspdrv") ? driverInfo["AMDpspdrv"] : string.Empty;
                    txtwlandrvname.Text = driverInfo.ContainsKey("WLANdrv") ? driverInfo["WLANdrv"] : string.Empty;
                    txtgraphicsdrvname.Text = driverInfo.ContainsKey("LANLETRAGraphicsdrv") ? driverInfo["LANLETRAGraphicsdrv"] : string.Empty;
                    txts0i3drivername.Text = driverInfo.ContainsKey("S0i3drv") ? driverInfo["S0i3drv"] : string.Empty;
                }));
                // Copying into a new Dictionary gives driverfields its own snapshot, so later
                // edits to driverInfo show up as differences on the next pass.
                driverfields = new Dictionary<string, string>(driverInfo);  // refresh the UI fields only when there is a difference in values
            }
            else
                log.Info("Value is same not updating the driver values");
            // Runs on every pass, whether or not anything was updated.
            log.Info(driverfields);
        }

        /// <summary>
        /// Checks only keys present in driverInfo and stops at the first new key or changed value.
        /// A key that disappeared from driverInfo is not reported: with driverfields {A:1, B:2} and
        /// driverInfo {A:1}, the result is false. The ref parameter is only read.
        /// </summary>
        private bool isCurrentDifferentFromNewValues_drivers(ref Dictionary<string, string> driverInfo)
        {
            bool isUpdated = false;
            foreach (var pair in driverInfo)
            {
                if (!driverfields.ContainsKey(pair.Key) || driverfields[pair.Key] != pair.Value)
                { // If key doesn't exist in current data or value is different, set flag and exit loop
                    isUpdated = true;
                    break;
                }
            }
            return isUpdated;
        }

        /// <summary>
        /// Launch the UI from the Tray
        /// This happens when Tray app is already running and user selects "Open" in the context menu / double clicks the app icon in the tray.
        /// </summary>
        private void _notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            log.Info("Double click on the TrayUI icon and UI is launched");
            try
            {
                // CheckServiceStatus runs before CheckService returns the state string that picks
                // the branch below.
                CheckServiceStatus();
                string result = CheckService();
                // When the service is stopped, the window is not opened. A toast explains why, and
                // the method returns early, leaving isApplicationLaunchingfirst unchanged.
                if (result == "Stopped")
                {
                    // define icon URI
                    Uri iconUri = new Uri(Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "images/appicon-stopped40.png"), UriKind.Absolute);
                    // The toast shows the stopped-state icon from the application folder. Its Tag
                    // and Group identify it, so a later toast with the same pair replaces this one
                    // instead of stacking, and it expires from the notification center after five
                    // minutes.
                    new ToastContentBuilder()
                        .AddArgument("action", "viewConversation")
                        .AddArgument("conversationId", 2075)
                        .AddText("LANLETRA Manageability Service")
                        .AddAppLogoOverride(iconUri)
                        .AddText("Manageability service stopped. Please start AMS service to enable manageability")
                        .Show((x) =>
                        {
                            x.Tag = "18385";
                            x.Group = "AMS Tray";
                            x.ExpirationTime = DateTime.Now.AddMinutes(5);
                        });
                    return;
                }
                else if (result == "Running")
                {
                    // loadMainWindow returns only when ShowDialog does, so the flag below is
                    // cleared after the dialog ends. A result other than "Stopped" or "Running"
                    // opens nothing but still clears the flag.
                    loadMainWindow();
                }
                isApplicationLaunchingfirst = false;
            }
            catch (Exception ex)
            {
                log.Error("[Exception] :" + ex.Message);
            }
        }

        /// <summary>
        /// This function is to minimize to Tray app.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Unless the app is exiting, closing only hides the window to the tray. Clearing
                // Windowloaded pauses the polling loop until the window is shown again.
                if (!isClosingApp)
                {
                    // Cancelling the close keeps the same window object alive, so reopening from
                    // the tray shows it with its state intact.
                    e.Cancel = true;
                    if (Global.Windowloaded)
                    {
                        Global.Windowloaded = false;
  
                    }
                    Hide();
                    ShowInTaskbar = true;
                    // Set the notifyIcon's visibility to true to show it in the notification area
                    if (!ni.Visible)
                    {
                        ni.Visible = true;
                    }
                }
                else
                {
                    // Background work is cancelled before anything is disposed, so no loop is
                    // still using the window's resources while they are released.
                    cancellationTokenSource.Cancel();
                    // Cancel background tasks
                    uiLoadCancellationTokenSource?.Cancel();
                    
                    // Cancel consent monitoring
                    consentCancellationTokenSource?.Cancel();
                    
                    // Clean up service watcher before disposing
                    CleanupServiceStatusWatcher();
                    
                    // Dispose of MainViewModel and its resources
                    _mainViewModel?.Dispose();
                    _mainViewModel = null;

                    // Hide and dispose the tray icon first to prevent app from hanging in tray
                    ni.Visible = false;
                    ni.Dispose();
                    ni = null;

                    // Dispose the display servicestatus task once it has completed
                    if (servicestate != null && servicestate.IsCompleted)
                    {
                        // Task.Dispose throws if the task has not completed, hence the IsCompleted
                        // check; a task still running is left undisposed and ends with the
                        // process.
                        servicestate.Dispose();
                    }

                    log.Info("Closing AMS Tray application");
                    log.Info("########### Stopping AMS Tray UI ###########");
                    // Environment.Exit ends the process immediately, including the background
                    // polling thread, so nothing after this runs.
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                log.Error("[Exception] :" + ex.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting Windowloaded here lets the polling loop start fetching on its next check.
            Global.Windowloaded = true;
            // The minimum width is half the primary screen width, for example 960 on a screen 1920
            // units wide.
            MinWidth = SystemParameters.PrimaryScreenWidth * 0.5;
            
            // Apply the current theme colors immediately and again once the visual tree has loaded.
            ApplyCurrentTheme();
            Dispatcher.BeginInvoke(new Action(ApplyCurrentTheme), System.Windows.Threading.DispatcherPriority.Loaded);

            // Ensure UI automation properties are set after UI is fully loaded
            Dispatcher.BeginInvoke(new Action(() =>
            {
                EnsureAutomationPropertiesForVisibleTree(this);
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// The window is hidden and shown again instead of being recreated, and Loaded is raised
        /// only on the first show, so polling is resumed and the theme and automation properties
        /// are reapplied each time it becomes visible.
        /// </summary>
        private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding also raises this event, with IsVisible false, and nothing is done then
            // because Window_Closing has already cleared Windowloaded.
            if (IsVisible)
            {
                Global.Windowloaded = true;
                // Invalidate icon cache so fresh icons are applied for the correct theme.
                InvalidateThemeAwareButtonsCache();
                // Defer both calls to the Loaded priority so the theme is applied once the window has loaded.
                Dispatcher.BeginInvoke(new Action(ApplyCurrentTheme),
                    System.Windows.Threading.DispatcherPriority.Loaded);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    EnsureAutomationPropertiesForVisibleTree(this);
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // Applies the theme once more after the first frame has been rendered.
            ApplyCurrentTheme();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // F1 opens the help topic for the tab that is currently selected.
                if (e.Key == Key.F1)
                {
                    ShowHTMLHelpTopic(Getselectedanchor());
                }
            }
            catch (Exception ex)
            {

                log.Error("[Exception] :" + ex.Message);
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Maps the selected tab index to a help-page anchor; any index other than 0, 1 or 2 gives
        /// an empty string.
        /// </summary>
        private string Getselectedanchor()
        {
            string selectedAnchor = string.Empty;
            switch (rootPivot.SelectedIndex)
            {
                case 0:
                    selectedAnchor = "#general-shows-general-manageability-information";
                    break;
                case 1:
                    selectedAnchor = "#network-shows-network-information";
                    break;
                case 2:
                    selectedAnchor = "#event-log-shows-logs-of-manageability-actions";
                    break;
            }
            return selectedAnchor;
        }

        #region Tooltip GUI Design Functions

        /// <summary>
        /// Each hover handler builds a new ToolTip from a localized string in Global.rmLookup and
        /// the value currently shown, so the tooltip reflects the latest refresh. The label handler
        /// and value handler of a row produce the same text.
        /// </summary>
        private void lblmanageabilitystatus_MouseEnter(object sender, MouseEventArgs e)
        {
            // The ON text is chosen only when the displayed status is exactly "ON"; every other
            // text gets the OFF message.
            ToolTip tooltip = ApplyBackgroundTooltip(txtmanageabilitystatus.Text == "ON" ? Global.rmLookup.GetString("manageabilitystatusON") : Global.rmLookup.GetString("manageabilitystatusOFF"));
            lblmanageabilitystatus.ToolTip = tooltip;
        }

        private void txtmanageabilitystatus_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(txtmanageabilitystatus.Text == "ON" ? Global.rmLookup.GetString("manageabilitystatusON") : Global.rmLookup.GetString("manageabilitystatusOFF"));
            txtmanageabilitystatus.ToolTip = tooltip;
        }

        private void iconmanageabilitystatus_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip1 = ApplyBackgroundTooltip(txtmanageabilitystatus.Text == "ON" ? Global.rmLookup.GetString("manageabilitystatusON") : Global.rmLookup.GetString("manageabilitystatusOFF"));
            IconManageabilityStatusDone.ToolTip = tooltip1;
            ToolTip tooltip2 = ApplyBackgroundTooltip(txtmanageabilitystatus.Text == "ON" ? Global.rmLookup.GetString("manageabilitystatusON") : Global.rmLookup.GetString("manageabilitystatusOFF"));
            IconManageabilityStatusClose.ToolTip = tooltip2;
        }

        private void lblProvisionedPort_MouseEnter(object sender, MouseEventArgs e)
        {
            // Version and address tooltips append the displayed value directly to the resource
            // text, with no separator, so any spacing must come from the resource string.
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblProvisionedPort") + txtProvisionedPort.Text);
            lblProvisionedPort.ToolTip = tooltip;
        }

        private void txtProvisionedPort_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblProvisionedPort") + txtProvisionedPort.Text);
            txtProvisionedPort.ToolTip = tooltip;
        }

        private void lblprovisionedStatus_MouseEnter(object sender, MouseEventArgs e)
        {
            // Compares the displayed text with "Completed", the value that setProvisioningStatus
            // writes.
            ToolTip tooltip = ApplyBackgroundTooltip(txtprovisionedstatus.Text == "Completed" ? Global.rmLookup.GetString("iconprovisionedstatusProvisioned") : Global.rmLookup.GetString("iconprovisionedstatusNotProvisioned"));
            lblprovisionedStatus.ToolTip = tooltip;
        }

        private void iconprovisionedstatus_MouseEnter(object sender, MouseEventArgs e)
        {
            // setProvisioningStatus keeps exactly one of these two icons visible, so both get the
            // tooltip and whichever is shown has it.
            ToolTip tooltip1 = ApplyBackgroundTooltip(txtprovisionedstatus.Text == "Completed" ? Global.rmLookup.GetString("iconprovisionedstatusProvisioned") : Global.rmLookup.GetString("iconprovisionedstatusNotProvisioned"));
            IconProvisionStatusDone.ToolTip = tooltip1;
            ToolTip tooltip2 = ApplyBackgroundTooltip(txtprovisionedstatus.Text == "Completed" ? Global.rmLookup.GetString("iconprovisionedstatusProvisioned") : Global.rmLookup.GetString("iconprovisionedstatusNotProvisioned"));
            IconProvisionStatusClose.ToolTip = tooltip2;
        }

        private void txtprovisionedstatus_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(txtprovisionedstatus.Text == "Completed" ? Global.rmLookup.GetString("iconprovisionedstatusProvisioned") : Global.rmLookup.GetString("iconprovisionedstatusNotProvisioned"));
            txtprovisionedstatus.ToolTip = tooltip;
        }

        private void lblaimtversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_aimtversion") + txtaimtversion.Text);
            lblaimtversion.ToolTip = tooltip;
        }

        private void txtaimtversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_aimtversion") + txtaimtversion.Text);
            txtaimtversion.ToolTip = tooltip;
        }

        private void lblamsversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_amsversion") + txtamsversion.Text);
            lblamsversion.ToolTip = tooltip;
        }

        private void txtamsversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_amsversion") + txtamsversion.Text);
            txtamsversion.ToolTip = tooltip;
        }

        private void lblkvmsession_MouseEnter(object sender, MouseEventArgs e)
        {
            // Reads the KVMStatus field rather than the text box; both follow the same exact "YES"
            // test in setKVMStatus.
            ToolTip tooltip = ApplyBackgroundTooltip(KVMStatus == "YES" ? Global.rmLookup.GetString("iconkvmstatusActive") : Global.rmLookup.GetString("iconkvmstatusNotActive"));
            lblkvmsession.ToolTip = tooltip;
        }

        private void iconkvmstatus_MouseEnter(object sender, MouseEventArgs e)
        {
            // setKVMStatus keeps exactly one of these two icons visible, so both receive the
            // tooltip.
            ToolTip tooltip1 = ApplyBackgroundTooltip(KVMStatus == "YES" ? Global.rmLookup.GetString("iconkvmstatusActive") : Global.rmLookup.GetString("iconkvmstatusNotActive"));
            IconKVMStatusClose.ToolTip = tooltip1;
            ToolTip tooltip2 = ApplyBackgroundTooltip(KVMStatus == "YES" ? Global.rmLookup.GetString("iconkvmstatusActive") : Global.rmLookup.GetString("iconkvmstatusNotActive"));
            IconKVMStatusDone.ToolTip = tooltip2;
        }

        private void txtkvmstatus_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(KVMStatus == "YES" ? Global.rmLookup.GetString("iconkvmstatusActive") : Global.rmLookup.GetString("iconkvmstatusNotActive"));
            txtkvmstatus.ToolTip = tooltip;
        }

        private void lblamsdriverversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblamsdriverversion") + txtamsdriverversion.Text);
            lblamsdriverversion.ToolTip = tooltip;
        }

        private void txtamsdriverversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblamsdriverversion") + txtamsdriverversion.Text);
            txtamsdriverversion.ToolTip = tooltip;
        }

        private void lbls0i3driverversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lbls0i3driverversion") + txts0i3driverversion.Text);
            lbls0i3driverversion.ToolTip = tooltip;
        }

        private void txts0i3driverversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lbls0i3driverversion") + txts0i3driverversion.Text);
            txts0i3driverversion.ToolTip = tooltip;
        }

        private void lbmpmversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblmpmversion") + txtmpmversion.Text);
            lbmpmversion.ToolTip = tooltip;
        }

        private void txtmpmversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblmpmversion") + txtmpmversion.Text);
            txtmpmversion.ToolTip = tooltip;
        }

        private void lblsysbiosdrvversion_MouseEnter(object sender, MouseEventArgs e)
        {
            // The value comes from txtlblsysbiosdrvversion, which Display_abouttab_elements fills
            // from the "BIOSdrvVersion" key.
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblsysbiosdrvversion") + txtlblsysbiosdrvversion.Text);
            lblsysbiosdrvversion.ToolTip = tooltip;
        }

        private void txtsysbiosdrvversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblsysbiosdrvversion") + txtlblsysbiosdrvversion.Text);
            txtlblsysbiosdrvversion.ToolTip = tooltip;
        }

        private void lblpspdrvversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblpspdrvversion") + txtpspdrvversion.Text);
            lblpspdrvversion.ToolTip = tooltip;
        }

        private void txtpspdrvversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblpspdrvversion") + txtpspdrvversion.Text);
            txtpspdrvversion.ToolTip = tooltip;
        }

        private void lblgraphicsdrvversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblgraphicsdrvversion") + txtgraphicsdrvversion.Text);
            lblgraphicsdrvversion.ToolTip = tooltip;
        }

        private void txtgraphicsdrvversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblgraphicsdrvversion") + txtgraphicsdrvversion.Text);
            txtgraphicsdrvversion.ToolTip = tooltip;
        }

        private void lblwlandrvversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblwlandrvversion") + txtwlandrvversion.Text);
            lblwlandrvversion.ToolTip = tooltip;
        }

        private void txtwlandrvversion_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblwlandrvversion") + txtwlandrvversion.Text);
            txtwlandrvversion.ToolTip = tooltip;
        }

        private void lblipaddress_MouseEnter(object sender, MouseEventArgs e)
        {
            // Address tooltips show the dotted string built by the setIPv4 family of setters.
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblipaddress") + txtipaddress.Text);
            lblipaddress.ToolTip = tooltip;
        }

        private void txtipaddress_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblipaddress") + txtipaddress.Text);
            txtipaddress.ToolTip = tooltip;
        }

        private void lblsubnetmask_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblsubnetmask") + txtsubnetmask.Text);
            lblsubnetmask.ToolTip = tooltip;
        }

        private void txtsubnetmask_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblsubnetmask") + txtsubnetmask.Text);
            txtsubnetmask.ToolTip = tooltip;
        }

        private void lblgateway_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblgateway") + txtgateway.Text);
            lblgateway.ToolTip = tooltip;
        }

        private void txtgateway_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lblgateway") + txtgateway.Text);
            txtgateway.ToolTip = tooltip;
        }

        private void lbldns_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lbldns") + txtdns.Text);
            lbldns.ToolTip = tooltip;
        }

        private void txtdns_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTip tooltip = ApplyBackgroundTooltip(Global.rmLookup.GetString("tt_lbldns") + txtdns.Text);
            txtdns.ToolTip = tooltip;
        }

        private void Btnhelp_MouseEnter(object sender, MouseEventArgs e)
        {
            // The help button tooltip has no value appended; F1 opens the same help through
            // Window_KeyDown.
            ToolTip toolTip = ApplyBackgroundTooltip(Global.rmLookup.GetString("btnhelp"));
            btnhelp.ToolTip = toolTip;
        }
        #endregion
    }
}
