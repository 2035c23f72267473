using System.Windows.Controls;

namespace AMSTRAYUI
{
    public partial class BusyIcon : UserControl
    {
        public BusyIcon()
        {
            this.InitializeComponent();
        }
    }

    class Global
    {
        private static System.Resources.ResourceManager _rmLookup;
        private static System.Globalization.CultureInfo _currentCulture;
        // English US is our UI culture
        private static readonly System.Globalization.CultureInfo EnglishCulture =
            System.Globalization.CultureInfo.GetCultureInfo("en-US");

        public static System.Resources.ResourceManager rmLookup
        {
            get
            {
                // Lazily created on first access; the first access also forces en-US on the
                // calling thread only, so other threads keep their own culture.
                if (_rmLookup == null)
                {
                    _rmLookup = new System.Resources.ResourceManager("AMSTRAYUI.Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());

                    // Use English as our default UI culture:
                    _currentCulture = EnglishCulture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = EnglishCulture;
                    System.Threading.Thread.CurrentThread.CurrentCulture = EnglishCulture;
                }

                return _rmLookup;
            }
        }

        /// <summary>
        /// Any culture other than en-US is reset to en-US, and the resource manager is rebuilt so
        /// later lookups use it.
        /// </summary>
        public static void RefreshCulture()
        {
            // Temporarily enforcing English as our UI culture if UI culture is not English:
            if (_currentCulture == null || !_currentCulture.Equals(EnglishCulture))
            {
                _currentCulture = EnglishCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = EnglishCulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = EnglishCulture;

                // Recreate resource manager to use new UI culture:
                _rmLookup = new System.Resources.ResourceManager("AMSTRAYUI.Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());
            }
        }

        /// <summary>
        /// Gets the Windows display language from the registry
        /// </summary>
        private static System.Globalization.CultureInfo GetWindowsDisplayLanguage()
        {
            try
            {
                // Read Windows display language from registry
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\International\User Profile"))
                {
                    // Languages is a multi-string value; a missing key or a value of another type
                    // leads to the CurrentUICulture fallback below.
                    var languages = key?.GetValue("Languages") as string[];
                    if (languages != null && languages.Length > 0)
                    {
                        // The first entry is used as the display language; an invalid name throws
                        // and is swallowed by the catch.
                        return NormalizeCulture(new System.Globalization.CultureInfo(languages[0]));
                    }
                }
            }
            catch
            {
            }

            return NormalizeCulture(System.Globalization.CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Normalizes culture names to proper formats (e.g., zh-CN for Simplified Chinese)
        /// </summary>
        private static System.Globalization.CultureInfo NormalizeCulture(System.Globalization.CultureInfo culture)
        {
            // Only names with exactly three parts are rewritten, e.g. "zh-Hans-CN" gives zh-CN and
            // "sr-Latn-RS" gives sr-RS; two-part names such as "en-US" pass through unchanged.
            var parts = culture.Name.Split('-');

            if (parts.Length == 3)
            {
                var language = parts[0];
                var script = parts[1];
                var region = parts[2];

                // Handle Chinese script codes to supported cultures
                if (language == "zh")
                {
                    if (script == "Hans")
                        return new System.Globalization.CultureInfo("zh-CN");  // Simplified Chinese
                    if (script == "Hant")
                    {
                        // Traditional Chinese - check region
                        if (region == "TW")
                            return new System.Globalization.CultureInfo("zh-TW");
                        if (region == "HK")
                            return new System.Globalization.CultureInfo("zh-HK");
                        // Traditional Chinese with any region other than TW or HK maps to zh-TW.
                        return new System.Globalization.CultureInfo("zh-TW");  // Default to Taiwan
                    }
                }

                // For other 3-part names, just use language-region
                try
                {
                    // If the language and region pair is not a valid culture, the original
                    // three-part culture is returned.
                    return new System.Globalization.CultureInfo($"{language}-{region}");
                }
                catch
                {
                    return culture;
                }
            }

            return culture;
        }

        public static volatile bool Notifyiconvisible = false;
        // Have we initialized UI?
        // If so, we put the notification icon in the notification tray.
        public static volatile bool userIntializedUI = false;
        // set when our window is visible
        public static volatile bool Windowloaded = false;
        // User request to show the popup/consent with consent
        public static volatile bool UserrequestedUI = false;
        //user response to consent pop up
        public static volatile string user_input = "Consent_no";
        public static volatile bool Applicationstartedfirsttime = false;
        public static string Company = "LANLETRA";
        // To distinguish the cmdline
        public static volatile bool onlyApp = false;
        public static string APPNAME = "Manageability";
        public static string APPLICATIONSTRING = "AMS Windows Desktop Notification Service";
        /// <summary>
        /// The Global\ prefix places this name in the session-wide namespace, while App uses the
        /// same GUID without it, so the two names refer to different mutexes.
        /// </summary>
        public static string MUTEX_GUID = "Global\\47FF8DF7-DAB3-4E3D-A63D-D96C02897D78";
        public static bool oncelogged = true;
        public static string LOGFILENAME = "amsUI.log";
        public static string OLDLOGFILENAME = "amsUI.lo_";
        public static uint LOGFILESIZE = 5242880; // 5 * 1024 * 1024 = 5MB
        public static string ServiceToTrayUI = "N/A";
        public static string StoredServiceToTrayUI = string.Empty;
        public static string CertificateName = "fwu.cer";

        /// <summary>
        /// ObservableCollection raises change notifications for bound UI, and those handlers
        /// generally expect changes to come from the UI thread.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<Eventlogs> eventlogsCollection =
            new System.Collections.ObjectModel.ObservableCollection<Eventlogs>();
    }
}
