/*
 * Shows a borderless, always-on-top window holding a logo and a progress bar. Once the form loads,
 * a background thread waits for it to become visible, then moves the bar forward by one step every
 * half second, wrapping back to zero, until the form is hidden. MajPourcentage lets a caller set
 * the bar to a given value instead. Both paths set the bar through Invoke, so the change runs on
 * the thread that owns the form.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SolvaTra
{
    public class Maj : Form
    {
        #region Private Fields

        private IContainer components;
        private ProgressBar progressBar1;
        private PictureBox pictureBox1;

        #endregion

        #region Public Constructors

        public Maj()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Permet de modifier la barre de progression en fonction du pourcentage en paramètre
        /// </summary>
        /// <param name="pourcentage"></param>
        public void MajPourcentage(int pourcentage)
        {
            // Invoke waits for the UI thread to apply the value; since Minimum and Maximum keep
            // their defaults, the value must lie between 0 and 100.
            this.Invoke((MethodInvoker)delegate ()
            {
                progressBar1.Value = pourcentage;
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Permet de faire avancer la barre de progression en boucle tant que la fenetre est visible
        /// </summary>
        private void Chargement()
        {
            // Load fires before the form is first displayed, so the loop polls every 500 ms until
            // it is visible.
            while (!Visible)
                Task.Delay(500).Wait();

            while (Visible)
            {
                // An exception from Invoke is ignored, so the loop only ends when the next Visible
                // check fails.
                try
                {
                    this.Invoke((MethodInvoker)delegate ()
                    {
                        // At 100 the next value would be 101, so it wraps to 0; from 57 it goes to
                        // 58.
                        progressBar1.Value = progressBar1.Value + 1 == 101 ? 0 : progressBar1.Value + 1;
                    });
                }
                catch (Exception) { }

                Task.Delay(500).Wait();

                if (!Visible)
                    break;
            }
        }

        /// <summary>
        /// Permet lors de l'ouverture de Maj de lancer le chargement en arriere-plan
        /// </summary>
        private void Maj_Load(object sender, EventArgs e)
        {
            // A background thread does not keep the process alive once the main thread ends.
            new Thread(Chargement) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Permet d'effectuer un dispose
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A executer pour initialiser le launcher
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Maj));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            this.Load += new System.EventHandler(this.Maj_Load);
            this.progressBar1.Location = new System.Drawing.Point(50, 125);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(500, 14);
            this.progressBar1.TabIndex = 0;
            this.progressBar1.UseWaitCursor = true;
            this.pictureBox1.BackColor = Color.Transparent;
            this.pictureBox1.BackgroundImageLayout = ImageLayout.None;
            this.pictureBox1.ErrorImage = null;
            this.pictureBox1.ImageLocation = ConfigurationManager.AppSettings["AdresseLogo"];
            this.pictureBox1.InitialImage = SolvaTra.Resource1.glorious_ultralight;
            this.pictureBox1.Location = new System.Drawing.Point(263, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(73, 91);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.UseWaitCursor = true;
            this.AccessibleRole = AccessibleRole.None;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoValidate = AutoValidate.Disable;
            this.ClientSize = new System.Drawing.Size(600, 165);
            this.ControlBox = false;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.progressBar1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Maj";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.UseWaitCursor = true;
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
