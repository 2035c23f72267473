/*
 * Tracks the state of one configured Windows service and reflects it in the tray icon, toast
 * notifications and the event list. It also opens the bundled HTML help in a browser and turns a
 * JSON status payload into per-field values for the window. InitializeServiceStatusWatcher
 * subscribes a WMI watcher filtered to that service. Each event's state text is mapped to a short
 * status and marshalled to the UI thread, where OnServiceStatusChanged acts only when the status
 * differs from the stored serviceStatus field. CheckService gets the same kind of status string by
 * querying ServiceController directly. Help first tries the user's default browser from the
 * registry, falls back to an older registry location when that lookup throws, and then, if no path
 * came back, to installed browsers in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.ServiceProcess;
using System.Windows;
using Microsoft.Win32;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Text.Json;
using Hardcodet.Wpf.TaskbarNotification;

namespace AMSTRAYUI {
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {

    /// <summary>
    /// Clears _isWmiMonitoringActive first, so the flag stays false on every exit path except a
    /// successful Start. The service name comes from the CLIServiceName app setting, and a blank
    /// name or an unknown service returns early without creating a watcher. Any exception while
    /// building the query or starting the watcher is logged and leaves the flag false.
    /// </summary>
    private void InitializeServiceStatusWatcher() {
      try {
        string serviceName = System.Configuration.ConfigurationManager.AppSettings.Get("CLIServiceName");
        _isWmiMonitoringActive = false;
        if (string.IsNullOrWhiteSpace(serviceName)) {
          log.Warn("Service name is not configured. Reverting to polling.");
          return;
        }

        _currentServiceName = serviceName;
        // Removes any earlier watcher and its handlers before subscribing again, so calling this
        // method twice replaces the subscription instead of leaving two watchers firing the same
        // handlers.
        CleanupServiceStatusWatcher();

        // Check if service exists before setting up WMI watcher
        if (!serviceExists(serviceName)) {
          log.Warn($"Service '{serviceName}' does not exist. Reverting to polling.");
          return;
        }

        // Escape single quotes in service name for WQL query
        string escapedServiceName = serviceName.Replace("'", "''");
        
        // Use WHERE clause to filter for specific service name
        // This registers WMI event subscription for only the specified service
        WqlEventQuery query = new WqlEventQuery(
          $"SELECT * FROM __InstanceModificationEvent " +
          $"WITHIN 2 WHERE TargetInstance ISA 'Win32_Service' " +
          $"AND TargetInstance.Name = '{escapedServiceName}'"
        );
        // WITHIN 2 makes WMI check for changes every two seconds, so a state change can reach the
        // handler up to about two seconds late. __InstanceModificationEvent fires on any property
        // change of the service instance, not only State. OnServiceStatusChanged drops events
        // whose mapped status equals the stored one.
        _serviceStatusWatcher = new ManagementEventWatcher(query);
        // Handlers are attached before Start so that no event arrives while the watcher has no
        // subscriber.
        _serviceStatusWatcher.EventArrived += ServiceStatusChanged_EventArrived;
        _serviceStatusWatcher.Stopped += ServiceStatusWatcher_Stopped;
        _serviceStatusWatcher.Start();
        // Set only after Start returns without throwing.
        _isWmiMonitoringActive = true;

        log.Info($"[WMI] Service status watcher initialized for service: {serviceName}");
      } catch (Exception ex) {
        _isWmiMonitoringActive = false;
        log.Error($"[WMI Initialization Error]: {ex.Message}. Falling back to polling.");
      }
    }

    /// <summary>
    /// Runs on a WMI thread, not the UI thread. TargetInstance holds the service as it is after the
    /// change, and a missing State becomes Unknown. Dispatcher.Invoke blocks this thread until
    /// OnServiceStatusChanged finishes on the UI thread, because that method changes the tray icon
    /// and the event list.
    /// </summary>
    private void ServiceStatusChanged_EventArrived(object sender, EventArrivedEventArgs e) {
      try {
        ManagementBaseObject targetInstance = e.NewEvent["TargetInstance"] as ManagementBaseObject;
        if (targetInstance != null) {
          string wmiState = targetInstance["State"]?.ToString() ?? "Unknown";
          log.Info($"[WMI Event] Service state changed to: {wmiState}");

          string status = ConvertWMIStateToStatus(wmiState);
          // Marshal the UI update to the UI thread
          Dispatcher.Invoke(new Action(() => {
            OnServiceStatusChanged(status);
          }));
        }
      } catch (Exception ex) {
        log.Error($"[ServiceStatusChanged_EventArrived Exception]: {ex.Message}");
      }
    }

    /// <summary>
    /// Raised when the watcher stops, for example through Stop in CleanupServiceStatusWatcher; only
    /// the flag is reset here and nothing restarts the watcher.
    /// </summary>
    private void ServiceStatusWatcher_Stopped(object sender, StoppedEventArgs e) {
      _isWmiMonitoringActive = false;
      log.Warn("[WMI] Service status watcher was stopped.");
    }

    /// <summary>
    /// Translates Win32_Service State text into the status words used elsewhere in this class:
    /// Start Pending becomes Starting and Stop Pending becomes Stopping. Any other value, such as
    /// Pause Pending or Continue Pending, yields Unknown. Matching is exact and case-sensitive.
    /// </summary>
    private string ConvertWMIStateToStatus(string wmiState) {
      switch (wmiState) {
        case "Running":
          return "Running";
        case "Stopped":
          return "Stopped";
        case "Paused":
          return "Paused";
        case "Start Pending":
          return "Starting";
        case "Stop Pending":
          return "Stopping";
        default:
          return "Unknown";
      }
    }

    /// <summary>
    /// Must run on the UI thread, since it sets ni.Icon and calls Updateevents. Comparing against
    /// serviceStatus means repeated events with the same status add no icon change, toast or event
    /// entry. Only Running and Stopped change the icon; Paused, Starting, Stopping and Unknown only
    /// update serviceStatus. While isApplicationLaunchingfirst is true the restore toast and entry
    /// are skipped, so a first Running status at startup is silent, whereas Stopped is announced
    /// even on the first call.
    /// </summary>
    private void OnServiceStatusChanged(string status) {
      try {
        // Only update if status actually changed to prevent unnecessary updates
        if (serviceStatus != status) {
          serviceStatus = status;

          if (status == "Running") {
            ni.Icon = Properties.Resources.appicon_enabled;
            if (isApplicationLaunchingfirst == false) {
              Uri logo = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images/appicon-enabled60.png"),
              UriKind.Absolute);

              // The AddArgument values travel with the toast and are handed back to the app when
              // the user activates it.
              new ToastContentBuilder().AddArgument("action", "viewConversation")
              .AddArgument("conversationId", 2099)
              .AddAppLogoOverride(logo)
              .AddText("AIM-T Manageability Service")
              .AddText("Manageability service is restored back")
              .Show(toast => {
                // ExpirationTime removes the toast from the notification centre after five
                // minutes.
                toast.Tag = "18367";
                toast.Group = "AMS Tray";
                toast.ExpirationTime = DateTime.Now.AddMinutes(5);
              });

              // The timestamp uses a 12-hour clock with an AM/PM marker, so a time of 14:05:07.250
              // is written as 02:05:07.250 PM after the date part.
              eventlogs = new Eventlogs("Information", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff tt"), "AMS", string.Format("{0}{1}", Global.rmLookup.GetString("productname"), " Restored"));
              Updateevents(eventlogs);
            }
          } else if (status == "Stopped") {
            ni.Icon = Properties.Resources.appicon_stopped;
            // Adds the Stopped entry through the dispatcher at Background priority; Invoke waits
            // for it to finish before the toast is built.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
              eventlogs = new Eventlogs("Information", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff tt"), "AMS", string.Format("{0}{1}", Global.rmLookup.GetString("productname"), " Stopped"));
              Updateevents(eventlogs);
            }));
            // The stopped toast uses its own logo image and a different Tag from the restore
            // toast, so the two appear as separate notifications.
            Uri logo = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images/appicon-stopped40.png"),
            UriKind.Absolute);

            new ToastContentBuilder().AddArgument("action", "viewConversation")
            .AddArgument("conversationId", 2034)
            .AddAppLogoOverride(logo)
            .AddText("AIM-T Manageability Service")
            .AddText("Manageability service stopped. Please start AMS service to enable manageability")
            .Show(toast => {
              toast.Tag = "18356";
              toast.Group = "AMS Tray";
              toast.ExpirationTime = DateTime.Now.AddMinutes(5);
            });
          }
        }

        // After first successful update, clear startup flag
        isApplicationLaunchingfirst = false;
      } catch (Exception ex) {
        log.Error($"[OnServiceStatusChanged Exception]: {ex.Message}");
      }
    }

    /// <summary>
    /// When no watcher exists, this only clears the flag. Stop runs before the handlers are
    /// removed, so a Stopped event raised during Stop still reaches ServiceStatusWatcher_Stopped.
    /// The field is set to null after Dispose so that a later call skips the block.
    /// </summary>
    private void CleanupServiceStatusWatcher() {
      try {
        _isWmiMonitoringActive = false;
        if (_serviceStatusWatcher != null) {
          _serviceStatusWatcher.Stop();
          _serviceStatusWatcher.EventArrived -= ServiceStatusChanged_EventArrived;
          _serviceStatusWatcher.Stopped -= ServiceStatusWatcher_Stopped;
          _serviceStatusWatcher.Dispose();
          _serviceStatusWatcher = null;
          log.Info("[WMI] Service status watcher cleaned up.");
        }
      } catch (Exception ex) {
        log.Error($"[CleanupServiceStatusWatcher Exception]: {ex.Message}");
      }
    }


    /// <summary>
    /// isClosingApp is set before Shutdown so that it already reads true while the application
    /// closes its windows.
    /// </summary>
    private void OnExitClicked(object sender, EventArgs e) {
      log.Info("Exit button is clicked from Deskpin");
      isClosingApp = true;
      Application.Current.Shutdown();

    }

    /// <summary>
    /// Opens help at the anchor that Getselectedanchor returns.
    /// </summary>
    private void OnHelpClicked(object sender, EventArgs e) {
      log.Info("Help button is clicked from Deskpin");
      ShowHTMLHelpTopic(Getselectedanchor());
    }



    /// <summary>
    /// Fills each label, tab title and column header from Global.rmLookup, using a key equal to the
    /// control's name; the tooltip key uses a tt_ prefix. Every line writes into a XAML-named
    /// control, so this must run after those controls are created.
    /// </summary>
    private void Resourcesettings()
    {
      log.Info("Allocating resources to UI");
      Title = Global.rmLookup.GetString("Title_mainwindow");
      //General tab
      lblGeneralTab.Text = Global.rmLookup.GetString("lblGeneralTab");
      lblmanageabilitystatus.Text = Global.rmLookup.GetString("lblmanageabilitystatus");
      lblprovisionedStatus.Text = Global.rmLookup.GetString("lblprovisionedStatus");
      lblaimtversion.Text = Global.rmLookup.GetString("lblaimtversion");
      lblamsversion.Text = Global.rmLookup.GetString("lblamsversion");
      lblkvmsession.Text = Global.rmLookup.GetString("lblkvmsession");
      //Network tab      
      lblNetworktab.Text = Global.rmLookup.GetString("lblNetworktab");

      lblaimtnetwork.Text = Global.rmLookup.GetString("lblaimtnetwork");
      lblaimtnetwork.ToolTip = Global.rmLookup.GetString("tt_aimtnetwork");

      lblipaddress.Text = Global.rmLookup.GetString("lblipaddress");
      lblsubnetmask.Text = Global.rmLookup.GetString("lblsubnetmask");
      lblgateway.Text = Global.rmLookup.GetString("lblgateway");
      lbldns.Text = Global.rmLookup.GetString("lbldns");

      //Event logs tab
      lbleventlogtab.Text = Global.rmLookup.GetString("lbleventlogtab");
      severityheader.Header = Global.rmLookup.GetString("severityheader");
      dateandtimeheader.Header = Global.rmLookup.GetString("dateandtimeheader");
      componentheader.Header = Global.rmLookup.GetString("componentheader");
      eventheader.Header = Global.rmLookup.GetString("eventheader");

      lblIPType.Text = Global.rmLookup.GetString("lblIPType");
      lblConnectionType.Text = Global.rmLookup.GetString("lblConnectionType");
      lblDHCPServer.Text = Global.rmLookup.GetString("lblDHCPServer");
      lblProvisionedPort.Text = Global.rmLookup.GetString("lblProvisionedPort");

      //Network tab completed
      lblAbouttab.Text = Global.rmLookup.GetString("lblAbouttab");
      lblamsdriverversion.Text = Global.rmLookup.GetString("lblamsdriverversion");
      lbmpmversion.Text = Global.rmLookup.GetString("lbmpmversion");
      lblsysbiosdrvversion.Text = Global.rmLookup.GetString("lblsysbiosdrvversion");
      lblpspdrvversion.Text = Global.rmLookup.GetString("lblpspdrvversion");
      lblgraphicsdrvversion.Text = Global.rmLookup.GetString("lblgraphicsdrvversion");
      lblwlandrvversion.Text = Global.rmLookup.GetString("lblwlandrvversion");
      lbls0i3driverversion.Text = Global.rmLookup.GetString("lbls0i3driverversion");


    }

    /// <summary>
    /// The default browser lookup can return null or an empty string; LaunchURLWithAnchor then
    /// chooses a browser itself.
    /// </summary>
    public void ShowHTMLHelpTopic(String anchor)
    {
      string browser = GetSystemDefaultBrowser();
      string srce = "AIM-T_Manageability_Service.html";

      if (!String.IsNullOrEmpty(srce))
      {
        log.Info("LaunchURLWithAnchor will be launched");
        LaunchURLWithAnchor(anchor, browser, srce);
        log.Info("Exited ShowHTMLHelpTopic function");
      }
    }

    /// <summary>
    /// When no browser path is given, it checks a fixed list of browser executables in the machine
    /// App Paths registry key and uses the first one found, returning without launching if none is
    /// registered. The help file is expected in a Documents folder under the application base
    /// directory. Any exception, including a failed Process.Start, is logged and not rethrown.
    /// </summary>
    private void LaunchURLWithAnchor(String anchor, string browser, string filename)
    {
      try
      {
        if (string.IsNullOrEmpty(browser))
        {
          log.Info("Defaultbrowser function returned null opening browser by name");
          if (IsBrowserInstalled("msedge.exe"))
          {
            browser = GetBrowserFullPath("msedge.exe");
            log.Info("Opened msedge");
          }
          else if (IsBrowserInstalled("chrome.exe"))
          {
            browser = GetBrowserFullPath("chrome.exe");
            log.Info("Opened chrome");
          }
          else if (IsBrowserInstalled("firefox.exe"))
          {
            browser = GetBrowserFullPath("firefox.exe");
            log.Info("Opened firefox");
          }
          else if (IsBrowserInstalled("opera.exe"))
          {
            browser = GetBrowserFullPath("Opera.exe");
            log.Info("Opened opera");
          }
          else if (IsBrowserInstalled("iexplore.exe"))
          {
            browser = GetBrowserFullPath("iexplore.exe");
            log.Info("Opened iexplore");
          }
          else
          {
            log.Info("No supported browser found.");
            return;
          }
        }

        // Stops before launching if the resolved path is still empty.
        if (string.IsNullOrEmpty(browser))
        {
          log.Error("LaunchURLWithAnchor: could not resolve browser executable path.");
          return;
        }

        string fileExt = @"Documents\" + filename;
        string srce = Path.Combine(@"file:///" + System.AppDomain.CurrentDomain.BaseDirectory, fileExt);
        // The anchor is appended unchanged, so it has to carry its own leading '#'; a null anchor
        // appends nothing.
        srce += anchor;
        // Turning backslashes into forward slashes and spaces into %20 leaves the URL without
        // spaces, so it passes as a single command-line argument without quoting.
        srce = srce.Replace("\\", "/").Replace(" ", "%20");
        log.Info("path has been set ans path is" + srce);
        // With UseShellExecute false, FileName must be an executable path or a name the process
        // launcher can resolve, not a URL or a document.
        Process.Start(new ProcessStartInfo
        {
          FileName = browser,
          Arguments = srce,
          UseShellExecute = false
        });
        log.Info("LaunchURLWithAnchor function has been exited");
      }
      catch (Exception e)
      {
        log.Error("Exception :" + e.Message);
      }
    }

    /// <summary>
    /// Returns the full exe path of a browser from the App Paths registry key.
    /// </summary>
    private string GetBrowserFullPath(string browserExe)
    {
      // Reads the unnamed default value of the App Paths key and trims surrounding double quotes,
      // so "C:\B\b.exe" becomes C:\B\b.exe. A missing key, an empty value or a registry error
      // returns the bare executable name instead.
      try
      {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
            @"Software\Microsoft\Windows\CurrentVersion\App Paths\" + browserExe))
        {
          if (key != null)
          {
            string path = key.GetValue(null) as string;
            if (!string.IsNullOrEmpty(path))
              return path.Trim('"');
          }
        }
      }
      catch (Exception ex)
      {
        log.Warn($"GetBrowserFullPath: could not read App Paths for '{browserExe}': {ex.Message}");
      }
      return browserExe; // Fall back to bare name
    }

    /// <summary>
    /// Checks if a browser is installed on the system by checking the Windows Registry
    /// </summary>
    private bool IsBrowserInstalled(string browserExe)
    {
      // Checks only that the App Paths key exists under HKEY_LOCAL_MACHINE; the executable file
      // itself is not looked for, and a registry error counts as not installed.
      try
      {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
            @"Software\Microsoft\Windows\CurrentVersion\App Paths\" + browserExe))
        {
          return key != null;
        }
      }
      catch (Exception e)
      {
        log.Error("Exception :" + e.Message);
        return false;
      }
    }

    /// <summary>
    /// Returns the full exe path of the system default web browser.
    /// </summary>
    private string GetSystemDefaultBrowser()
    {
      // Returns an empty string when a key or value along the chain is missing, and null when the
      // command has no quoted part. Only an exception switches to GetSystemDefaultBrowserold.
      string ret = string.Empty;
      try
      {
        // Reads the default browser's ProgID from the current user's UrlAssociations registry
        using (RegistryKey mainKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
        {
          if (mainKey != null)
          {
            // The ProgID names the class the user chose for http links, and its shell\open\command
            // default value holds the launch command line.
            string Progid_Value = mainKey.GetValue("Progid") as string;
            if (!string.IsNullOrEmpty(Progid_Value))
            {
              using (RegistryKey Browserkey = Registry.ClassesRoot.OpenSubKey(Progid_Value + "\\shell\\open\\command"))
              {
                if (Browserkey != null)
                {
                  string cmdValue = Browserkey.GetValue(null) as string;
                  if (!string.IsNullOrEmpty(cmdValue))
                  {
                    // For a command such as "C:\B\b.exe" --single-argument %1, the text inside the
                    // first pair of double quotes, C:\B\b.exe, is returned as the path.
                    ret = ExtractBrowserPath(cmdValue);
                    if (!string.IsNullOrEmpty(ret))
                    {
                      ret = ExtractBrowserPath(cmdValue);
                    }
                    else
                    {
                      log.Info("Error: Unable to extract browser path from command. ");
                    }
                  }
                  else
                  {
                    log.Info("Error: Command value is null or empty.");
                  }
                }
                else
                {
                  log.Info("Error: Unable to open registry key for ProgID.");
                }
              }
            }
            else
            {
              log.Info("Error: ProgID is null or empty.");
            }
          }
          else
          {
            log.Info("Error: Unable to open registry key for UserChoice.");
          }
        }
      }
      catch (Exception e)
      {
        log.Error("Error in try of the GetSystemDefaultBrowser function: " + e.Message);
        //opening dafult browser by app location
        ret = GetSystemDefaultBrowserold();
      }
      log.Info("Default web browser path send by defaultbrowserfunction is:" + ret);
      return ret;

      // Returns the text inside the first double-quoted segment of the command, or null when the
      // command has no quoted part.
      static string ExtractBrowserPath(string command)
      {
        try
        {
          System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("\"([^\"]+)\"");
          System.Text.RegularExpressions.Match match = regex.Match(command);

          if (match.Success && match.Groups.Count > 1)
          {
            return match.Groups[1].Value;
          }
        }
        catch (Exception e)
        {
          log.Error("Error extracting browser path:" + e.Message);
        }
        return null;
      }
    }

    /// <summary>
    /// Returns the full exe path of the system default browser
    /// </summary>
    public string GetSystemDefaultBrowserold()
    {
      // Reads the machine-wide HTTP handler under HKEY_CLASSES_ROOT. If that key is missing, Key
      // is null, GetValue throws, and the method returns an empty string.
      string ret = string.Empty;
      RegistryKey Key = null;
      try
      {
        // set the registry key we want to open (in the HKEY_CLASS_ROOT hive)
        Key = Registry.ClassesRoot.OpenSubKey("HTTP\\shell\\open\\command", false);

        // get rid of the enclosing quotes
        ret = Key.GetValue(null).ToString().ToLower().Replace("\"", "");

        // For example, "C:\B\b.exe" -- "%1" is lowercased and unquoted to c:\b\b.exe -- %1. That
        // does not end in exe, so it is cut just after the last .exe, giving c:\b\b.exe.
        if (!ret.EndsWith("exe"))
          // get rid of all command line switches (" -- %1")
          ret = ret.Substring(0, ret.LastIndexOf(".exe") + 4);
      }
      catch (Exception e)
      {
        log.Info(string.Format("ERROR: An exception of type: {0} occurred in method: {1} in the following module: {2}", e.GetType(), e.TargetSite, "Global.cs"));
        ret = "";
      }
      finally
      {
        // Disposes the key whether or not the read succeeded.
        if (Key != null) Key.Dispose();
      }

      return ret;
    }

    /// <summary>
    /// JsonAMSParameters is deserialized as a nullable value type, so the JSON literal null yields
    /// null. That case and malformed JSON both return all fourteen keys mapped to empty strings.
    /// Only JsonException is caught; a null JsonString makes the serializer throw
    /// ArgumentNullException to the caller. Each returned dictionary has the same fourteen keys,
    /// which printNewValuesFromAMS relies on when it indexes them.
    /// </summary>
    private Dictionary<TrayKey, string> getRPCValues(string JsonString)
    {
      try
      {
        JsonAMSParameters? values = JsonSerializer.Deserialize<JsonAMSParameters?>(JsonString);
        if (values == null)
        {
          log.Warn("getRPCValues: JSON deserialization returned null; returning empty values.");
          return new Dictionary<TrayKey, string>
          {
           {TrayKey.ServiceState,string.Empty},
           {TrayKey.ProvisionStatus,string.Empty},
           {TrayKey.MPMVersion,string.Empty},
           {TrayKey.KVMStatus,string.Empty},
           {TrayKey.LANLETRAProductVersion,string.Empty},
           {TrayKey.IPv4Adresss,string.Empty},
           {TrayKey.SubnetMask,string.Empty},
           {TrayKey.IPv4Gateway,string.Empty},
           {TrayKey.IPv4DnsServer,string.Empty},
           {TrayKey.AddressOrigin,string.Empty},
           {TrayKey.ProvisionedPort,string.Empty},
           {TrayKey.Network,string.Empty},
           {TrayKey.DHCPServer,string.Empty},
           {TrayKey.AIMTversion,string.Empty}
          };
        }
        return new Dictionary<TrayKey, string>
        {
          {TrayKey.ServiceState,values.Value.ServiceState},
          {TrayKey.ProvisionStatus,values.Value.ProvisionStatus},
          {TrayKey.MPMVersion,values.Value.MPMVersion},
          {TrayKey.KVMStatus,values.Value.KVMStatus},
          {TrayKey.LANLETRAProductVersion,values.Value.LANLETRAProductVersion},
          {TrayKey.IPv4Adresss,values.Value.IPv4Adresss},
          {TrayKey.SubnetMask,values.Value.SubnetMask},
          {TrayKey.IPv4Gateway,values.Value.IPv4Gateway},
          {TrayKey.IPv4DnsServer,values.Value.IPv4DnsServer},
          {TrayKey.AddressOrigin,values.Value.AddressOrigin},
          {TrayKey.ProvisionedPort,values.Value.ProvisionedPort},
          {TrayKey.Network,values.Value.Network },
          {TrayKey.DHCPServer,values.Value.DHCPServer},
          {TrayKey.AIMTversion,values.Value.AIMTversion }
        };
      }
      catch (System.Text.Json.JsonException jsonEx)
      {
        log.Warn("getRPCValues: malformed JSON payload; returning empty values. " + jsonEx.Message);
        return new Dictionary<TrayKey, string>
        {
           {TrayKey.ServiceState,string.Empty},
           {TrayKey.ProvisionStatus,string.Empty},
           {TrayKey.MPMVersion,string.Empty},
           {TrayKey.KVMStatus,string.Empty},
           {TrayKey.LANLETRAProductVersion,string.Empty},
           {TrayKey.IPv4Adresss,string.Empty},
           {TrayKey.SubnetMask,string.Empty},
           {TrayKey.IPv4Gateway,string.Empty},
           {TrayKey.IPv4DnsServer,string.Empty},
           {TrayKey.AddressOrigin,string.Empty},
           {TrayKey.ProvisionedPort,string.Empty},
           {TrayKey.Network,string.Empty},
           {TrayKey.DHCPServer,string.Empty},
           {TrayKey.AIMTversion,string.Empty}
          };
      }
    }

    /// <summary>
    /// Reads every key through the indexer, so a dictionary lacking any of the fourteen keys throws
    /// KeyNotFoundException; dictionaries returned by getRPCValues contain all of them.
    /// </summary>
    private void printNewValuesFromAMS(ref Dictionary<TrayKey, string> valuesFromAMS)
    {
      log.Info("AMS says that is has the following info now:");
      log.Info($"Service State: {valuesFromAMS[TrayKey.ServiceState]}");
      log.Info($"Provision Status: {valuesFromAMS[TrayKey.ProvisionStatus]}");
      log.Info($"MPM Version: {valuesFromAMS[TrayKey.MPMVersion]}");
      log.Info($"KVM Status: {valuesFromAMS[TrayKey.KVMStatus]}");
      log.Info($"LANLETRA Product Version: {valuesFromAMS[TrayKey.LANLETRAProductVersion]}");
      log.Info($"IPv4 Adresss: {valuesFromAMS[TrayKey.IPv4Adresss]}");
      log.Info($"Subnet Mask: {valuesFromAMS[TrayKey.SubnetMask]}");
      log.Info($"IPv4 Gateway: {valuesFromAMS[TrayKey.IPv4Gateway]}");
      log.Info($"IPv4 DNS Server: {valuesFromAMS[TrayKey.IPv4DnsServer]}");
      log.Info($"Address Origin: {valuesFromAMS[TrayKey.AddressOrigin]}");
      log.Info($"Provisioned Port: {valuesFromAMS[TrayKey.ProvisionedPort]}");
      log.Info($"Network: {valuesFromAMS[TrayKey.Network]}");
      log.Info($"DHCP Server: {valuesFromAMS[TrayKey.DHCPServer]}");
      log.Info($"AIM-T Version:{valuesFromAMS[TrayKey.AIMTversion]}");
    }

    /// <summary>
    /// Returns true as soon as one incoming key is missing from uiFields or holds a different
    /// string, compared ordinally. For example, a changed SubnetMask alone gives true. Keys present
    /// only in uiFields are not checked, and an empty input gives false.
    /// </summary>
    private Boolean isCurrentDifferentFromNewValues(ref Dictionary<TrayKey, string> valuesFromAMS)
    {
      Boolean combinedResult = false;
      foreach (var x in valuesFromAMS)
      {
        if ((!uiFields.ContainsKey(x.Key)) || (valuesFromAMS[x.Key] != uiFields[x.Key]))
        {
          combinedResult = true;
          break;
        }
      }

      return combinedResult;
    }
    /// <summary>
    /// Going through Dispatcher.Invoke lets background threads call this; the caller waits until
    /// the busy image is shown and the main grid is collapsed.
    /// </summary>
    private void showBusyIcon_CollapseGrid()
    {
      Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
      {
        busyIcon_Image.Visibility = Visibility.Visible;
        grid_main.Visibility = Visibility.Collapsed;
      }));
    }
    /// <summary>
    /// Reverses showBusyIcon_CollapseGrid, using the same blocking dispatch.
    /// </summary>
    private void CollapseBusyIcon_ShowGrid()
    {
      Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
      {
        busyIcon_Image.Visibility = Visibility.Collapsed;
        grid_main.Visibility = Visibility.Visible;
      }));
    }
    // checks for the existence of service
    public bool serviceExists(string ServiceName)
    {
      // Lists every installed service on each call and compares ServiceName with a case-sensitive
      // ordinal match, so a configured name differing only in letter case is reported as absent.
      return ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals(ServiceName));
    }

    /// <summary>
    /// Collects driver details for the About tab into driverInfo and logs the dictionary.
    /// </summary>
    private void fetch_abouttab_elements()
    {
      driverinfofetch();
      bios_name_fetch();
      s0i3_name_fetch();
      store_driverinfoto_dictionary();

      // The three fetch steps must run before the dictionary copy, which reads the values they
      // store on driverElement.
      log.Info(driverInfo);
    }
    /// <summary>
    /// Indexer assignment adds or overwrites, so repeated calls refresh the twelve entries without
    /// duplicate-key errors.
    /// </summary>
    private void store_driverinfoto_dictionary()
    {
      driverInfo["AMSMailboxDrv"] = driverElement.AMSMailboxDrv;
      driverInfo["AMSMailboxDrvVersion"] = driverElement.AMSMailboxDrvVersion;
      driverInfo["BIOSdrv"] = driverElement.BIOSdrv;
      driverInfo["BIOSdrvVersion"] = driverElement.BIOSdrvVersion;
      driverInfo["AMDpspdrv"] = driverElement.AMDpspdrv;
      driverInfo["AMDpspdrvVersion"] = driverElement.AMDpspdrvVersion;
      driverInfo["WLANdrv"] = driverElement.WLANdrv;
      driverInfo["WLANdrvVersion"] = driverElement.WLANdrvVersion;
      driverInfo["LANLETRAGraphicsdrv"] = driverElement.LANLETRAGraphicsdrv;
      driverInfo["LANLETRAGraphicsdrvVersion"] = driverElement.LANLETRAGraphicsdrvVersion;
      driverInfo["S0i3drv"] = driverElement.S0i3drv;
      driverInfo["S0i3version"] = driverElement.S0i3version;
    }

    // get the service status from service controller
    private string getServiceStatusFromServiceController(ServiceControllerStatus status)
    {
      // Produces the same strings that ConvertWMIStateToStatus gives for Running, Stopped, Paused,
      // Starting and Stopping.
      string localStatus = "";

      switch (status)
      {
        case ServiceControllerStatus.Running:
          {
            log.Debug("Status  Running");
            localStatus = "Running";
            break;
          }
        case ServiceControllerStatus.Stopped:
          {
            log.Debug("Status  Stopped");
            localStatus = "Stopped";
            break;
          }

        case ServiceControllerStatus.Paused:
          {
            log.Debug("Status  Paused");
            localStatus = "Paused";
            break;
          }

        case ServiceControllerStatus.StopPending:
          {
            log.Debug("Status  Stopping");
            localStatus = "Stopping";
            break;
          }

        case ServiceControllerStatus.StartPending:
          {
            log.Debug("Status  Starting");
            localStatus = "Starting";
            break;
          }

        // ContinuePending and PausePending end up here and give Status Changing, whereas the WMI
        // path maps those states to Unknown.
        default:
          {
            log.Debug("Status  Changing");
            localStatus = "Status Changing";
            break;
          }
      }

      return localStatus;
    }

    //checks for service existence and gives the result in string format
    private string CheckService()
    {
      // Returns Stopped when no service name is configured and the mapped status when the service
      // can be queried. Otherwise it returns the not-found message text, which callers then
      // receive in place of a status. A balloon tip appears when the service is missing (error
      // icon) or when reading its status throws (info icon); a blank name shows none.
      var ret_val = "";

      string serviceName = System.Configuration.ConfigurationManager.AppSettings.Get("CLIServiceName");
      BalloonIcon icon = BalloonIcon.None;

      if (string.IsNullOrWhiteSpace(serviceName)) {
        log.Warn("CLIServiceName is not configured in App.config.");
        return "Stopped";
      }

      if (serviceExists(serviceName) == false) {
        icon = BalloonIcon.Error;
        ret_val = "AIMTManageabilityService service does not exists";
        log.Warn(ret_val);
      } else {
        using (ServiceController service = new ServiceController(serviceName)) {
          try {
            // Status is read inside the try because the query throws if the service has
            // disappeared or cannot be opened after the serviceExists check.
            ret_val = getServiceStatusFromServiceController(service.Status);

          } catch (Exception e) {
            icon = BalloonIcon.Info;
            log.Error("[Exception] :" + e.Message);
            ret_val = "AIMTManageabilityService service does not exists";
            log.Debug(ret_val);
          }
        }
      }


      if (icon != BalloonIcon.None) {
        ni.ShowBalloonTip(Global.rmLookup.GetString("productname"), "AIMTManageabilityService service does not exists", icon);
      }

      return ret_val;
    }

    //returns IP nibbles in string format as a string array
    //input value is hex string
    //output value is string containing	4 octets
    //Example :-	input "b00f000a", output value is New[]{"10","0","15","176"}
    private string[] getIPNibblesFromIPNBO(string result)
    {
      // With AllowHexSpecifier, long.Parse takes hex digits without a 0x prefix. IPAddress(long)
      // treats the lowest byte as the first octet, which is why the example's trailing 0a becomes
      // the leading 10. Input that is not hex, is empty, or falls outside the 32-bit range throws
      // and is answered with four zeros.
      try {
        var address = new IPAddress(long.Parse(result, System.Globalization.NumberStyles.AllowHexSpecifier));
        return address.ToString().Split('.');
      } catch (Exception e) {
        log.Warn($"getIPNibblesFromIPNBO: invalid hex IP value '{result}': {e.Message}");
        return new string[] { "0", "0", "0", "0" };
      }
    }

    /// <summary>
    /// Puts the three General tab indicators in a neutral state, with neither the Done nor the
    /// Close icon visible and no text, until real values are set.
    /// </summary>
    private void HideGeneralStatusIndicatorsAtStartup()
    {
      IconManageabilityStatusDone.Visibility = Visibility.Collapsed;
      IconManageabilityStatusClose.Visibility = Visibility.Collapsed;
      IconProvisionStatusDone.Visibility = Visibility.Collapsed;
      IconProvisionStatusClose.Visibility = Visibility.Collapsed;
      IconKVMStatusDone.Visibility = Visibility.Collapsed;
      IconKVMStatusClose.Visibility = Visibility.Collapsed;

      txtmanageabilitystatus.Text = string.Empty;
      txtprovisionedstatus.Text = string.Empty;
      txtkvmstatus.Text = string.Empty;
    }

    /// <summary>
    /// Only the exact, case-sensitive string ON shows the Done icon. Anything else, including null,
    /// an empty string or lowercase on, shows the Close icon and the text OFF.
    /// </summary>
    private void setManageabilityStatus(string result)
    {
      if (result == "ON")
      {
        IconManageabilityStatusDone.Visibility = Visibility.Visible;
        IconManageabilityStatusClose.Visibility = Visibility.Collapsed;
        txtmanageabilitystatus.Text = "ON";
      }
      else
      {
        IconManageabilityStatusDone.Visibility = Visibility.Collapsed;
        IconManageabilityStatusClose.Visibility = Visibility.Visible;
        txtmanageabilitystatus.Text = "OFF";

      }
    }
  }
}
