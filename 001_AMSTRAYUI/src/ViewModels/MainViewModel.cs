using System;

namespace AMSTRAYUI.ViewModels
{
    /// <summary>
    /// DataContext of the main window; disposed when the tray exits.
    /// </summary>
    public class MainViewModel : IDisposable
    {
        // The view model holds no resources yet.
        public void Dispose()
        {
        }
    }
}
