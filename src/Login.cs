/*
 * Lets a user sign in. The login button checks that both boxes are filled, then sends the
 * credentials through RecogidaDatos on a thread-pool task and parses the reply as a JSON object. A
 * reply with both error and usr_hash present, and error not equal to "Si", is stored field by
 * field in the application settings; the form then hides and hands control to the Menu it was
 * given. Any other reply shows a message box. The errorText field is shared by the validation, the
 * request and its failure handler, and ShowAlert re-enables the login button. On construction the
 * form also fills in two settings on first run.
 */
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Configuration;

namespace AlriVia
{
    public class Login : Form
    {
        /// <summary>
        /// Localised strings are looked up with the culture current at each call, so texts follow
        /// whatever culture is active at that moment.
        /// </summary>
        private readonly ResourceManager lang = WinFromStrings.ResourceManager;
        /// <summary>
        /// Holds the message the next alert shows. CheckFields writes it on the UI thread and
        /// CheckLogin on a worker thread; the failure handler in CheckFields reads it.
        /// </summary>
        private string errorText = "Error";

        /// <summary>
        /// The form passed to the constructor; ChangeToInfoWindow calls it after a successful
        /// login.
        /// </summary>
        private readonly Menu menu;

        private IContainer components;
        private Label title;
        private TextBox userBox;
        private TextBox passBox;
        private Button loginButton;
        private Button regButton;
        private Button recPassButton;

        public Login(Menu menuOrigen)
        {
            InitializeComponent();

            // Set the form instance.
            this.menu = menuOrigen;
            

            // Both branches run SetTexts; the check only decides whether the call must be
            // marshalled to the thread that owns the form.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() =>
                {
                    this.SetTexts();
                }));
            }
            else
            {
                this.SetTexts();
            }

            // Runs on every construction, but acts only on settings that are still empty.
            ComprobarPreferencias();
        }

        /// <summary>
        /// Comprueba los campos del login
        /// </summary>
        private void CheckFields()
        {
            // Whitespace-only input counts as empty. The user check comes first, so with both
            // boxes empty only login_error_1 is shown.
            if (!string.IsNullOrWhiteSpace(this.userBox.Text))
            {
                if (!string.IsNullOrWhiteSpace(this.passBox.Text))
                {
                    // The texts are read here on the UI thread because the task below does not
                    // touch the controls directly.
                    var user = this.userBox.Text;
                    var pass = this.passBox.Text;

                    // Call as Task, this method will continue in CheckLogin(user, pass) in form of Task
                    _ = Task.Run(async () =>
                    {
                        // The task's result is discarded, so this catch is the only place an
                        // exception from CheckLogin is handled. Without it the failure would go
                        // unseen and the button would stay disabled.
                        try
                        {
                            await this.CheckLogin(user, pass);
                        }
                        catch (Exception)
                        {
                            // A reply that is not the service's JSON, or a failure that Conexion
                            // does not turn into one, shows the generic error text.
                            this.Invoke(new Action(() =>
                            {
                                this.ShowAlert(this.errorText);
                            }));
                        }
                    });
                }
                else
                {
                    this.errorText = this.lang.GetString("login_error_2", CultureInfo.CurrentCulture);
                    this.ShowAlert(this.errorText);
                    this.loginButton.Enabled = true;
                }
            }
            else
            {
                this.errorText = this.lang.GetString("login_error_1", CultureInfo.CurrentCulture);
                this.ShowAlert(this.errorText);
                this.loginButton.Enabled = true;
            }
        }

        /// <summary>
        /// Comprueba el login con los datos introducidos
        /// </summary>
        /// <param name="user">Usuario</param>
        /// <param name="pass">Contraseña</param>
        private async Task CheckLogin(string user, string pass)
        {
            var isError = true;
            // Set before the request so that, if Login or parsing throws, the catch in CheckFields
            // shows this text instead of the initial value or an earlier validation message.
            this.errorText = this.lang.GetString("login_error_3", CultureInfo.CurrentCulture);
            RecogidaDatos recogidaDatos = new RecogidaDatos();

            // Runs on the thread-pool thread started by CheckFields, so anything after it that
            // touches the form goes through Invoke.
            string json = await recogidaDatos.Login(user, pass);
            dynamic joLogin = JObject.Parse(json);

            // Both keys must be present. {"error":"No","usr_hash":"h"} counts as success,
            // {"error":"Si","error_txt":"X","usr_hash":"h"} shows X, and
            // {"error":"Si","error_txt":"X"} shows login_error_3.
            if (joLogin.error != null && joLogin.usr_hash != null)
            {
                // Only the exact string "Si" means failure; any other value of error, including an
                // empty one, is treated as success.
                if ((string)joLogin.error == "Si")
                {
                    this.errorText = joLogin.error_txt;
                }
                else
                {
                    // No error
                    isError = false;
                }
            }

            if (isError) // Display error
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new Action(() =>
                    {
                        this.ShowAlert(this.errorText);
                    }));
                }
                else
                {
                    this.ShowAlert(this.errorText);
                }
            }
            else // Save config and change to info form
            {
                // Load data into a new json
                this.SaveLoginData(json);
            }
        }

        /// <summary>
        /// Guarda los datos de la sesión en la configuración
        /// </summary>
        /// <param name="jsonString">Datos de la sesión</param>
        private void SaveLoginData(string jsonString)
        {
            // The reply is parsed a second time here because CheckLogin passes on only the raw
            // string.
            dynamic jo = JObject.Parse(jsonString);

            // Global login data
            try
            {
                // User
                string usr_hash = jo.usr_hash;

                // Milliseconds since the Unix epoch, written as a decimal string. The start and
                // last-work dates get the same value at login, and todaySeconds restarts at zero.
                string currentTimeStamp = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();

                this.SaveConfigValue("usr_hash", usr_hash);
                this.SaveConfigValue("todayStartDate", currentTimeStamp);
                this.SaveConfigValue("lastWorkDate", currentTimeStamp);
                this.SaveConfigValue("todaySeconds", "0");

                // A field the server omits leaves its previously stored value untouched.
                string valor;
                if (jo.usr_email != null)
                {
                    valor = jo.usr_email;
                    this.SaveConfigValue("email_usuario", valor);
                }

                if (jo.md5_usr_email != null)
                {
                    valor = jo.md5_usr_email;
                    this.SaveConfigValue("email_usuario_md5", valor);
                }

                if (jo.emp_nombre != null)
                {
                    valor = jo.emp_nombre;
                    this.SaveConfigValue("usuario_empresa_nombre", valor);
                }

                if (jo.emp_hash != null)
                {
                    valor = jo.emp_hash;
                    this.SaveConfigValue("usuario_empresa_hash", valor);
                }

                if (jo.emp_nombre_completo != null)
                {
                    valor = jo.emp_nombre_completo;
                    this.SaveConfigValue("usuario_empresa_nombre_completo", valor);
                }

                if (jo.usr_grupo != null)
                {
                    valor = jo.usr_grupo;
                    this.SaveConfigValue("usuario_grupo", valor);
                }

                if (jo.usr_vertarjeta != null)
                {
                    valor = jo.usr_vertarjeta;
                    this.SaveConfigValue("usuario_ver_tarjeta", valor);
                }

                if (jo.emp_vertarjeta != null)
                {
                    valor = jo.emp_vertarjeta;
                    this.SaveConfigValue("usuario_empresa_ver_tarjeta", valor);
                }
                
                // Change to info form
                if (this.InvokeRequired)
                {
                    this.Invoke(new Action(() =>
                    {
                        this.ChangeToInfoWindow();

                    }));
                }
                else
                {
                    this.ChangeToInfoWindow();
                }
            }
            catch (ConfigurationErrorsException)
            {
                // On this path no alert is shown and the form is not hidden.
                Console.WriteLine("Error writing app settings");
            }
        }

		/// <summary>
		/// Comprueba la existencia de variables en el archivo de settings que tengan que existir 
        /// y las crea si no existen
		/// </summary>
		private void ComprobarPreferencias()
        {
            // An empty string marks a setting that was never stored. Once it holds any value,
            // including "false", this block and the registry write are skipped.
            if (Properties.Settings.Default["usr_open_on_login"].ToString() == "")
            {
                SaveConfigValue("usr_open_on_login", "true");
                // Windows starts the programs listed under this current-user Run key at sign-in;
                // the value written is this executable's path.
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                rk.SetValue("Melrator", Application.ExecutablePath);
                rk.Close();
            }

            if (Properties.Settings.Default["usr_notifications"].ToString() == "")
            {
                SaveConfigValue("usr_notifications", "true");
            }
        }

        /// <summary>
        /// RECIBE UNA KEY Y UN VALUE Y LO GUARDA EN EL ARCHIVO SETTINGS
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void SaveConfigValue(string key, string value)
        {
            try
            {
                // The key must be a defined setting; otherwise the indexer throws
                // SettingsPropertyNotFoundException, which is handled below.
                Properties.Settings.Default[key] = value;
                // Saving after each value persists every key on its own. If a later write in
                // SaveLoginData fails, the earlier keys stay stored.
                Properties.Settings.Default.Save();
            }
            catch (System.Configuration.SettingsPropertyNotFoundException e)
            {
                MessageBox.Show(e.Message);
                Console.WriteLine("Error al guardar variable SaveConfigValue Login 1 " + e.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error al guardar variable SaveConfigValue Login 2 " + e.Message);
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Oculta el login y abre el menu
        /// </summary>
        private void ChangeToInfoWindow()
        {
            // The form is hidden rather than closed, so it stays alive while the menu takes over.
            this.Hide();

            this.menu.InitMenu(true);
        }

        /// <summary>
        /// Pone los textos en sus labels
        /// </summary>
        private void SetTexts()
        {
            // Only these two buttons get localised text; the title and login button keep the texts
            // set in InitializeComponent.
            this.regButton.Text = this.lang.GetString("login_register", CultureInfo.CurrentCulture);
            this.recPassButton.Text = this.lang.GetString("login_recover", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Muestra el error en un messagebox
        /// </summary>
        /// <param name="msg">Texto del error</param>
        private void ShowAlert(string msg)
        {
            // Every error path that reaches the user passes through here, which undoes the
            // disabling done in LoginButton_Click.
            loginButton.Enabled = true;
            _ = MessageBox.Show(msg, "", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Evento del botón de login
        /// </summary>
        private void LoginButton_Click(object sender, EventArgs e)
        {
            // Disabled first so a second click cannot start another request while one is running.
            // It is re-enabled through ShowAlert or the validation branches.
            loginButton.Enabled = false;
            this.CheckFields();
        }

        /// <summary>
        /// Evento del botón de registro
        /// </summary>
        private void RegButton_Click(object sender, EventArgs e)
        {
            // Opens the address with the system's default handler for web links.
            _ = System.Diagnostics.Process.Start("https://panel.timetracker.example/alta.php");
        }

        /// <summary>
        /// Evento del botón de recuperar contraseña
        /// </summary>
        private void RecPassButton_Click(object sender, EventArgs e)
        {
            _ = System.Diagnostics.Process.Start("https://panel.timetracker.example/recuperar.php");
        }

        protected override void Dispose(bool disposing)
        {
            // With disposing false, as from a finalizer, only the base class cleans up.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and positions the controls and wires the three button handlers; layout is
        /// suspended while the controls are added and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Login));
            this.title = new Label();
            this.userBox = new TextBox();
            this.passBox = new TextBox();
            this.loginButton = new Button();
            this.regButton = new Button();
            this.recPassButton = new Button();
            this.SuspendLayout();
            // 
            // title
            // 
            this.title.Font = new Font("Microsoft Sans Serif", 21.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.title.Location = new Point(170, 40);
            this.title.Name = "title";
            this.title.Size = new Size(260, 50);
            this.title.TabIndex = 0;
            this.title.Text = "MelraTor";
            this.title.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // userBox
            // 
            this.userBox.Location = new Point(220, 125);
            this.userBox.Name = "userBox";
            this.userBox.Size = new Size(160, 20);
            this.userBox.TabIndex = 1;
            // 
            // passBox
            // 
            this.passBox.Location = new Point(220, 170);
            this.passBox.Name = "passBox";
            this.passBox.PasswordChar = '*';
            this.passBox.Size = new Size(160, 20);
            this.passBox.TabIndex = 2;
            this.passBox.UseSystemPasswordChar = true;
            // 
            // loginButton
            // 
            this.loginButton.Location = new Point(240, 220);
            this.loginButton.Name = "loginButton";
            this.loginButton.Size = new Size(120, 25);
            this.loginButton.TabIndex = 3;
            this.loginButton.Text = "Login";
            this.loginButton.UseVisualStyleBackColor = true;
            this.loginButton.Click += new EventHandler(this.LoginButton_Click);
            // 
            // regButton
            // 
            this.regButton.Location = new Point(240, 260);
            this.regButton.Name = "regButton";
            this.regButton.Size = new Size(120, 25);
            this.regButton.TabIndex = 4;
            this.regButton.Text = "Registro";
            this.regButton.UseVisualStyleBackColor = true;
            this.regButton.Click += new EventHandler(this.RegButton_Click);
            // 
            // recPassButton
            // 
            this.recPassButton.Location = new Point(240, 300);
            this.recPassButton.Name = "recPassButton";
            this.recPassButton.Size = new Size(120, 25);
            this.recPassButton.TabIndex = 5;
            this.recPassButton.Text = "Recuperar Pass";
            this.recPassButton.UseVisualStyleBackColor = true;
            this.recPassButton.Click += new EventHandler(this.RecPassButton_Click);
            // 
            // Login
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(584, 361);
            this.Controls.Add(this.recPassButton);
            this.Controls.Add(this.regButton);
            this.Controls.Add(this.loginButton);
            this.Controls.Add(this.passBox);
            this.Controls.Add(this.userBox);
            this.Controls.Add(this.title);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MinimumSize = new Size(600, 400);
            this.Name = "Login";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Login de Usuario";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
