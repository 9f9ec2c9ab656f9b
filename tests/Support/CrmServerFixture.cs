/*
 * Launches the server through the start script on a free loopback port with a new temporary data
 * folder, sets this process's MONO_REGISTRY_PATH to that port's run folder, and polls until the
 * service page answers. xUnit builds one instance for every test class in CrmServerCollection, so
 * the server starts once and they all share it. ImportCustomizations works only after the
 * constructor has set the registry path. Dispose stops the script and deletes the data folder and
 * the port's run folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using Xunit;

namespace QProject.Tests.Support
{
    /// <summary>
    /// The CRM stand-in started by the README's start command (scripts/start.sh) on a free port with a fresh data
    /// folder; MONO_REGISTRY_PATH points this process at it, so CrmWrapper finds it. Stopped after the tests.
    /// </summary>
    public class CrmServerFixture : IDisposable
    {
        public const string OrganizationName = "QProject"; // stubs/CrmServer/web.config

        private readonly Process process;
        private readonly StringBuilder log = new StringBuilder();

        public CrmServerFixture()
        {
            // Walks up one parent at a time from the test output folder to the folder holding
            // QProject.sln, which becomes the root for the script and customization paths.
            Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "QProject.sln"))) Root = Path.GetDirectoryName(Root.TrimEnd('/'));
            // Binding to port 0 lets the system pick an unused port, which is read back from the
            // endpoint; the listener stops at once so the server can bind the same number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            DataDir = Path.Combine(Path.GetTempPath(), "crm-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);

            ProcessStartInfo start = new ProcessStartInfo("bash", "scripts/start.sh") { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["PORT"] = Port.ToString();
            start.EnvironmentVariables["CRM_DATA_DIR"] = DataDir;
            start.EnvironmentVariables["SKIP_BUILD"] = "1";
            process = Process.Start(start);
            // Output and error lines arrive on different threads, so both handlers lock the
            // builder; the log is read only when start-up fails.
            process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "run", Port.ToString(), "registry"));

            // Polls every half second for up to two minutes; a WebException is retried while time
            // remains and the process is still running, otherwise it becomes an exception carrying
            // the collected script log.
            for (DateTime end = DateTime.Now.AddMinutes(2); ; Thread.Sleep(500))
            {
                try
                {
                    using (WebClient client = new WebClient()) client.DownloadString(ServerUrl + "/2007/CrmService.asmx");
                    return;
                }
                catch (WebException) when (DateTime.Now < end && !process.HasExited) { }
                catch (WebException e) { throw new InvalidOperationException("The CRM stand-in did not start: " + e.Message + "\n" + log); }
            }
        }

        public string Root { get; private set; }
        public int Port { get; private set; }
        public string DataDir { get; private set; }

        /// <summary>The ServerUrl the start script writes to the registry.</summary>
        public string ServerUrl
        {
            get { return "http://127.0.0.1:" + Port + "/MSCRMServices"; }
        }

        /// <summary>Imports and publishes the Q-Project customizations, as Import Entities does.</summary>
        public void ImportCustomizations()
        {
            // Builds a new wrapper on each call, which reads the registry path the constructor
            // set.
            CrmService crm = new CrmWrapper(OrganizationName).crmService;
            foreach (string folder in new[] { "_001_q_project_entities", "_001_q_project_entities_a_and_c" })
                crm.Execute(new ImportAllXmlRequest { CustomizationXml = File.ReadAllText(Path.Combine(Root, "002_OBVAZAQProjectConfiguration", "Customizations", folder, "customizations.xml")) });
            crm.Execute(new PublishAllXmlRequest());
        }

        public void Dispose()
        {
            // SIGTERM is sent through the external kill command, and the wait of up to 30 seconds
            // gives the script time to exit before its folders are deleted.
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit(30000);
            Directory.Delete(DataDir, true);
            Directory.Delete(Path.Combine(Root, "run", Port.ToString()), true);
        }
    }

    [CollectionDefinition(Name)]
    public class CrmServerCollection : ICollectionFixture<CrmServerFixture>
    {
        public const string Name = "CRM stand-in";
    }
}
