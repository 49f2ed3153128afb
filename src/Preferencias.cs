/*
 * Runs a small preferences window with two check boxes. One adds or removes the executable path
 * under the current user's Windows Run registry key and saves "usr_open_on_login"; the other saves
 * "usr_notifications". The constructor loads localized labels and saved check states, then starts
 * a one-second timer that closes the window by itself after about a minute. Each check-box change
 * passes the text "true" or "false" to SaveConfigValue.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using System.Globalization;
using Microsoft.Win32;
using System.Configuration;

namespace AlriVia
{
    public partial class Preferencias : Form
    {

        private int segundosTranscurridos = 0;
        private const int SEGUNDOS_LIMIT = 60;

        private readonly Timer timerPrincipal = new Timer();

        public Preferencias()
        {
            InitializeComponent();
            if (InvokeRequired) { 
                Invoke(new Action(() => {
                    SetInitValues();
                }));
            }
            else
            {
                SetInitValues();
            }
            InicializarTimer();
            this.FormClosed += new FormClosedEventHandler(Form_Closed);
        }

        /// <summary>
        /// Only the exact text "false" unchecks a box, so an empty or any other value keeps the
        /// designer default of checked. The handlers are already wired at this point, so unchecking
        /// here fires the matching CheckedChanged handler, which rewrites the registry entry and
        /// saves "false" again.
        /// </summary>
        private void SetInitValues() {
            checkBoxOpen.Text = WinFromStrings.ResourceManager.GetString("pref_init", CultureInfo.CurrentCulture);
            checkBoxNotif.Text = WinFromStrings.ResourceManager.GetString("pref_notif", CultureInfo.CurrentCulture);
            if (Properties.Settings.Default["usr_open_on_login"].ToString() != "")
            {
                if (Properties.Settings.Default["usr_open_on_login"].ToString() == "false")
                {
                    checkBoxOpen.Checked = false;
                }

            }
            if (Properties.Settings.Default["usr_notifications"].ToString() != "")
            {
                if (Properties.Settings.Default["usr_notifications"].ToString() == "false")
                {
                    checkBoxNotif.Checked = false;
                }

            }
        }

        private void InicializarTimer() {
            timerPrincipal.Interval = 1000;
            timerPrincipal.Tick += new EventHandler(ActualizarSegundosTranscurridos);
            timerPrincipal.Enabled = true;
        }

        private void SaveConfigValue(string key, string value)
        {
            try {
                // Both catches only write to the console, so a failed save shows nothing to the
                // user and the check box keeps its new state.
                Properties.Settings.Default[key] = value;
                Properties.Settings.Default.Save();
            }
            catch (System.Configuration.SettingsPropertyNotFoundException s)
            {
                Console.WriteLine("Error al guardar variable SaveConfigValue Preferencias 1 " + s.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al guardar variable SaveConfigValue Preferencias 1 " + ex.Message);
            }
        }

        private void ActualizarSegundosTranscurridos(Object Sender, EventArgs e) {
            // Counting from 0 to 60 takes 60 ticks, and the 61st tick sees 60 >= 60 and closes the
            // form, about 61 seconds after construction.
            if (segundosTranscurridos >= SEGUNDOS_LIMIT)
            {
                Close();
            }
            else {
                segundosTranscurridos += 1;
            }
        }

        private void CheckBoxOpen_CheckedChanged(object sender, EventArgs e)
        {
            //login to start
            RegistryKey reg = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            string tog = "false";
            if (checkBoxOpen.Checked) {
                tog = "true";
            }

            // The value is deleted only if it is present and added only if it is missing, so an
            // existing entry that points to another path is left unchanged.
            if (tog == "false" && reg.GetValue("Melrator") != null)
            {
                reg.DeleteValue("Melrator", false);
            }

            if (tog == "true" && reg.GetValue("Melrator") == null)
            {
                reg.SetValue("Melrator", Application.ExecutablePath);
            }
            reg.Close();

            SaveConfigValue("usr_open_on_login", tog );
        }

        private void CheckBoxNotif_CheckedChanged(object sender, EventArgs e)
        {
            string tog = "false";
            if (checkBoxNotif.Checked)
            {
                tog = "true";
            }
            SaveConfigValue("usr_notifications", tog);
        }

        // ----------------------------------- FIN EVENTOS ------------------------------------

        private void Form_Closed(object sender, EventArgs e) {
            if (timerPrincipal != null) {
                if (timerPrincipal.Enabled)
                {
                    timerPrincipal.Enabled = false;
                }
                timerPrincipal.Dispose();
            }
        }
    }
}
