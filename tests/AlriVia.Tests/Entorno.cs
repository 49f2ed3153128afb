using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AlriVia.Properties;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

// The tests share the settings, the registry and the display, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AlriVia.Tests
{
    /// <summary>
    /// Each test starts from default settings, with the Run key present as on Windows, and ends
    /// with every window closed and the tray menu's timers and hooks stopped.
    /// </summary>
    public abstract class Prueba : IDisposable
    {
        public const string RUN_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
        private const BindingFlags PRIVADO = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

        protected Menu menu;
        protected Servicio servicio;

        /// <summary>
        /// Now in Unix seconds, as pauses and project intervals are stamped.
        /// </summary>
        protected static long Ahora
        {
            get { return DateTimeOffset.Now.ToUnixTimeSeconds(); }
        }

        protected Prueba()
        {
            // Under Mono, Reset keeps the values stored by an earlier run, so each is emptied here.
            foreach (SettingsProperty propiedad in Settings.Default.Properties)
            {
                if (propiedad.PropertyType == typeof(string))
                {
                    Settings.Default[propiedad.Name] = "";
                }
            }
            Settings.Default.UpgradeRequired = false;
            Settings.Default.usr_notifications = "false";
            Settings.Default.Save();
            // Unless a test starts the service stand-in, the service cannot be reached.
            Settings.Default["url_servicio"] = "http://127.0.0.1:1/app/servicio.php";
            Registry.CurrentUser.CreateSubKey(RUN_KEY).DeleteValue("Melrator", false);
        }

        /// <summary>
        /// The tray menu as the program has it once Application.Run shows it (and its Load hides it
        /// again): with its window handle, so the service's replies reach it through Invoke, and
        /// among the open forms, through which the popups are made on its thread.
        /// </summary>
        protected Menu AbrirMenu()
        {
            this.menu = new Menu();
            this.menu.Show();
            return this.menu;
        }

        /// <summary>
        /// Settings of a user logged in earlier today: the tray menu then starts tracking.
        /// </summary>
        protected static void SesionIniciada(long segundos = 0)
        {
            Settings.Default.usr_hash = "u7f3a9b1";
            Settings.Default.todaySeconds = segundos.ToString();
            Settings.Default.todayStartDate = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();
            Settings.Default.Save();
        }

        public void Dispose()
        {
            // The service goes first, so no reply arrives after the test; what is already on its
            // way is let through before the next test resets the settings.
            this.servicio?.Dispose();
            if (this.menu != null)
            {
                foreach (string hook in new[] { "globalKeyboardHook", "globalMouseHook" })
                {
                    (Campo(this.menu, hook) as IDisposable)?.Dispose();
                }
                Llamar(this.menu, "SalirItem_Click", this.menu, EventArgs.Empty);
            }
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form.InvokeRequired)
                {
                    form.BeginInvoke(new Action(form.Dispose));
                }
                else
                {
                    form.Dispose();
                }
            }
            Bombear(500);
        }

        public static object Campo(object objeto, string nombre)
        {
            return objeto.GetType().GetField(nombre, PRIVADO).GetValue(objeto);
        }

        public static void Fijar(object objeto, string nombre, object valor)
        {
            objeto.GetType().GetField(nombre, PRIVADO).SetValue(objeto, valor);
        }

        public static object Llamar(object objeto, string metodo, params object[] args)
        {
            Type tipo = objeto as Type ?? objeto.GetType();
            MethodInfo info = tipo.GetMethods(PRIVADO).Single(m => m.Name == metodo && m.GetParameters().Length == args.Length);
            try
            {
                return info.Invoke(objeto is Type ? null : objeto, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Pumps this thread's messages, as the program's message loop does, until the condition holds.
        /// </summary>
        public static void Esperar(Func<bool> condicion, int segundos = 15)
        {
            DateTime limite = DateTime.Now.AddSeconds(segundos);
            while (!condicion())
            {
                if (DateTime.Now > limite)
                {
                    throw new TimeoutException("La condición no se cumplió en " + segundos + " s");
                }
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Pumps this thread's messages for the given time, as the program's message loop does.
        /// </summary>
        public static void Bombear(int milisegundos)
        {
            DateTime fin = DateTime.Now.AddMilliseconds(milisegundos);
            Esperar(() => DateTime.Now > fin);
        }

        public static T Abierta<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && !f.IsDisposed && !f.InvokeRequired);
        }

        /// <summary>
        /// Runs the action and returns the text of the message box it shows, after closing it.
        /// </summary>
        public static string Mensaje(Action accion)
        {
            string texto = null;
            using (System.Windows.Forms.Timer temporizador = new System.Windows.Forms.Timer { Interval = 50 })
            {
                temporizador.Tick += (sender, e) =>
                {
                    Form caja = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (caja != null && texto == null)
                    {
                        texto = (string)Campo(caja, "msgbox_text");
                        caja.Close();
                    }
                };
                temporizador.Start();
                accion();
                Esperar(() => texto != null);
            }
            return texto;
        }
    }

    /// <summary>
    /// The service stand-in of stubs/TimeService on a free port of 127.0.0.1, on a copy of its
    /// seed data, with the program's address setting pointed at it.
    /// </summary>
    public sealed class Servicio : IDisposable
    {
        private readonly Process proceso;
        public readonly string Datos = Path.GetTempFileName();

        public Servicio(Action<JObject> preparar = null)
        {
            string carpeta = AppDomain.CurrentDomain.BaseDirectory;
            JObject datos = JObject.Parse(File.ReadAllText(Path.Combine(carpeta, "seed.json")));
            preparar?.Invoke(datos);
            File.WriteAllText(this.Datos, datos.ToString());

            int puerto = PuertoLibre();
            this.proceso = Process.Start(new ProcessStartInfo("mono", "TimeService.exe " + puerto + " \"" + this.Datos + "\"") { UseShellExecute = false, WorkingDirectory = carpeta, RedirectStandardOutput = true });
            Prueba.Esperar(() => this.Escucha(puerto));
            Settings.Default["url_servicio"] = "http://127.0.0.1:" + puerto + "/app/servicio.php";
        }

        public static int PuertoLibre()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            return puerto;
        }

        public JObject Leer()
        {
            return JObject.Parse(File.ReadAllText(this.Datos));
        }

        public JObject Dia(string usrHash = "u7f3a9b1")
        {
            return (JObject)this.Leer()["dias"][usrHash]?[DateTime.Now.ToString("d-M-yyyy")];
        }

        private bool Escucha(int puerto)
        {
            try
            {
                new TcpClient("127.0.0.1", puerto).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            this.proceso.Kill();
            File.Delete(this.Datos);
        }
    }
}
