/*
 * Downloads a capsule zip from the address in CapsuleUpgradeURI and unpacks it into the
 * Manageability folder under common application data. It then trusts the certificate the zip
 * carries and installs its driver with PnPutil. updateSoftwareUpgradeURI is the entry: it skips
 * the address N/A and any address equal to the last one handled, then calls DownloadingCapsule.
 * DownloadingCapsule checks the unpacked Capsule folder for .inf, .cat and .cer files, adds one
 * certificate to the machine's Trusted Publisher and Trusted Root stores, and passes one .inf file
 * to InstallDriver. GetSoftwareUpgradeURI offers a named pipe as another source of the address.
 * All paths and addresses are static, so every instance shares them.
 */
using System;
using System.Threading;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.IO.Compression;
using System.Net;
using System.Diagnostics;
using System.IO.Pipes;

namespace AMSSWUpgrade
{
    class SWUpgrade
    {
        /// <summary>
        /// Fixed download target; any file already here is deleted before each download.
        /// </summary>
        public static string zipFilepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"LANLETRA\Manageability\Capsule.zip");
        /// <summary>
        /// Folder the zip must hold at its top level: it is deleted before extraction and checked
        /// for afterwards, so a zip whose contents lie under another name fails that check.
        /// </summary>
        public static string capsuleFolderpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"LANLETRA\Manageability\Capsule"); 
        /// <summary>
        /// Extraction target, the parent of capsuleFolderpath with a trailing separator; the
        /// Capsule folder therefore has to come from inside the zip.
        /// </summary>
        public static string capsuleoutputFolderpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"LANLETRA\Manageability" + Path.DirectorySeparatorChar);
        public static string pnputilFilepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"System32\pnputil.exe");
        /// <summary>
        /// N/A marks that no address has been given; Program overwrites it with the first
        /// command-line argument.
        /// </summary>
        public static string CapsuleUpgradeURI = "N/A";
        /// <summary>
        /// Last address passed to DownloadingCapsule; it starts empty, so the first real address
        /// always differs from it.
        /// </summary>
        public static string StoredcapsuleUpgradeURI = string.Empty;
        public static string ServiceToTrayUI = "N/A";
        public static string StoredServiceToTrayUI = string.Empty;
        public static string CertificateName = "fwu.cer";
        /// <summary>
        /// Name under which GetSoftwareUpgradeURI listens as the pipe server.
        /// </summary>
        private const string AMS_SoftwareUpgrade_Pipe = "SoftwareUpgradePipe";

        /// <summary>
        /// Opens the local machine's Trusted Root store and puts the certificate from the given
        /// file into it, replacing an equal certificate already there.
        /// </summary>
        private void AddingtrustedRootCertificateToStore(string certificateFile)
        {
            X509Store certificateStore = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            try
            {
                Log.Info("Open crypto store...");
                // A failure to open is only logged and the method carries on; whatever fails next
                // throws to the caller.
                certificateStore.Open(OpenFlags.ReadWrite);
            }
            catch (Exception exception)
            {
                Log.Info(exception.Message);
            }
            X509Certificate2 x509Certificate2 = new X509Certificate2(certificateFile);
            // Looks up certificates whose subject name matches the file's subject; a match only
            // decides whether a removal is attempted.
            X509Certificate2Collection certificateCollectiontemp = certificateStore.Certificates.Find(X509FindType.FindBySubjectName, x509Certificate2.Subject, false);
            if (certificateCollectiontemp != null && certificateCollectiontemp.Count > 0)
            {
                // Removes the certificate read from the file, not the other matches, so Add below
                // starts from a store without it.
                certificateStore.Remove(x509Certificate2);
            }
            Log.Info("Installing the CA certificate into the Trusted Root Certificate store ...");
            certificateStore.Add(x509Certificate2);
            Log.Info("Done! The CA certificate was successfully added to store.");
            // Only a run at an interactive desktop pauses; one that the service starts goes on.
            if (Environment.UserInteractive) Console.Read();
            // Closing releases the store handle; the added certificate stays in the machine store.
            certificateStore.Close();
        }

        /// <summary>
        /// Same steps as the Trusted Root method but for the Trusted Publisher store;
        /// DownloadingCapsule calls this one first.
        /// </summary>
        private void AddingToTrustedPublisher(string certificateFile)
        {
            X509Store certificateStore = new X509Store(StoreName.TrustedPublisher, StoreLocation.LocalMachine);
            try
            {
                Log.Info("Open crypto store...");
                certificateStore.Open(OpenFlags.ReadWrite);
            }
            catch (Exception exception)
            {
                Log.Info(exception.Message);
            }
            X509Certificate2 x509Certificate2 = new X509Certificate2(certificateFile);
            X509Certificate2Collection certificateCollectiontemp = certificateStore.Certificates.Find(X509FindType.FindBySubjectName, x509Certificate2.Subject, false);
            if (certificateCollectiontemp != null && certificateCollectiontemp.Count > 0)
            {
                certificateStore.Remove(x509Certificate2);
            }
            Log.Info("Installing the CA certificate into the Trusted Publisher...");
            certificateStore.Add(x509Certificate2);
            Log.Info("Done! The CA certificate was successfully added to store.");
            // Only a run at an interactive desktop pauses; one that the service starts goes on.
            if (Environment.UserInteractive) Console.Read();
            certificateStore.Close();
        }


        /// <summary>
        /// Get Software Upgrade URI
        /// </summary>
        private static void GetSoftwareUpgradeURI()
        {
            try
            {
                // Allows up to eight server instances of this name, exchanging a plain byte stream
                // in both directions.
                NamedPipeServerStream namedPipeServerStream = new NamedPipeServerStream(SWUpgrade.AMS_SoftwareUpgrade_Pipe, PipeDirection.InOut, 8, PipeTransmissionMode.Byte);
                StreamReader ClientpipeReader = new StreamReader(namedPipeServerStream);              
                // Blocks until a client connects; the writer is only created once the pipe is
                // connected.
                namedPipeServerStream.WaitForConnection();             
                StreamWriter pipeWriter = new StreamWriter(namedPipeServerStream);
                pipeWriter.Write("6");
                pipeWriter.Write('\0');
                pipeWriter.Flush();
                // ReadLine gives null if the client closes before sending a line, and that null
                // becomes the address.
                CapsuleUpgradeURI = ClientpipeReader.ReadLine();
                Log.Info("uri from service"+ CapsuleUpgradeURI);         
                namedPipeServerStream.Dispose();
            }
            catch (Exception)
            {
                // Any failure waits two seconds and leaves CapsuleUpgradeURI as it was.
                Thread.Sleep(2000);               
            }
        }

        private void DownloadingCapsule()
        {
            try
            {
                Log.Info("software upgrade started");

                // Deleting first means the existence check after the download reflects only this
                // download.
                if (File.Exists(zipFilepath))
                {
                    File.Delete(zipFilepath);
                }

                try
                {
                    using (WebClient webClient = new WebClient())
                    {
                       // A failed download throws WebException, which ends the upgrade here with
                       // the address logged; other exceptions reach the outer catch.
                       webClient.DownloadFile(CapsuleUpgradeURI, zipFilepath);                       
                    }
                    Log.Info("downloaded capsule");
                }
                catch (WebException)
                {
                    Log.Info("Invalid URI: " + CapsuleUpgradeURI);
                    return;
                }

                if (File.Exists(zipFilepath))
                {
                    if (Directory.Exists(capsuleFolderpath))
                    {
                        // The previous extraction is removed because ExtractToDirectory throws
                        // when a file it would write already exists.
                        Directory.Delete(capsuleFolderpath, true);                        
                    }                              
                    
                     ZipFile.ExtractToDirectory(zipFilepath, capsuleoutputFolderpath);
                    Log.Info("Extracted capsule.");
                }
                else
                {
                    Log.Info("Unable to download");
                    return;
                }


                // Every check below ends the upgrade with a log line and no exception.
                if (Directory.Exists(capsuleFolderpath))
                {
                    // All three file kinds must be present; the .cat file is only checked for here
                    // and is left for PnPutil to find through the .inf.
                    if (Directory.GetFiles(capsuleFolderpath, "*.inf").Length == 0)
                    {
                        Log.Info("inf file missing in the capsule zip!");
                        return;
                    }

                    if (Directory.GetFiles(capsuleFolderpath, "*.cat").Length == 0)
                    {
                        Log.Info("cat file missing int he capsule zip!");
                        return;
                    }

                    if (Directory.GetFiles(capsuleFolderpath, "*.cer").Length == 0)
                    {
                        Log.Info("cer file missing int he capsule zip!");
                        return;
                    }

                    // Only the first .inf file returned by Directory.GetFiles is handled, because
                    // the loop breaks after InstallDriver whatever its result.
                    foreach (string infFile in Directory.GetFiles(capsuleFolderpath, "*.inf"))
                    {
                        // Tries each .cer in turn: the first one added to both stores ends the
                        // loop. If adding throws, the empty catch moves on to the next file. If
                        // none succeeds, the driver install still goes ahead.
                        foreach (string certificateFilePath in Directory.GetFiles(capsuleFolderpath, "*.cer"))
                        {
                            try
                            {
                                // A certificate that was listed a moment ago but has since
                                // vanished ends the whole upgrade rather than skipping to the next
                                // file.
                                if (File.Exists(certificateFilePath))
                                {
                                    Log.Info("adding to trusted zone started");

                                    Log.Debug("adding trusted publisher started, " + certificateFilePath);
                                    AddingToTrustedPublisher(certificateFilePath);

                                    Log.Debug("adding trusted root certification authority started, " + certificateFilePath);
                                    AddingtrustedRootCertificateToStore(certificateFilePath);

                                    Log.Info("added to trusted publisher and trusted root certification authority");
                                    break;
                                }
                                else
                                {
                                    Log.Info(certificateFilePath + " does not exist!");
                                    return;
                                }
                            }
                            catch (Exception)
                            {

                            }

                        }

                        Log.Info("updating " + infFile + " started");
                        // A false result was already logged inside InstallDriver, so only success
                        // is reported here.
                        if (InstallDriver(infFile))
                        {
                            Log.Info("Software upgrade completed");
                        }
                        break;

                    }

                }
                else
                {
                    // Reached when the zip had no Capsule folder at its top level.
                    Log.Info(capsuleFolderpath + " does not exist!");
                }




            }
            catch (Exception ex)
            {
                // Any other failure in download, extraction or checks ends here with its message
                // logged.
                Log.WriteExceptionLog("Exception :" + ex.Message);
            }
        }


        /// <summary>
        /// Gets Software Upgrade URI from the Named Pipe.
        /// </summary>


        public void updateSoftwareUpgradeURI()
        {
            try
            {
                // For example, if CapsuleUpgradeURI is A and StoredcapsuleUpgradeURI is empty, A
                // is stored and downloaded. A second call with A in the same process skips the
                // download and logs instead.
                if (!CapsuleUpgradeURI.Equals("N/A") && !StoredcapsuleUpgradeURI.Equals(CapsuleUpgradeURI))
                {
                    StoredcapsuleUpgradeURI = CapsuleUpgradeURI;
                    Log.Info("uri from service " + CapsuleUpgradeURI);
                    DownloadingCapsule();
                    return;
                }
                // Reached both for the N/A placeholder and for an address equal to the stored one.
                Log.Info("Invalid URL url url"+ CapsuleUpgradeURI);
            }
            catch (Exception ex)
            {
                Log.WriteExceptionLog("Software Upgrade failed with Exception :" + ex.Message);
            }
        }


        /// <summary>
        /// Runs PnPutil with /add-driver on the .inf file and /install. It returns true only for
        /// exit code 0 or 3010, and false for any other code or exception, each case logged.
        /// </summary>
        private bool InstallDriver(string file)
        {
            try
            {
                int exitCode;
                // Without administrator rights the shell starts PnPutil with the runas verb, which
                // asks Windows to elevate it.
                if (!(new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator)))
                {
                    try
                    {
                        ProcessStartInfo processStartInfo = new ProcessStartInfo();
                        processStartInfo.FileName = "PnPutil.exe";
                        processStartInfo.Arguments = "/add-driver \"" + file + "\" /install";
                        processStartInfo.Verb = "runas";

                        using (Process process = Process.Start(processStartInfo))
                        {
                            process.WaitForExit();
                            exitCode = process.ExitCode;
                        }
                    }
                    catch (System.ComponentModel.Win32Exception ex)
                    {
                        // Declining the elevation prompt surfaces as Win32Exception and counts as
                        // a cancelled upgrade.
                        Log.WriteExceptionLog("Exception :" + ex.Message);
                        Log.Info("Software upgrade cancelled");
                        return false;
                    }
                }
                else
                {                  
                    // Already elevated, PnPutil runs directly without a shell or window.
                    Process process = new Process 
                    {
                        StartInfo =
                                {
                                    UseShellExecute = false,
                                    CreateNoWindow = true,
                                    RedirectStandardOutput = true,
                                    RedirectStandardError = true,
                                    Verb = "runas",
                                    FileName = "PnPutil.exe",
                                    Arguments = "/add-driver \"" + file + "\" /install"
                                }
                    };
                    process.Start(); 
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                    process.Dispose();
                }
                // PnPutil exits with 0, or 3010 when a restart completes the install.
                if (exitCode != 0 && exitCode != 3010)
                {
                    Log.Info("Driver installation failed with exit code " + exitCode);
                    return false;
                }
                // Exit code 3010 also arrives here, so installation counts as done even when a
                // restart is still needed.
                Log.Info("Driver has been installed");
                return true;

            }
            catch (Exception ex)
            {
                Log.WriteExceptionLog("Exception :" + ex.Message);
                return false;
            }
        }
    }
}
