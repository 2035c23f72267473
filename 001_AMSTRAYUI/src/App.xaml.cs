/*
 * Enforces a single running instance by taking a named mutex at construction and shutting down if
 * another process already created it, then ensures a per-user local application data folder
 * exists; on exit it releases the mutex only if this instance created it, then disposes it.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;

namespace AMSTRAYUI
{
    public partial class App : Application
    {
        static Mutex mutex;
        static bool ownsMutex;
        private string MUTEX_GUID = "47FF8DF7-DAB3-4E3D-A63D-D96C02897D78";
        public App()
        {
            bool createdNew;
            // Requesting initial ownership only grants it when the mutex is newly created, so
            // createdNew also records whether this thread owns it.
            mutex = new Mutex(true, MUTEX_GUID, out createdNew);
            ownsMutex = createdNew;
            // Shutdown does not return from the constructor, so the folder step below still runs.
            if (!createdNew)
            {
                // app is already running! Exiting the application
                Shutdown();
            }

            // Create Temp Dir for AMS notification
            string tempPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "LANLETRA",
                                                    "AIMT Manageability Service");

            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Check failure in Dispose
            if (mutex == null)
            {
                return;
            }
            if (ownsMutex)
            {
                try
                {
                    mutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                    // Not an owner of the mutex
                }
            }
            // Clearing the fields makes any later call return at the null check.
            mutex.Dispose();
            mutex = null;
            ownsMutex = false;
        }
    }
}
