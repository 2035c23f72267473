/*
 * Starts the log and records the arguments, then hands the first argument to SWUpgrade as the
 * capsule address for download and install; the exit code is 0 in every case.
 */
namespace AMSSWUpgrade
{
    class Program
    {
        static int Main(string[] args)
        {
            Log.InitializeLog();
            Log.Info("Total Arguements "+ args.Length.ToString());
            if (args.Length == 0)
            {
                Log.Info("Invalid Arguements. Software upgrade url is missing");
                return 0;
            }

            for (int i = 0; i < args.Length; i++)
            {
                Log.Debug(i.ToString() +" "+ args[i]);
            }

            SWUpgrade.CapsuleUpgradeURI = args[0];
            SWUpgrade swUpgrade = new SWUpgrade();
            swUpgrade.updateSoftwareUpgradeURI();

            return 0;
        }

    }
}
