// Stand-in for the Hardcodet.NotifyIcon.Wpf package (not served here): only the BalloonIcon
// enum and the three-argument ShowBalloonTip that the tray calls, handed on to the
// System.Windows.Forms.NotifyIcon that the tray uses as its icon.
using System.Windows.Forms;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Error
    }

    public static class NotifyIconBalloonExtensions
    {
        public static void ShowBalloonTip(this NotifyIcon notifyIcon, string title, string message, BalloonIcon symbol)
        {
            ToolTipIcon icon = symbol == BalloonIcon.Error ? ToolTipIcon.Error : symbol == BalloonIcon.Info ? ToolTipIcon.Info : ToolTipIcon.None;
            notifyIcon.ShowBalloonTip(5000, title, message, icon);
        }
    }
}
