/*
 * These tests serve zip archives, built in memory, from an HTTP listener on a free loopback port.
 * Each test runs the upgrader through mono with a URL argument. It then checks the exit code, the
 * text the run added to the machine-wide log, and the files left in a driver store directory. The
 * constructor starts the listener and Dispose closes it and deletes that directory. xUnit builds a
 * new instance for each test, so each test gets its own port, served archives, request count and
 * store.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace AMSSWUpgrade.Tests;

/// <summary>
/// Starts the built upgrader under mono the way the service does (URL argument, stdin open, nobody typing),
/// with the PnPutil stand-in first on PATH. One class, so the runs share the log one at a time.
/// </summary>
public class SWUpgradeTests : IDisposable
{
    /// <summary>
    /// The log sits under the common application data folder, so every run adds to this one file.
    /// </summary>
    static readonly string LogFile = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LANLETRA", "Manageability", "AMSSWUpgrade.log");

    /// <summary>
    /// A new GUID for each instance keeps the stores of separate tests apart.
    /// </summary>
    readonly string driverStore = Path.Combine(Path.GetTempPath(), "ams-driverstore-" + Guid.NewGuid().ToString("N"));
    readonly HttpListener server = new();
    readonly string baseUrl;
    /// <summary>
    /// Keys are request paths without the leading slash; any other path gets a 404.
    /// </summary>
    readonly Dictionary<string, byte[]> served = new();
    /// <summary>
    /// Serve runs on a pool thread, so the count is raised with Interlocked.
    /// </summary>
    int requests;

    public SWUpgradeTests()
    {
        // Port 0 lets the OS choose a free port, which the listener then takes after the probe
        // stops.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        baseUrl = $"http://127.0.0.1:{port}/";
        server.Prefixes.Add(baseUrl);
        server.Start();
        // Not awaited; the loop ends when Dispose closes the listener.
        _ = Task.Run(Serve);
    }

    async Task Serve()
    {
        while (server.IsListening)
        {
            HttpListenerContext context;
            // Once the listener is closed, GetContextAsync throws, and the loop returns.
            try { context = await server.GetContextAsync(); } catch { return; }
            Interlocked.Increment(ref requests);
            // For example, baseUrl + "capsule.zip" gives the path "/capsule.zip" and the key
            // "capsule.zip".
            if (served.TryGetValue(context.Request.Url!.AbsolutePath.TrimStart('/'), out var body))
                await context.Response.OutputStream.WriteAsync(body);
            else
                context.Response.StatusCode = 404;
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        server.Close();
        if (Directory.Exists(driverStore))
            Directory.Delete(driverStore, true);
    }

    /// <summary>
    /// Single throws if the key is missing or repeated among the assembly's metadata attributes.
    /// </summary>
    static string Metadata(string key) => typeof(SWUpgradeTests).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value!;

    /// <summary>Runs the upgrader and returns its exit code and what this run appended to the log.</summary>
    (int exitCode, string log) RunUpgrader(params string[] args)
    {
        // The length before the run, or 0 with no log yet; seeking there later reads only this
        // run's text.
        long start = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
        using var process = StartUpgrader(args);
        // A run that hangs fails after 60 seconds instead of blocking the suite.
        Assert.True(process.WaitForExit(60000), "the upgrader did not finish");
        // ReadWrite sharing lets the log open even if another handle still has it open for
        // writing.
        using var reader = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        reader.Seek(start, SeekOrigin.Begin);
        return (process.ExitCode, new StreamReader(reader).ReadToEnd());
    }

    Process StartUpgrader(params string[] args)
    {
        // Stdin is redirected but never written, so the upgrader sees an open input with nothing
        // typed.
        var info = new ProcessStartInfo("mono") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        info.ArgumentList.Add(Metadata("UpgraderExe"));
        foreach (var arg in args)
            info.ArgumentList.Add(arg);
        // The ':' separator puts the StubsDir programs ahead of the system ones.
        info.Environment["PATH"] = Path.GetFullPath(Metadata("StubsDir")) + ":" + Environment.GetEnvironmentVariable("PATH");
        info.Environment["MONO_IOMAP"] = "all";
        // DriverInstalled and the first test look for installed files in this directory.
        info.Environment["PNPUTIL_DRIVER_STORE"] = driverStore;
        return Process.Start(info)!;
    }

    string ServeCapsule(string name, bool withInf = true, bool withCer = true)
    {
        using var buffer = new MemoryStream();
        // leaveOpen keeps the buffer usable; disposing the archive first writes its central
        // directory before ToArray.
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
        {
            void Add(string entry, byte[] content)
            {
                using var stream = zip.CreateEntry(entry).Open();
                stream.Write(content);
            }
            if (withInf)
                Add("Capsule/ams.inf", "[Version]\r\nSignature=\"$WINDOWS NT$\"\r\n"u8.ToArray());
            // The catalog entry is always added; only the inf and cer entries can be left out.
            Add("Capsule/ams.cat", [0x30, 0x00]);
            if (withCer)
            {
                using var key = RSA.Create(2048);
                var request = new CertificateRequest("CN=AMS Capsule Test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // Valid from a day ago to a day ahead, so the current time falls inside the range.
                using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
                Add("Capsule/ams.cer", certificate.Export(X509ContentType.Cert));
            }
        }
        served[name] = buffer.ToArray();
        return baseUrl + name;
    }

    /// <summary>
    /// False when the directory was never created.
    /// </summary>
    bool DriverInstalled => Directory.Exists(driverStore) && Directory.GetFiles(driverStore).Length > 0;

    [Fact]
    public void Upgrade_TrustsCertificateAndInstallsDriver()
    {
        var (exitCode, log) = RunUpgrader(ServeCapsule("capsule.zip"));

        Assert.Equal(0, exitCode);
        string[] steps = ["downloaded capsule", "Extracted capsule.", "added to trusted publisher and trusted root certification authority", "Software upgrade completed"];
        // Each search starts at the last match, so the steps must appear in this order.
        int at = 0;
        foreach (var step in steps)
        {
            at = log.IndexOf(step, at, StringComparison.Ordinal);
            Assert.True(at >= 0, $"'{step}' missing or out of order in:\n{log}");
        }
        // Only ams.inf may end up in the store.
        Assert.Equal(["ams.inf"], Directory.GetFiles(driverStore).Select(Path.GetFileName));
    }

    [Fact]
    public void NoArgument_LogsMissingUrlAndDownloadsNothing()
    {
        var (exitCode, log) = RunUpgrader();

        Assert.Equal(0, exitCode);
        Assert.Contains("Total Arguements 0", log);
        Assert.Contains("Software upgrade url is missing", log);
        // No request at all shows that nothing was downloaded.
        Assert.Equal(0, requests);
    }

    [Fact]
    public void NotFound_LogsInvalidUriAndInstallsNothing()
    {
        // Never added to served, so the server answers 404.
        string url = baseUrl + "absent.zip";

        var (_, log) = RunUpgrader(url);

        Assert.Contains("Invalid URI: " + url, log);
        Assert.DoesNotContain("Extracted capsule.", log);
        Assert.False(DriverInstalled);
    }

    [Fact]
    public void IncompleteCapsule_LogsMissingFileAndInstallsNothing()
    {
        var (_, noCer) = RunUpgrader(ServeCapsule("nocer.zip", withCer: false));
        Assert.Contains("cer file missing int he capsule zip!", noCer);
        // Without "trusted zone", the certificate step was not reached.
        Assert.DoesNotContain("trusted zone", noCer);

        var (_, noInf) = RunUpgrader(ServeCapsule("noinf.zip", withInf: false));
        Assert.Contains("inf file missing in the capsule zip!", noInf);
        Assert.DoesNotContain("trusted zone", noInf);

        Assert.False(DriverInstalled);
    }

    [Fact]
    public void LogFolderCannotBeMade_ReportsOnConsoleAndFinishes()
    {
        // A file where the log's folder belongs makes every initialization of the log fail.
        string folder = Path.GetDirectoryName(Path.GetDirectoryName(LogFile))!, aside = folder + "-aside";
        // An existing folder is moved aside and restored in finally, so the real log survives.
        bool existed = Directory.Exists(folder);
        if (existed)
            Directory.Move(folder, aside);
        try
        {
            File.WriteAllText(folder, "");
            using var process = StartUpgrader();
            Assert.True(process.WaitForExit(60000), "the upgrader did not finish");
            Assert.Equal(0, process.ExitCode);
            // The message goes to stdout because the log cannot be opened.
            Assert.Contains("Exception :", process.StandardOutput.ReadToEnd());
        }
        finally
        {
            File.Delete(folder);
            if (existed)
                Directory.Move(aside, folder);
        }
    }
}
