using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace SolvaTra
{
    static class Program
    {
        private static Maj maj;
        private static Versions[] fichiers;
        /// <summary>
        /// Number of files handled so far, whether already up to date or downloaded. It is the base
        /// of every percentage.
        /// </summary>
        private static int compte = 0;

        /// <summary>
        /// Permet de passer la barre a  X%
        /// </summary>
        private static void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // With compte = 2, 4 files and the current download at 50%: (200 + 50) / 4 = 62%.
            maj.MajPourcentage(((compte * 100) + e.ProgressPercentage) / fichiers.Length);
        }

        /// <summary>
        /// Permet de passer la barre a 100%
        /// </summary>
        private static void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            compte++;
            // With compte now 3 of 4 files: 300 / 4 = 75%.
            maj.MajPourcentage((compte * 100) / fichiers.Length);
        }

        private static void EnregistrementNavigateur()
        {
            // HKLM is only writable when running as administrator, so the value is written only in
            // that case.
            bool isElevated = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            if (isElevated)
            {
                RegistryKey rkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION", true);
                rkey.SetValue(Assembly.GetExecutingAssembly().GetName().Name + ".exe", 10000);
                rkey.Close();
            }
        }

        /// <summary>
        /// "Main" verifie les fichiers du launcher dans le dossier temporaire, telecharge ceux qui manquent
        /// ou ne sont pas a jour, puis lance le launcher.
        /// </summary>
        [STAThread]
        static void Main()
        {
            EnregistrementNavigateur();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Fixed folder under the user's temp path. It holds every file listed by the server.
            string tempFolder = Path.Combine(Path.GetTempPath(), "ServerLauncher");

            if (!Directory.Exists(tempFolder))
            {
                //Le dossier temporaire n'existe pas, on le cree.
                Directory.CreateDirectory(tempFolder);
            }

            // The entry whose name contains ".exe" is always stored under this assembly's name,
            // and that is the file started at the end.
            string starterTemp = Path.Combine(tempFolder, Assembly.GetExecutingAssembly().GetName().Name + ".exe");

            string json = "";

            using (WebClient wc = new WebClient())
            {
                try
                {
                    // The AdresseLauncher setting is concatenated with file names, so it must end
                    // with a separator.
                    json = wc.DownloadString(ConfigurationManager.AppSettings["AdresseLauncher"] + "index.php");
                }
                catch (WebException e)
                {
                    try
                    {
                        if (e.Status != WebExceptionStatus.ConnectFailure && e.Status != WebExceptionStatus.NameResolutionFailure && ((HttpWebResponse)e.Response).StatusCode != HttpStatusCode.RequestTimeout)
                        {
                            json = "";
                        }
                    }
                    catch (Exception) { json = ""; }
                }
            }

            // An empty json skips the whole update and goes straight to starting whatever copy is
            // already in the folder.
            if (json != "")
            {
                //On commence a verifier qu'il y a bien des mises a jour
                JavaScriptSerializer js = new JavaScriptSerializer();

                // Expects a JSON array of objects with fichier and md5 keys. With an empty array,
                // no file is checked.
                fichiers = js.Deserialize<Versions[]>(json);

                maj = new Maj();

                maj.Show();

                Application.DoEvents(); // la fenetre se dessine avant l'attente

                Task.Delay(500).Wait();

                //On commence par télécharger les fichiers manquants
                foreach (Versions fichier in fichiers)
                {
                    Application.DoEvents(); // la fenetre se redessine et la barre avance entre deux fichiers

                    //Valeur qui servira a signifier que le fichier a deja la bonne version
                    bool aJour = false;

                    //le chemin du fichier est definie ici
                    string filePath = Path.Combine(tempFolder, fichier.fichier);

                    //Si le fichier est le logiciel, le chemin est redefinar pour etre a la racine du dossier
                    if (fichier.fichier.Contains(".exe")) // on verifie quil sagit bien de notre launcher = .exe
                    {
                        // Any entry containing ".exe" lands on the same path, so several such
                        // entries overwrite one another.
                        filePath = starterTemp; // on redifinie le path = au dossier tempFolder puis directement dans de dossier on introduit le nom du starter/launcher.
                    }

                    //On va controler son MD5
                    using (var md5 = System.Security.Cryptography.MD5.Create())
                    {
                        try
                        {
                            //on verifie s'il exsite deja pour eviter des erreurs 
                            if (File.Exists(filePath)) // si le fichier existe deja, on continue pour la suite , sur le controle de md5
                            {
                                using (var stream = File.OpenRead(filePath))
                                {
                                    try
                                    {
                                        //on verifie que si le md5 (miroir) que nous produisons correspond au md5 existant (donc celui qui est dans le fichier)
                                        if (BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToUpper() == fichier.md5.ToUpper())
                                        {
                                            aJour = true;
                                            //Si c'est le cas le fichier est synchronise et est a jour, on peut passer au suivant.
                                        }
                                        else
                                        {
                                            // The stream is closed first, because an open handle
                                            // prevents File.Delete on Windows.
                                            stream.Close();
                                            //Si ce n'est pas le cas on supprime le fichier et passe au fichier suivant (au telechargerment) car il a une version non conforme 
                                            File.Delete(filePath);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        if (stream.CanRead)
                                            stream.Close();
                                        // A file that cannot be hashed is deleted so it gets
                                        // downloaded again.
                                        File.Delete(filePath);
                                    }
                                }
                            }
                        }
                        catch (Exception) { }
                    }

                    //si 'aJour' n'a pas ete passe a true, alors on va proceder au telecharegement du fichier mit a jour
                    if (!aJour)
                    {
                        using (WebClient wc = new WebClient())
                        {
                            //On va pour suivre l'etat d'avancement du telechargement
                            wc.DownloadProgressChanged += wc_DownloadProgressChanged;

                            //On va egalement pouvoir repasser a 100% lors du telechargement
                            wc.DownloadFileCompleted += wc_DownloadFileCompleted;

                            //On telecharge puis enregistre le fichier dans notre dossier temporaire
                            wc.DownloadFileAsync(new Uri(ConfigurationManager.AppSettings["AdresseLauncher"] + fichier.fichier), filePath);

                            // Polls instead of blocking, so progress events and window painting
                            // are processed. Files download one at a time.
                            while (wc.IsBusy)
                            {
                                Application.DoEvents();
                                Task.Delay(10).Wait();
                            }
                        }
                    }
                    else
                    {
                        // Keeps compte aligned with the file index, so later percentages stay
                        // correct.
                        compte++; // on ajoute 1 a compte car il y a un fichier qui est bien a jour
                    }
                }

                if (maj.Visible) // on verifie que la fenetre de mise a jour est affichee
                {
                    maj.Close(); // on la ferme

                    // Leaves the loader thread time to see Visible turn false before the form is
                    // disposed.
                    Task.Delay(500).Wait();

                    maj.Dispose(); // on libere ses ressources
                }
            }

            //On va ensuite lancer le launcher pour le joueur
            if (File.Exists(starterTemp)) // serveur injoignable au premier lancement : pas encore de launcher
                Process.Start(starterTemp); // on continut sont activite normale
        }
    }
}
