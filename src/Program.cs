/*
 * Allows only one running instance by holding a named mutex, carries user settings forward from an
 * earlier install when flagged, then makes the per-user Run registry entry match the
 * usr_open_on_login setting before showing the Menu form. The registry is written only when the
 * setting and the current entry disagree, and the mutex is held until the form's message loop
 * ends.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace AlriVia
{
    static class Program
    {
        private const string PROGRAM_MUTEX_NAME = "LOW_MUTEX";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool mutexCreado;
            // Initial ownership is requested; mutexCreado is false when another process already
            // created this name, so a second launch returns before touching settings or the
            // registry.
            Mutex mutex = new Mutex(true, PROGRAM_MUTEX_NAME, out mutexCreado);
            if (!mutexCreado) return;


            //Recuperamos preferencias de usuario de la anterior versión.
            if (Properties.Settings.Default.UpgradeRequired)
            {
                // Upgrade pulls values from the previous version's stored settings; clearing the
                // flag and saving afterwards keeps this from repeating on every start.
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
            }


            //Capturamos si pro_usuario han indicado en las preferencias si quieren abrir al hacer login.
            Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            bool abrirCuandoArranca = false;
            bool noAbrirCuandoArranca = false;

            // An empty setting counts as "true", so the app registers itself to start on login
            // unless the user chose "false"; any other value leaves the registry as it is.
            if (Properties.Settings.Default["usr_open_on_login"].ToString() != "")
            {
                string optionUsrSetting = Properties.Settings.Default["usr_open_on_login"].ToString();
                if (optionUsrSetting == "true")
                {
                    if (rkey.GetValue("Melrator") == null)
                          abrirCuandoArranca = true;
                }
                else if (optionUsrSetting == "false")
                {
                    if(rkey.GetValue("Melrator") != null)
                            noAbrirCuandoArranca = true;
                }
            }
            else
            {
                if (rkey.GetValue("Melrator") == null)
                    abrirCuandoArranca = true;
            }


            // The two flags never both end up true, so at most one registry change happens; for
            // example "false" with an existing entry deletes it, and the false argument to
            // DeleteValue avoids an exception if the value is already missing.
            if (abrirCuandoArranca)
                rkey.SetValue("Melrator", Application.ExecutablePath);

            if (noAbrirCuandoArranca)
                rkey.DeleteValue("Melrator", false);
            rkey.Close();




            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Menu menu = new Menu();
            // Run blocks until the Menu form closes; releasing the mutex afterwards lets a later
            // launch start.
            Application.Run(menu);
            menu.Hide();
            mutex.ReleaseMutex();
        }
    }
}
