/*
 * Runs SolvaTra.exe under Mono as a separate process, giving each test a fresh temporary folder
 * whose ServerLauncher subfolder holds the local files. DemarrerServeur can serve a www tree over
 * HTTP from a Python script. LancerSolvaTra points the config at the chosen port and runs the
 * program with TMPDIR set to that folder. The Lanceur.exe copied in as SolvaTra.exe writes
 * lance.txt when run, which is how the tests see that the launcher started. Nettoyer kills any
 * server and deletes the folder after each test.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace SolvaTra.Tests
{
    /// <summary>
    /// Lance SolvaTra.exe sous Mono comme un utilisateur, avec un dossier temporaire neuf
    /// et une config qui pointe sur stubs/serveur.py (ou sur un port ou rien n'ecoute).
    /// </summary>
    public class ProgramTests
    {
        static readonly string dossierTests = TestContext.CurrentContext.TestDirectory;
        static readonly string lanceur = Path.Combine(dossierTests, "Lanceur.exe");
        string temp, serverLauncher;
        Process serveur;

        [SetUp]
        public void Preparer()
        {
            temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            serverLauncher = Path.Combine(temp, "ServerLauncher");
            Directory.CreateDirectory(serverLauncher);
        }

        [TearDown]
        public void Nettoyer()
        {
            // Waiting for exit lets the server end before the folder it serves from is deleted.
            if (serveur != null) { serveur.Kill(); serveur.WaitForExit(); serveur = null; }
            Directory.Delete(temp, true);
        }

        /// <summary>
        /// Binding port 0 lets the system choose a free loopback port, which is then released;
        /// tests that start no server use it as a port where nothing listens.
        /// </summary>
        static int PortLibre()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void DemarrerServeur(int port, string www)
        {
            string script = Path.GetFullPath(Path.Combine(dossierTests, "../../../../stubs/serveur.py"));
            serveur = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" {port} \"{www}\"") { UseShellExecute = false });
            // Polls with a TCP connect; the filter catches failures only while i is below 100, so
            // after about ten seconds the SocketException escapes and fails the test.
            for (int i = 0; ; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); return; }
                catch (SocketException) when (i < 100) { Thread.Sleep(100); }
            }
        }

        void LancerSolvaTra(int port, bool lanceurAttendu = true, Action pendant = null)
        {
            string config = Path.Combine(dossierTests, "SolvaTra.exe.config");
            // Replaces every scheme-and-host prefix up to the first slash with this port,
            // overwriting the shared config in place, so each run replaces the previous test's
            // port.
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "https?://[^/\"]+/", $"http://127.0.0.1:{port}/"));
            ProcessStartInfo psi = new ProcessStartInfo("mono", $"\"{Path.Combine(dossierTests, "SolvaTra.exe")}\"") { UseShellExecute = false };
            // Mono's Path.GetTempPath follows TMPDIR, so the program's temp-based paths fall
            // inside this test's folder.
            psi.EnvironmentVariables["TMPDIR"] = temp;
            using (Process p = Process.Start(psi))
            {
                // Waits at most 600 × 100 ms, calling pendant between waits so a test can sample
                // the screen while the program runs.
                for (int i = 0; i < 600 && !p.WaitForExit(100); i++)
                    pendant?.Invoke();
                Assert.IsTrue(p.HasExited, "SolvaTra ne s'est pas termine");
                Assert.AreEqual(0, p.ExitCode, "SolvaTra a plante");
            }
            if (!lanceurAttendu)
                return;
            // The launcher can write its mark after SolvaTra exits, so this polls for up to ten
            // seconds.
            string marque = Path.Combine(serverLauncher, "lance.txt");
            for (int i = 0; i < 100 && !File.Exists(marque); i++)
                Thread.Sleep(100);
            Assert.IsTrue(File.Exists(marque), "le launcher n'a pas ete lance");
        }

        /// <summary>
        /// Locally, ajour.txt matches the served copy but carries an old timestamp, while
        /// perime.txt differs; the test expects the launcher to be fetched as SolvaTra.exe,
        /// perime.txt replaced, and ajour.txt left untouched.
        /// </summary>
        [Test]
        public void MiseAJourTelechargeCeQuiManqueEtLanceLeLauncher()
        {
            string www = Path.Combine(temp, "www");
            Directory.CreateDirectory(Path.Combine(www, "launcher"));
            File.Copy(lanceur, Path.Combine(www, "launcher", "Lanceur.exe"));
            File.WriteAllText(Path.Combine(www, "launcher", "ajour.txt"), "a jour");
            File.WriteAllText(Path.Combine(www, "launcher", "perime.txt"), "nouvelle version");
            File.WriteAllText(Path.Combine(serverLauncher, "ajour.txt"), "a jour");
            DateTime ancienne = new DateTime(2001, 1, 1);
            File.SetLastWriteTime(Path.Combine(serverLauncher, "ajour.txt"), ancienne);
            File.WriteAllText(Path.Combine(serverLauncher, "perime.txt"), "ancienne version");
            int port = PortLibre();
            DemarrerServeur(port, www);

            LancerSolvaTra(port);

            CollectionAssert.AreEqual(File.ReadAllBytes(lanceur), File.ReadAllBytes(Path.Combine(serverLauncher, "SolvaTra.exe")));
            Assert.AreEqual("nouvelle version", File.ReadAllText(Path.Combine(serverLauncher, "perime.txt")));
            Assert.AreEqual(ancienne, File.GetLastWriteTime(Path.Combine(serverLauncher, "ajour.txt")));
        }

        // Fenetre centree : son milieu est noir tant qu'elle n'est pas dessinee
        static bool MilieuDeLEcranDessine()
        {
            // Copies the one pixel at the centre of the primary screen into a 1×1 bitmap; any
            // colour but opaque black counts as drawn.
            Rectangle r = Screen.PrimaryScreen.Bounds;
            using (Bitmap b = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(b))
                    g.CopyFromScreen(r.Width / 2, r.Height / 2, 0, 0, b.Size);
                return b.GetPixel(0, 0).ToArgb() != Color.Black.ToArgb();
            }
        }

        [Test]
        public void FenetreDessineeSansRienATelecharger()
        {
            string www = Path.Combine(temp, "www");
            Directory.CreateDirectory(Path.Combine(www, "launcher"));
            File.Copy(lanceur, Path.Combine(www, "launcher", "Lanceur.exe"));
            File.Copy(lanceur, Path.Combine(serverLauncher, "SolvaTra.exe"));
            int port = PortLibre();
            DemarrerServeur(port, www);
            bool dessinee = false;

            // The local launcher already matches the served one, so nothing is downloaded; |=
            // keeps true once any sample sees a drawn pixel.
            LancerSolvaTra(port, true, () => dessinee |= MilieuDeLEcranDessine());

            Assert.IsTrue(dessinee, "la fenetre de mise a jour n'a pas ete dessinee");
        }

        [Test]
        public void ServeurInjoignableLanceLeLauncherDejaPresent()
        {
            LancerSolvaTra(PortLibre(), false); // premier lancement : pas de launcher, SolvaTra se termine sans planter
            CollectionAssert.IsEmpty(Directory.GetFiles(serverLauncher));

            File.Copy(lanceur, Path.Combine(serverLauncher, "SolvaTra.exe"));

            // The server is still unreachable, but a launcher is now present; it must run
            // unchanged, leaving only it and its mark.
            LancerSolvaTra(PortLibre());

            CollectionAssert.AreEquivalent(new[] { "SolvaTra.exe", "lance.txt" }, Directory.GetFiles(serverLauncher).Select(Path.GetFileName));
        }

        [Test]
        public void EnregistrementNavigateurPourLeNomDuLauncher()
        {
            const string cle = @"SOFTWARE\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION";
            // The key is created up front, and finally deletes only the value, not the key.
            Registry.LocalMachine.CreateSubKey(cle).Close();
            File.Copy(lanceur, Path.Combine(serverLauncher, "SolvaTra.exe"));
            try
            {
                LancerSolvaTra(PortLibre());
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(cle))
                    Assert.AreEqual(10000, k.GetValue("SolvaTra.exe"));
            }
            finally
            {
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(cle, true))
                    k.DeleteValue("SolvaTra.exe", false);
            }
        }
    }
}
