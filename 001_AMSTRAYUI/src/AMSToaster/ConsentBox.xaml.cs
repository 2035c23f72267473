using System;
using System.Windows;
using System.Windows.Threading;

namespace AMSTRAYUI.AMSToaster
{
    /// <summary>
    /// Asks the user to allow the service's request. The answer is left in Global.user_input:
    /// "Consent_yes" for Yes, "Consent_no" for No or when no answer comes within the timeout.
    /// </summary>
    public partial class ConsentBox : Window
    {
        private readonly DispatcherTimer timeoutTimer = new DispatcherTimer();

        public ConsentBox(int timeout)
        {
            InitializeComponent();
            // An answer from an earlier prompt must not be reused.
            Global.user_input = "Consent_no";
            if (timeout > 0)
            {
                timeoutTimer.Interval = TimeSpan.FromSeconds(timeout);
                timeoutTimer.Tick += (sender, e) => Close();
                timeoutTimer.Start();
            }
            Closed += (sender, e) => timeoutTimer.Stop();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            Global.user_input = "Consent_yes";
            Close();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            Global.user_input = "Consent_no";
            Close();
        }
    }
}
