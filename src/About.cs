/*
 * Shows a fixed-size About dialog. The constructor creates the labels through InitializeComponent
 * and then fills four of them: the translated WinFromStrings texts in the current culture, the
 * executing assembly's version and the Manufacturer resource.
 */
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace AlriVia
{
    /// <summary>
    /// Version, maker, web site and licence.
    /// </summary>
    public class About : Form
    {
        private readonly ResourceManager lang = WinFromStrings.ResourceManager;

        private Label title;
        private Label versionLabel;
        private Label fabricanteLabel;
        private Label webLabel;
        private Label licenciaLabel;

        public About()
        {
            // This must come first, because the labels only exist after it runs; setting their
            // Text before it would throw NullReferenceException.
            InitializeComponent();
            this.versionLabel.Text = lang.GetString("about_version", CultureInfo.CurrentCulture) + " " + Assembly.GetExecutingAssembly().GetName().Version;
            this.fabricanteLabel.Text = Properties.Resources.Manufacturer;
            this.webLabel.Text = lang.GetString("about_web", CultureInfo.CurrentCulture) + ": https://timekeeper.example";
            this.licenciaLabel.Text = lang.GetString("about_license", CultureInfo.CurrentCulture);
        }

        private void InitializeComponent()
        {
            this.title = new Label();
            this.versionLabel = new Label();
            this.fabricanteLabel = new Label();
            this.webLabel = new Label();
            this.licenciaLabel = new Label();
            this.SuspendLayout();
            // 
            // title
            // 
            this.title.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.title.Location = new Point(40, 30);
            this.title.Name = "title";
            this.title.Size = new Size(320, 40);
            this.title.Text = "TimeKeeper";
            this.title.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // versionLabel, fabricanteLabel, webLabel, licenciaLabel
            // 
            Label[] lineas = { this.versionLabel, this.fabricanteLabel, this.webLabel, this.licenciaLabel };
            for (int i = 0; i < lineas.Length; i++)
            {
                lineas[i].Location = new Point(40, 90 + i * 35);
                lineas[i].Size = new Size(320, 30);
                lineas[i].TabIndex = i;
                lineas[i].TextAlign = ContentAlignment.MiddleCenter;
            }
            this.versionLabel.Name = "versionLabel";
            this.fabricanteLabel.Name = "fabricanteLabel";
            this.webLabel.Name = "webLabel";
            this.licenciaLabel.Name = "licenciaLabel";
            // 
            // About
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(400, 260);
            this.Controls.AddRange(new Control[] { this.title, this.versionLabel, this.fabricanteLabel, this.webLabel, this.licenciaLabel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "About";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Acerca de TimeKeeper";
            this.ResumeLayout(false);
        }
    }
}
