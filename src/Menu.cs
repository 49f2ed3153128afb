/*
 * Runs a hidden form whose notify icon and context menu track how many seconds the signed-in user
 * works each day. Global low-level keyboard and mouse hooks only stamp the time of the last input.
 * A 10-second timer compares that stamp with a five-minute limit to either move the last work
 * moment forward or open a pause, a 1-second timer advances and shows the day's counter, and a
 * 60-second timer posts today's data. All state is kept as strings in Settings.Default, with
 * today's entry stored as JSON keyed by the local date, and server replies can overwrite the
 * counter, start time, project menu and pauses. InitMenu must follow InitializeComponent; without
 * a stored usr_hash it shows the login window instead of starting the timers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Net.Http;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AlriVia.Properties;
using Newtonsoft.Json.Linq;
using NetSparkle;
using NetSparkle.Enums;

namespace AlriVia
{
    /// <summary>
    /// The form itself never stays visible; the notify icon and its menu are the interface, and the
    /// info, idle-time and preferences windows opened from here share one remembered position and
    /// size.
    /// </summary>
    public class Menu : Form
    {
        /// <summary>
        /// Geometry of whichever child window was last moved or resized; while top or left is still
        /// zero, new windows keep their default placement.
        /// </summary>
        private int windowTop;
        private int windowLeft;
        private int windowWidth;
        private int windowHeight;
        /// <summary>
        /// Seconds worked today. It grows by one per tick of timerHorasMenuItem while not paused,
        /// drops by 300 when a pause is backdated, and is replaced by values from server replies.
        /// </summary>
        private long todaySeconds;
        /// <summary>
        /// Unix milliseconds of the last moment counted as work: moved to now on each active main
        /// tick, or back to the last input when a pause opens.
        /// </summary>
        private long lastWorkDate;
        /// <summary>
        /// Unix milliseconds when today's tracking began; ComprobarNuevoDia compares its local date
        /// with today to detect a day change.
        /// </summary>
        private long todayStartDate;
        /// <summary>
        /// Unix milliseconds of the latest keyboard or mouse message seen by either hook.
        /// </summary>
        private long tiempoUltimaActividad;
        /// <summary>
        /// 300000 ms is five minutes, the same span as the 5 * 60 seconds AnadirParada removes and
        /// the 300 seconds ProcesarParadas checks.
        /// </summary>
        private const int TIEMPO_INACTIVIDAD = 300000;
        /// <summary>
        /// Every 10 seconds the main timer checks for a new day and for inactivity.
        /// </summary>
        private const int TIMER_PRINCIPAL_INTERVAL = 10000;
        /// <summary>
        /// Every 60 seconds today's data is posted.
        /// </summary>
        private const int TIMER_SINCRONIZAR_INTERVAL = 60000;
        /// <summary>
        /// Every second the counter and its menu text are refreshed.
        /// </summary>
        private const int TIMER_CRONO_INTERVAL = 1000;
        /// <summary>
        /// Root projects from the last reply, with children held by each Proyecto.
        /// </summary>
        private List<Proyecto> listProyectos;
        /// <summary>
        /// Project whose Id matched proyectoActualId; it is only assigned on a match and never
        /// reset to null here.
        /// </summary>
        private Proyecto proSelected;
        private readonly ResourceManager lang;
        /// <summary>
        /// Map from a date string to that day's data; ActualizarClienteServidor trims it to today's
        /// key before saving and posting.
        /// </summary>
        private Dictionary<string, object> diccionarioTiempoTotal;
        /// <summary>
        /// Created in InitMenu and disposed and set to null in LogOut.
        /// </summary>
        private GlobalHook globalKeyboardHook;
        private GlobalHook globalMouseHook;
        /// <summary>
        /// Created only when esParaMicrosoftStore is false, the same condition under which
        /// UpdatesItem_Click uses it.
        /// </summary>
        private Sparkle sparkle;
        private InfoWindow info;
        private TiempoInactivo ti;
        private Preferencias pref;
        private Login login;
        /// <summary>
        /// These three flags are set when the matching window opens and cleared by its FormClosed
        /// handler, which lets CloseAllForms and the open methods avoid closing a closed window or
        /// opening a second one.
        /// </summary>
        private bool tiempoInactivoOpen;
        private bool infoOpen;
        private bool prefOpen;
        /// <summary>
        /// False means the project submenu must be rebuilt from listProyectos the next time a
        /// selection is shown.
        /// </summary>
        private bool menuProyectosGenerado;
        /// <summary>
        /// JSON text of the project list the submenu was built from, compared with each new reply.
        /// </summary>
        private string proyectosGenerados;
        /// <summary>
        /// True from the moment AnadirParada opens a pause until a main tick sees input again.
        /// While true, the counter stops, syncing is skipped and ProcesarParadas does nothing.
        /// </summary>
        private bool estaEnParada;
        /// <summary>
        /// Keeps the Tick handlers from being attached a second time when InicializarTimers runs
        /// again after a new login.
        /// </summary>
        private bool timersInicializados;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem abrirItem;
        private System.Windows.Forms.ToolStripMenuItem proyectosItem;
        private System.Windows.Forms.ToolStripMenuItem webItem;
        private System.Windows.Forms.ToolStripMenuItem lowItem;
        private System.Windows.Forms.ToolStripMenuItem panelItem;
        private System.Windows.Forms.ToolStripMenuItem tarjetaItem;
        private System.Windows.Forms.ToolStripMenuItem logoutItem;
        private System.Windows.Forms.ToolStripMenuItem preferenciasItem;
        private System.Windows.Forms.ToolStripMenuItem updatesItem;
        private System.Windows.Forms.ToolStripMenuItem aboutItem;
        private System.Windows.Forms.ToolStripMenuItem salirItem;
        private System.Windows.Forms.ToolStripMenuItem horasTrabajadasToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        /// <summary>
        /// Chooses between the built-in updater and a plain message box in the constructor and
        /// UpdatesItem_Click.
        /// </summary>
        private readonly bool esParaMicrosoftStore = true;
        /// <summary>
        /// Id of the running project as text, set from an open entry in a server reply or from a
        /// menu click.
        /// </summary>
        private string proyectoActualId = "0";
        private string proyectoActualText = "";
        /// <summary>
        /// Local date in "d-M-yyyy" form, day and month without leading zeros; it is the key of
        /// today's entry in diccionarioTiempoTotal.
        /// </summary>
        private string today = "";
        /// <summary>
        /// Windows Forms timers raise Tick on the UI thread, so the handlers below share the fields
        /// with the menu handlers without locking.
        /// </summary>
        private readonly System.Windows.Forms.Timer timerPrincipal = new System.Windows.Forms.Timer();
        private readonly System.Windows.Forms.Timer timerSincronizar = new System.Windows.Forms.Timer();
        private readonly System.Windows.Forms.Timer timerHorasMenuItem = new System.Windows.Forms.Timer();
        private readonly ManejoTiempo timeFunctions = new ManejoTiempo();
        private readonly RecogidaDatos recogidaDatos = new RecogidaDatos();

        /// <summary>
        /// Builds the menu, then hands over to InitMenu(false), which either resumes tracking for a
        /// stored user or shows the login window.
        /// </summary>
        public Menu()
        {
            // Must run first, since setWebItems and SetMenuTexts write to the menu items it
            // creates.
            InitializeComponent();
            this.lang = WinFromStrings.ResourceManager;
            if (!esParaMicrosoftStore)
            {
                this.InitNetSparkle();
            }
            // Starts minimized so the empty host form doesn't appear before Menu_Load hides it.
            WindowState = FormWindowState.Minimized;
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    webItem.DropDownItems.AddRange(this.setWebItems());
                }));
                Invoke(new Action(() =>
                {
                    this.SetMenuTexts();
                }));
            }
            else
            {
                // The web submenu reflects the settings stored when the form is created: the card
                // entries depend on usr_hash and the card flags at this moment.
                webItem.DropDownItems.AddRange(this.setWebItems());
                this.SetMenuTexts();
            }
            // False here means no info window is opened on startup; only a completed login passes
            // true.
            this.InitMenu(false);
        }

        /// <summary>
        /// Starts a session when usr_hash is set: installs the hooks, starts the timers, restores
        /// or resets the day's counters and syncs once. With fromLogin true it also opens the info
        /// window and enables the logout entry.
        /// </summary>
        public void InitMenu(bool fromLogin)
        {
            // An empty usr_hash means no user is signed in, which sends control to the else branch
            // and the login window.
            if (Settings.Default["usr_hash"].ToString() != "")
            {
                // Each hook is global; any defined keyboard or mouse message only refreshes
                // tiempoUltimaActividad through the two handlers.
                this.globalKeyboardHook = new GlobalHook(GlobalHook.KEYBOARD_TYPE);
                this.globalKeyboardHook.KeyboardPressed += Keyboard_Pressed;

                this.globalMouseHook = new GlobalHook(GlobalHook.MOUSE_TYPE);
                this.globalMouseHook.MouseMove += Mouse_Action;

                // today must be set before the stored entry is read and written, because every
                // per-day key uses it.
                this.today = DateTime.Now.ToString("d-M-yyyy");
                // Without this the stamp would start at zero, so the first main tick would see now
                // - 0 ≥ 300000 and open a pause at once.
                this.tiempoUltimaActividad = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                this.proyectoActualText = lang.GetString("menu_project", System.Globalization.CultureInfo.CurrentCulture);

                this.InicializarTimers();

                // Both stored values are needed to resume; after a logout RemoveUserSettings has
                // emptied them, so a new day begins instead. A non-numeric stored value makes
                // long.Parse throw here.
                if (Settings.Default["todaySeconds"].ToString() != "" && Settings.Default["todayStartDate"].ToString() != "")
                {
                    string segundosString = Settings.Default["todaySeconds"].ToString();

                    this.todaySeconds = long.Parse(segundosString);

                    string fechaInicioString = Settings.Default["todayStartDate"].ToString();
                    this.todayStartDate = long.Parse(fechaInicioString);

                    // On the same day the counter resumes from the stored seconds and the work
                    // moment restarts at now, so time while the program wasn't running is not
                    // added.
                    if (!this.ComprobarNuevoDia())
                    {
                        this.lastWorkDate = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    }
                }
                else
                {
                    // No stored counters: start today from zero, ask the server for the day's data
                    // and show the new-day notice.
                    this.ComenzarNuevoDia();
                }
                // Writes the counters into today's entry before the first sync so the posted
                // dictionary holds them.
                this.ActualizarDiccionarioTiempoTotal();

                // Syncs at once rather than waiting for the first 60-second tick.
                this.ActualizarClienteServidor();

                if (fromLogin)
                {
                    if (InvokeRequired)
                    {
                        Invoke(new Action(() =>
                        {
                            this.AbrirInfo();
                        }));
                        Invoke(new Action(() =>
                        {
                            this.SetLogItem(true);
                        }));
                        Invoke(new Action(() =>
                        {
                            this.SetAbrirItem(!fromLogin);
                        }));
                    }
                    else
                    {
                        this.AbrirInfo();
                        this.SetLogItem(true);
                        // !fromLogin is false on this branch, so the open entry stays disabled
                        // while the info window is up.
                        this.SetAbrirItem(!fromLogin);
                    }
                }
            }
            else
            {
                if (InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        this.OpenLogin();
                    }));
                    Invoke(new Action(() =>
                    {
                        this.SetAbrirItem(false);
                    }));
                }
                else
                {
                    // Without a user nothing is tracked: no hooks or timers are started and only
                    // the login window is shown.
                    this.OpenLogin();
                    this.SetAbrirItem(false);
                }
            }
        }

        /// <summary>
        /// Creates the updater from its appcast address and the form icon, and has it check once
        /// the application first goes idle.
        /// </summary>
        private void InitNetSparkle()
        {
            this.sparkle = new Sparkle("https://panel.timekeeper.example/apps/appcastwin.xml", this.Icon, SecurityMode.Unsafe);
            this.sparkle.CheckOnFirstApplicationIdle();
        }

        /// <summary>
        /// Skipped entirely while paused. It keeps only today's entry in the stored dictionary,
        /// saves it, then posts it in the background. The reply is applied later on this thread.
        /// </summary>
        private void ActualizarClienteServidor()
        {
            if (!this.estaEnParada)
            {
                // Reloads from storage rather than trusting the field, so entries written through
                // ManejoTiempo, such as pauses and project intervals, are included.
                this.diccionarioTiempoTotal = this.timeFunctions.CargarDiccionarioTotal();
                // Keys are collected first and removed afterwards, because a Dictionary can't be
                // changed while foreach enumerates it. With entries for yesterday and today, only
                // yesterday's key is collected.
                ArrayList removeThese = new ArrayList();

                foreach (KeyValuePair<string, object> todayData in this.diccionarioTiempoTotal)
                {
                    if (todayData.Key != this.today)
                    {
                        removeThese.Add(todayData.Key);
                    }
                }
                if (removeThese.Count > 0)
                {
                    this.diccionarioTiempoTotal = this.timeFunctions.RemoveObjectByKey(this.diccionarioTiempoTotal, removeThese);
                }

                // The same JSON text is stored and posted, so the server receives exactly what is
                // saved.
                string diccionarioTiempoTotalString = Newtonsoft.Json.JsonConvert.SerializeObject(this.diccionarioTiempoTotal);
                this.SaveConfigValue("diccionarioTiempoTotal", diccionarioTiempoTotalString);

                if (Settings.Default["usr_hash"].ToString() != "")
                {
                    // The hash is read here, before the call, so the background call uses the
                    // value current at this moment.
                    string usrHash = Settings.Default["usr_hash"].ToString();
                    // The task is not awaited: this method returns at the first await inside, and
                    // the reply is handled whenever the request finishes.
                    _ = this.SincronizarClienteServidor(usrHash, diccionarioTiempoTotalString);

                }
            }
        }

        /// <summary>
        /// The request runs on a thread-pool thread; the reply is applied on the caller's thread,
        /// the UI thread, where the timers also change the pauses, settings and counter. Only an
        /// explicit "error": "No" counts as success. A missing key is treated as an error and
        /// nothing from the reply is applied.
        /// </summary>
        private async Task SincronizarClienteServidor(string usrHash, string diccionarioTiempoTotalString)
        {
            // The blocking request runs on the thread pool so the tray menu and timers keep
            // responding meanwhile.
            string result = await Task.Run(() => this.recogidaDatos.SincronizarClienteServidor(usrHash, diccionarioTiempoTotalString));
            Dictionary<string, object> resultTotal = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(result);

            string hasError = "Si";
            if (resultTotal.ContainsKey("error"))
            {
                hasError = resultTotal["error"].ToString();
            }

            if (hasError == "No")
            {
                if (resultTotal.ContainsKey("actividades"))
                {
                    // The "actividades" value is a parsed JSON structure, so it is turned back
                    // into JSON text because the setting stores strings.
                    string actividadesString = Newtonsoft.Json.JsonConvert.SerializeObject(resultTotal["actividades"]);
                    this.SaveConfigValue("actividades", actividadesString);
                }
                // After the await the method normally resumes on the UI thread and the direct call
                // runs; the Invoke branch covers a continuation on another thread.
                if (InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        // ActualizarProyectos parses the whole reply again and may set
                        // todaySeconds from segundosTotalesDia; the check below runs afterwards,
                        // so segundosNuevoValor wins when "actualizarSegundos" is "Si".
                        this.ActualizarProyectos(result);
                    }));
                }
                else
                {
                    this.ActualizarProyectos(result);
                }

                if (resultTotal.ContainsKey("actualizarSegundos") && resultTotal.ContainsKey("segundosNuevoValor"))
                {
                    string actualizarSegundos = resultTotal["actualizarSegundos"].ToString();
                    // The server uses the strings "Si" and "No" as yes and no.
                    if (actualizarSegundos == "Si")
                    {
                        string segundosNuevoValorString = resultTotal["segundosNuevoValor"].ToString();
                        this.todaySeconds = long.Parse(segundosNuevoValorString);
                    }
                }

                // Reached only after a reply with "error": "No", and before the reply's pauses are
                // applied below.
                this.timeFunctions.BorrarParadasProcesadasHoy();
                this.timeFunctions.BorrarProyectosProcesadosHoy();

                if (resultTotal.ContainsKey("notificacion"))
                {
                    string notificacion = resultTotal["notificacion"].ToString();
                    if (notificacion == "Si" && resultTotal.ContainsKey("notificacion_titulo") && resultTotal.ContainsKey("notificacion_descripcion"))
                    {
                        // Convert.ToString gives an empty string for a null value instead of
                        // throwing.
                        this.ShowNotification(Convert.ToString(resultTotal["notificacion_titulo"]), Convert.ToString(resultTotal["notificacion_descripcion"]));
                    }
                }

                // Pauses are applied last, so any sync ProcesarParadas starts posts the counter
                // and projects already updated above.
                this.ProcesarParadas(resultTotal);
            }

        }

        /// <summary>
        /// Called from the main tick when input resumes after a pause. That tick clears
        /// estaEnParada right after starting this call without awaiting it, and ProcesarParadas
        /// does nothing while the flag is true, so the reply takes effect only when handled after
        /// that point.
        /// </summary>
        private async Task ObtenerParadasDia(string usrHash)
        {
            string result = await this.recogidaDatos.ObtenerParadasDia(usrHash);
            Dictionary<string, object> resultTotal = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(result);

            string hasError = "Si";
            if (resultTotal.ContainsKey("error"))
            {
                hasError = resultTotal["error"].ToString();
            }

            if (hasError == "No")
            {
                this.ProcesarParadas(resultTotal);
            }
        }

        /// <summary>
        /// The reply is applied on the caller's thread. Only "error": "No" applies the reply. Any
        /// other reply shows the new-day notice unless paused.
        /// </summary>
        private async Task ObtenerDatosDia(string usrHash)
        {
            // Asks for the date held in today when the call starts, which after ComenzarNuevoDia
            // is the new day.
            string result = await this.recogidaDatos.ObtenerDatosDia(usrHash, this.today);
            JObject resultTotal = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(result);

            string hasError = "Si";
            // The JObject indexer returns null for a missing key, so presence is tested with !=
            // null instead of ContainsKey.
            if (resultTotal["error"] != null)
            {
                hasError = resultTotal["error"].ToString();
            }
            if (hasError == "No")
            {
                // Both keys must be present, though only the timestamp is read.
                if (resultTotal["usr_hor_inicio"] != null && resultTotal["usr_hor_inicio_timestamp"] != null)
                {
                    string timestampInicio = resultTotal["usr_hor_inicio_timestamp"].ToString();
                    // The server timestamp is in Unix milliseconds, like todayStartDate.
                    this.todayStartDate = long.Parse(timestampInicio);
                    // Persisted so that a restart on the same day resumes from the server's start
                    // time.
                    this.SaveConfigValue("todayStartDate", this.todayStartDate.ToString());
                }

                if (InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        this.ActualizarProyectos(result);
                    }));
                }
                else
                {
                    this.ActualizarProyectos(result);
                }


                // Saved after ActualizarProyectos has run on the same reply.
                if (resultTotal["actividades"] != null)
                {
                    string actividades = Newtonsoft.Json.JsonConvert.SerializeObject(resultTotal["actividades"]);
                    this.SaveConfigValue("actividades", actividades);
                }
            }
            else if (!this.estaEnParada)
            {

                // Title carries the date key and the detail the current local time, both appended
                // to localized strings.
                string titulo = lang.GetString("notif_new_day_titulo", System.Globalization.CultureInfo.CurrentCulture) + " " + this.today;
                string msg = lang.GetString("notif_new_day_detail", System.Globalization.CultureInfo.CurrentCulture) + " " + DateTime.Now.ToString("HH:mm:ss");

                this.ShowNotification(titulo, msg);
            }
        }

        /// <summary>
        /// Makes today's local pauses match the open pauses the server reports, and does nothing
        /// while paused. An open pause with an activity id is recreated and closed with that
        /// activity; one without an id is recreated, then either left for the idle-time window when
        /// it is at least 300 seconds old, or closed at once.
        /// </summary>
        private void ProcesarParadas(Dictionary<string, object> resultTotal)
        {
            if (!this.estaEnParada)
            {
                // Today's local pauses are cleared before the server's list is applied, even if
                // that list turns out to be empty.
                this.timeFunctions.BorrarParadasHoy();

                // The && chain stops at a missing key, so int.Parse only runs when both keys
                // exist; a count of 0 leaves the local pauses cleared.
                if (resultTotal.ContainsKey("contadorParadasHoy") && resultTotal.ContainsKey("paradasHoy") && int.Parse(resultTotal["contadorParadasHoy"].ToString()) != 0)
                {

                    // The round trip through JSON turns the parsed value into a plain string-keyed
                    // dictionary that can be enumerated.
                    string paradasHoyString = Newtonsoft.Json.JsonConvert.SerializeObject(resultTotal["paradasHoy"]);
                    if (paradasHoyString != null && paradasHoyString.Length > 0)
                    {
                        Dictionary<string, object> paradasHoyTemp = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(paradasHoyString);

                        foreach (KeyValuePair<string, object> dictParadas in paradasHoyTemp)
                        {
                            // Each pause is re-read as a string map so its fields can be looked up
                            // and parsed as text.
                            Dictionary<string, string> parada = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(Newtonsoft.Json.JsonConvert.SerializeObject(paradasHoyTemp[dictParadas.Key]));
                            // A pause with no end date is still open; closed pauses are skipped.
                            if (!parada.ContainsKey("usr_par_fecha_fin"))
                            {
                                // The start is in Unix seconds, as the comparison with
                                // milliseconds / 1000 below shows.
                                long inicioParada = long.Parse(parada["usr_par_fecha_ini"]);
                                if (parada.ContainsKey("usr_par_act_id"))
                                {
                                    // With an activity id already set on the server, the pause is
                                    // recreated and closed with that activity in one step.
                                    this.timeFunctions.CrearCerrarParada(inicioParada.ToString(), int.Parse(parada["usr_par_act_id"]));
                                    // Each handled pause starts a new request, whose reply passes
                                    // through ProcesarParadas again.
                                    this.ActualizarClienteServidor();
                                }
                                else
                                {
                                    // The open pause is recreated locally with 0 as its second
                                    // argument.
                                    this.timeFunctions.CrearParada(inicioParada, 0);
                                    // The pause's age in seconds decides the path. Started at
                                    // second 1000 and now at 1400: 400 ≥ 300 opens the idle-time
                                    // window; now at 1200: 200 < 300 closes it here.
                                    if ((DateTimeOffset.Now.ToUnixTimeMilliseconds() / 1000) - inicioParada >= 300)
                                    {
                                        if (InvokeRequired)
                                        {
                                            Invoke(new Action(() =>
                                            {
                                                this.AbrirVentanaTiempoInactivo();
                                            }));
                                        }
                                        else
                                        {
                                            this.AbrirVentanaTiempoInactivo();
                                        }
                                    }
                                    else
                                    {
                                        // A short pause is closed at once with 2 as its second
                                        // argument and posted.
                                        this.timeFunctions.CerrarParada(inicioParada.ToString(), 2);
                                        this.ActualizarClienteServidor();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets today to start now with zero seconds and stores all three values. With a
        /// signed-in user it then asks the server for the day's data and shows the new-day notice;
        /// otherwise it logs out.
        /// </summary>
        private void ComenzarNuevoDia()
        {
            this.todayStartDate = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            this.lastWorkDate = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            // Zero so the menu counts from 00:00:00 until a reply supplies the day's real total.
            this.todaySeconds = 0;

            this.SaveConfigValue("todayStartDate", this.todayStartDate.ToString());
            this.SaveConfigValue("lastWorkDate", this.lastWorkDate.ToString());
            this.SaveConfigValue("todaySeconds", this.todaySeconds.ToString());

            if (Settings.Default["usr_hash"].ToString() != "")
            {
                string usrHash = Settings.Default["usr_hash"].ToString();
                // ObtenerDatosDia may replace todayStartDate and the project state once the
                // server answers.
                _ = this.ObtenerDatosDia(usrHash);

                string titulo = lang.GetString("notif_new_day_titulo", System.Globalization.CultureInfo.CurrentCulture) + " " + this.today;
                string msg = lang.GetString("notif_new_day_detail", System.Globalization.CultureInfo.CurrentCulture) + " " + DateTime.Now.ToString("HH:mm:ss");
                this.ShowNotification(titulo, msg);
            }
            else
            {
                // Without a stored user the session is ended and the login window shown.
                this.LogOut();
            }
        }

        /// <summary>
        /// Merges the current counters into today's entry, keeping any other keys already stored
        /// there, such as the pause and project maps, then saves the whole map.
        /// </summary>
        private void ActualizarDiccionarioTiempoTotal()
        {
            this.diccionarioTiempoTotal = this.timeFunctions.CargarDiccionarioTotal();

            Dictionary<string, object> diaTiempos = new Dictionary<string, object>();


            // If reading today's entry fails, the error is only printed and diaTiempos stays
            // empty, so the entry is rebuilt with the counters alone.
            try
            {
                if (diccionarioTiempoTotal.ContainsKey(this.today))
                {

                    // Serializing and parsing again turns whatever type the stored value came back
                    // as into a plain dictionary.
                    string savedDiaString = Newtonsoft.Json.JsonConvert.SerializeObject(diccionarioTiempoTotal[this.today]);
                    if (savedDiaString != null && savedDiaString.Length > 0)
                    {
                        diaTiempos = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(savedDiaString);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error al guardar variable ActualizarDiccionarioTiempoTotal Menu " + e.Message);
            }

            // The timestamp keys hold seconds and the others milliseconds; integer division
            // truncates, so 90500 ms gives "90".
            long todayStartDateTimestamp = this.todayStartDate / 1000;
            long lastWorkDateTimestamp = this.lastWorkDate / 1000;


            diaTiempos["todaySeconds"] = this.todaySeconds.ToString();
            diaTiempos["todayStartDateTimestamp"] = todayStartDateTimestamp.ToString();
            diaTiempos["todayStartDate"] = this.todayStartDate.ToString();
            diaTiempos["lastWorkDateTimestamp"] = lastWorkDateTimestamp.ToString();
            diaTiempos["lastWorkDate"] = this.lastWorkDate.ToString();
            // Uses the same date key that ActualizarClienteServidor keeps when it trims the map.
            diccionarioTiempoTotal[today] = diaTiempos;
            string diccionarioTiempoTotalString = Newtonsoft.Json.JsonConvert.SerializeObject(this.diccionarioTiempoTotal);
            this.SaveConfigValue("diccionarioTiempoTotal", diccionarioTiempoTotalString);
        }

        /// <summary>
        /// Opens a pause: records its start in today's diccionarioParadasDiarias, keyed by its
        /// start second, saves and posts it, then sets estaEnParada. The main timer passes retraso
        /// as true.
        /// </summary>
        private void AnadirParada(bool retraso)
        {
            // Without backdating, the pause would start at the last work moment.
            long lastTimestampBef = this.lastWorkDate;

            Dictionary<string, object> diaTiempos = this.timeFunctions.ObtenerDiccionarioDiaTotal();

            Dictionary<string, object> diccionarioParadasDiarias = new Dictionary<string, object>();
            Dictionary<string, string> diccionarioParadaDiaria = new Dictionary<string, string>();

            if (diaTiempos.ContainsKey("diccionarioParadasDiarias"))
            {
                string paradasDiarias = Newtonsoft.Json.JsonConvert.SerializeObject(diaTiempos["diccionarioParadasDiarias"]);
                if (paradasDiarias != null && paradasDiarias.Length > 0)
                {
                    diccionarioParadasDiarias = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(paradasDiarias);
                }
            }

            diccionarioParadaDiaria["contieneRetraso"] = "No";
            if (retraso)
            {
                // Backdating moves the pause start to the last input and takes back 5 * 60
                // seconds, the length of TIEMPO_INACTIVIDAD, which the 1-second timer counted
                // while waiting for it to expire.
                lastTimestampBef = this.tiempoUltimaActividad;
                this.todaySeconds -= 5 * 60;
                this.lastWorkDate = lastTimestampBef;

                long lastWorkDateTimestamp = this.lastWorkDate / 1000;

                diaTiempos["todaySeconds"] = this.todaySeconds.ToString();
                diaTiempos["lastWorkDateTimestamp"] = lastWorkDateTimestamp.ToString();
                diaTiempos["lastWorkDate"] = this.lastWorkDate.ToString();

                // The reduced counter and earlier work moment are also stored apart from the day
                // entry, where InitMenu reads them on restart.
                this.SaveConfigValue("todaySeconds", this.todaySeconds.ToString());
                this.SaveConfigValue("lastWorkDate", this.lastWorkDate.ToString());

                // "Si" marks a pause whose start was moved back to the last input.
                diccionarioParadaDiaria["contieneRetraso"] = "Si";
            }

            // The key is the start in whole seconds, so a second pause starting in the same second
            // replaces the first entry.
            long lastWorkDateTimestampBef = lastTimestampBef / 1000;
            diccionarioParadaDiaria["lastWorkDateTimestamp"] = lastWorkDateTimestampBef.ToString();
            diccionarioParadasDiarias[lastWorkDateTimestampBef.ToString()] = diccionarioParadaDiaria;
            diaTiempos["diccionarioParadasDiarias"] = diccionarioParadasDiarias;

            // The day entry is written through ManejoTiempo, which ActualizarClienteServidor
            // reloads before posting.
            this.timeFunctions.GuardarDiccionarioDiaTotal(diaTiempos);
            this.ActualizarClienteServidor();
            // The flag is set after the sync call because ActualizarClienteServidor does nothing
            // while paused; set earlier, the new pause would not be posted until input resumed.
            this.estaEnParada = true;
        }

        /// <summary>
        /// Opens the panel in the default browser. An empty key, or a key whose setting is empty,
        /// opens the bare panel; otherwise the card page is opened with "iduser" for usr_hash and
        /// "idempresa" for any other key, set to the stored hash.
        /// </summary>
        private void VisitarPanel(string key)
        {
            string urlPanel = "https://panel.timekeeper.example";
            // The length test comes first, so Settings is never indexed with an empty name.
            if (key.Length > 0 && Settings.Default[key].ToString() != "")
            {
                urlPanel = urlPanel + "/tarjetas.php?";
                string hashValue = Settings.Default[key].ToString();
                if (key == "usr_hash")
                {
                    urlPanel = urlPanel + "iduser";
                }
                else
                {
                    urlPanel = urlPanel + "idempresa";
                }
                urlPanel = urlPanel + "=" + hashValue;
            }
            Process.Start(urlPanel);
        }

        /// <summary>
        /// Ends the session in order: hooks removed, menu texts reset, timers stopped, user
        /// settings cleared, login shown.
        /// </summary>
        private void LogOut()
        {
            this.globalKeyboardHook.Dispose();
            this.globalKeyboardHook = null;
            this.globalMouseHook.Dispose();
            this.globalMouseHook = null;

            // SetMenuTexts runs while usr_hash is still set, so it labels the item "Log out";
            // OpenLogin later calls SetLogItem after the hash is cleared, which relabels it "Log
            // in" and disables it.
            this.SetMenuTexts();
            // Timers are only disabled here; their handlers stay attached, so the next
            // InicializarTimers re-enables them without subscribing twice.
            this.DetenerTimers();
            this.RemoveUserSettings();
            this.OpenLogin();
            this.SetAbrirItem(false);
        }

        /// <summary>
        /// Empties the signed-in user's hash and stored day data; other settings, such as
        /// proyectoActual and usr_notifications, keep their values.
        /// </summary>
        private void RemoveUserSettings()
        {
            this.RemoveConfigValue("usr_hash");
            this.RemoveConfigValue("diccionarioTiempoTotal");
            this.RemoveConfigValue("todaySeconds");
            this.RemoveConfigValue("todayStartDate");
            this.RemoveConfigValue("lastWorkDate");
            this.RemoveConfigValue("actividades");
        }

        /// <summary>
        /// Returns true after starting a new day and false when todayStartDate falls on today's
        /// local date; either way it refreshes today.
        /// </summary>
        private bool ComprobarNuevoDia()
        {
            string startDay = "";
            // With no start date yet, startDay stays empty, never equals today, and a new day
            // starts.
            if (this.todayStartDate > 0)
            {
                // The stored start is converted to local time before formatting, so the day
                // changes at local midnight.
                startDay = DateTimeOffset.FromUnixTimeMilliseconds(this.todayStartDate).ToLocalTime().ToString("d-M-yyyy");
            }

            // today is refreshed before ComenzarNuevoDia runs, so the new day's entry and notice
            // use the new date.
            this.today = DateTime.Now.ToString("d-M-yyyy");

            if (this.today == startDay)
            {
                return false;
            }
            else
            {
                this.ComenzarNuevoDia();
                return true;
            }
        }

        /// <summary>
        /// Saves after every write, so each value is on disk at once. An unknown key or a failing
        /// save is only printed, and the value is then not stored.
        /// </summary>
        private void SaveConfigValue(string key, string value)
        {
            try
            {
                Settings.Default[key] = value;
                Settings.Default.Save();
            }
            catch (SettingsPropertyNotFoundException e)
            {
                Console.WriteLine("Error al guardar variable SaveConfigValue Menu 1" + e.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error al guardar variable SaveConfigValue Menu 2" + e.Message);
            }
        }

        /// <summary>
        /// Stores an empty string, which the rest of the class treats as an absent value.
        /// </summary>
        private void RemoveConfigValue(string key)
        {
            try
            {
                Settings.Default[key] = "";
                Settings.Default.Save();
            }
            catch (SettingsPropertyNotFoundException e)
            {
                Console.WriteLine("Error al guardar variable RemoveConfigValue Menu 1" + e.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error al guardar variable RemoveConfigValue Menu 2" + e.Message);
            }
        }

        /// <summary>
        /// Applies localized texts; the project entry stays disabled until a reply brings a project
        /// list, and the counter shows zero until the first tick.
        /// </summary>
        private void SetMenuTexts()
        {
            this.abrirItem.Text = lang.GetString("menu_open", CultureInfo.CurrentCulture);

            this.proyectosItem.Text = lang.GetString("menu_project", CultureInfo.CurrentCulture);
            this.proyectosItem.Enabled = false;

            this.webItem.Text = lang.GetString("menu_web", CultureInfo.CurrentCulture);
            this.preferenciasItem.Text = lang.GetString("menu_preferences", CultureInfo.CurrentCulture);
            this.updatesItem.Text = lang.GetString("menu_updates", CultureInfo.CurrentCulture);
            this.aboutItem.Text = lang.GetString("menu_about", CultureInfo.CurrentCulture);
            this.salirItem.Text = lang.GetString("menu_close", CultureInfo.CurrentCulture);

            this.horasTrabajadasToolStripMenuItem.Text = lang.GetString("menu_today", CultureInfo.CurrentCulture) + " 00:00:00";
            this.SetLogItem(true);
        }

        /// <summary>
        /// The label follows usr_hash at call time and is the same English text in every culture.
        /// </summary>
        private void SetLogItem(bool enable)
        {
            this.logoutItem.Enabled = enable;
            if (Settings.Default["usr_hash"].ToString() != "")
            {
                this.logoutItem.Text = "Log out";
            }
            else
            {
                this.logoutItem.Text = "Log in";
            }
        }

        private void SetAbrirItem(bool enable)
        {
            this.abrirItem.Enabled = enable;
        }

        /// <summary>
        /// Closes every tracked window, since 0 matches none of the numbers CloseAllForms spares,
        /// then shows a new login window and hides this form.
        /// </summary>
        private void OpenLogin()
        {
            this.CloseAllForms(0);

            this.SetLogItem(false);
            this.SetAbrirItem(false);

            login = new Login(this);

            login.FormClosed += Login_closed;
            logoutItem.Enabled = false;
            // Both coordinates must be non-zero to reuse the remembered place; a window remembered
            // at left 0 opens at the default position.
            if (windowTop != 0 && windowLeft != 0)
            {
                login.StartPosition = FormStartPosition.Manual;
                login.Left = windowLeft;
                login.Top = windowTop;
            }
            login.Show();
            this.Hide();
        }

        /// <summary>
        /// Opens the info window unless it is already open, closing the other tracked windows
        /// first; either way this form is hidden again.
        /// </summary>
        private void AbrirInfo()
        {
            if (!this.infoOpen)
            {
                this.CloseAllForms(1);

                this.SetAbrirItem(false);

                info = new InfoWindow();

                info.FormClosed += Info_closed;
                info.ResizeEnd += Info_resized;

                // The flag is set before Show, so a second call while the window is up does not
                // create another one.
                this.infoOpen = true;
                if (windowTop != 0 && windowLeft != 0)
                {
                    info.StartPosition = FormStartPosition.Manual;
                    info.Top = windowTop;
                    info.Left = windowLeft;
                    info.Height = windowHeight;
                    info.Width = windowWidth;
                }
                info.Show();
            }
            this.Hide();
        }

        /// <summary>
        /// Opens the idle-time window once, even when ProcesarParadas finds several old open
        /// pauses, since the flag blocks repeats until its close handler runs.
        /// </summary>
        private void AbrirVentanaTiempoInactivo()
        {
            if (!this.tiempoInactivoOpen)
            {
                this.CloseAllForms(2);

                // Runs before the window is created, through ManejoTiempo.
                this.timeFunctions.CerrarParadasSinCerrarDia();

                ti = new TiempoInactivo();
                ti.FormClosed += Tiempoinactivo_closed;
                ti.ResizeEnd += Tiempoinactivo_resized;

                this.tiempoInactivoOpen = true;
                if (windowTop != 0 && windowLeft != 0)
                {
                    ti.StartPosition = FormStartPosition.Manual;
                    ti.Top = windowTop;
                    ti.Left = windowLeft;
                    ti.Height = windowHeight;
                    ti.Width = windowWidth;
                }
                // TopMost keeps the window above other applications until the user answers it.
                ti.TopMost = true;
                ti.Show();
            }
            this.Hide();

        }

        /// <summary>
        /// Opens preferences once, reusing the remembered geometry like the other windows.
        /// </summary>
        private void AbrirPreferencias()
        {
            if (!this.prefOpen)
            {
                this.CloseAllForms(3);


                pref = new Preferencias();
                pref.FormClosed += Preferencias_closed;
                pref.ResizeEnd += Preferencias_resized;
                this.prefOpen = true;
                if (windowTop != 0 && windowLeft != 0)
                {
                    pref.StartPosition = FormStartPosition.Manual;
                    pref.Left = windowLeft;
                    pref.Top = windowTop;
                    pref.Height = windowHeight;
                    pref.Width = windowWidth;
                }
                pref.Show();
            }

            this.Hide();

        }

        /// <summary>
        /// 1 spares the info window, 2 the idle-time window, 3 preferences; 0 closes them all. Each
        /// Close fires that window's FormClosed handler, which clears its flag, and for the
        /// idle-time window also adds its seconds and syncs.
        /// </summary>
        private void CloseAllForms(int formNum)
        {
            if (this.infoOpen && this.info != null && formNum != 1)
            {
                this.info.Close();
            }

            if (this.tiempoInactivoOpen && this.ti != null && formNum != 2)
            {
                this.ti.Close();
            }

            if (this.prefOpen && this.pref != null && formNum != 3)
            {
                this.pref.Close();
            }
        }

        /// <summary>
        /// Relabels the log entry from usr_hash, so it reads "Log out" after a successful login and
        /// "Log in" otherwise, then disposes the closed login form.
        /// </summary>
        private void Login_closed(Object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    this.SetLogItem(true);
                }));
                Invoke(new Action(() =>
                {
                    this.login.Dispose();
                }));
            }
            else
            {
                this.SetLogItem(true);
                this.login.Dispose();
            }
        }

        /// <summary>
        /// Disposes the closed window, clears its flag and re-enables the open entry so the window
        /// can be shown again.
        /// </summary>
        private void Info_closed(Object sender, EventArgs e)
        {
            this.info.Dispose();
            this.infoOpen = false;
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    this.SetAbrirItem(true);
                }));
            }
            else
            {
                this.SetAbrirItem(true);
            }
        }

        /// <summary>
        /// ResizeEnd also fires when a move ends, so the remembered geometry follows both moves and
        /// resizes.
        /// </summary>
        private void Info_resized(Object sender, EventArgs e)
        {
            this.windowWidth = info.Width;
            this.windowHeight = info.Height;
            this.windowTop = info.Top;
            this.windowLeft = info.Left;
        }

        /// <summary>
        /// Adds the seconds ManejoTiempo reports for the idle period, then posts the result.
        /// </summary>
        private void Tiempoinactivo_closed(Object sender, EventArgs e)
        {
            this.tiempoInactivoOpen = false;
            // SegundosActualizar decides how many of the idle seconds are kept.
            this.todaySeconds += this.timeFunctions.SegundosActualizar();
            // The idle seconds count once; a later window that keeps none must not add them again.
            this.RemoveConfigValue("actualizarSegundos");

            // Posting after the change sends the corrected total to the server.
            this.ActualizarClienteServidor();
        }

        private void Tiempoinactivo_resized(Object sender, EventArgs e)
        {
            this.windowWidth = ti.Width;
            this.windowHeight = ti.Height;
            this.windowTop = ti.Top;
            this.windowLeft = ti.Left;
        }

        private void Preferencias_closed(Object sender, EventArgs e)
        {
            this.prefOpen = false;
        }

        private void Preferencias_resized(Object sender, EventArgs e)
        {
            this.windowWidth = pref.Width;
            this.windowHeight = pref.Height;
            this.windowTop = pref.Top;
            this.windowLeft = pref.Left;
        }

        /// <summary>
        /// Applies a reply: segundosTotalesDia replaces the counter, an open project in
        /// proyectosHoy becomes the current one, and the project list rebuilds the submenu when it
        /// differs from the last one. Without a "proyectos" key the project entry is disabled.
        /// </summary>
        private void ActualizarProyectos(string result)
        {
            JObject resultTotal = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(result);

            if (resultTotal["segundosTotalesDia"] != null)
            {
                string segundosDiaString = resultTotal["segundosTotalesDia"].ToString();
                this.todaySeconds = int.Parse(segundosDiaString);

            }

            // The count is compared as text, so "0" skips the open-project search and
            // proyectoActualId keeps its value.
            if (resultTotal["contadorProyectosHoy"] != null && resultTotal["contadorProyectosHoy"].ToString() != "0" && resultTotal["proyectosHoy"] != null)
            {
                this.ObtenerProyectoActual(resultTotal["proyectosHoy"]);
            }

            if (resultTotal["proyectos"] != null)
            {
                // Enabled whenever the key exists, even for an empty list, which then leaves the
                // submenu empty.
                this.proyectosItem.Enabled = true;
                // New Proyecto objects are built on every reply, which is why the selection is
                // found again by Id rather than kept by reference.
                this.listProyectos = this.SetProjectList(resultTotal["proyectos"]);
                // A list other than the one the menu was built from (another user's, or changed
                // on the server) replaces its entries.
                string proyectos = resultTotal["proyectos"].ToString();
                // The serialized text is compared, so any change in the JSON, including the order
                // of entries, counts as a new list.
                if (proyectos != this.proyectosGenerados)
                {
                    this.proyectosGenerados = proyectos;
                    this.proyectosItem.DropDownItems.Clear();
                    this.menuProyectosGenerado = false;
                }
                // With no projects the selection text keeps its last value.
                if (this.listProyectos.Count > 0)
                {
                    this.SetSelectedProyectoItem();
                }
            }
            else
            {
                this.proyectosItem.Enabled = false;
            }
        }

        private void SetSelectedProyectoItem()
        {
            // The menu is built once for each new project list. The same list again updates the
            // selection and its text but not the entries.
            if (!this.menuProyectosGenerado)
            {
                this.menuProyectosGenerado = true;
                this.GenerarMenuProyectos(listProyectos, this.proyectosItem);
            }

            // GetSelectedProyecto only assigns proSelected on a match, so with no match the
            // previous selection, possibly from an older list, stays in place.
            this.GetSelectedProyecto(listProyectos);

            if (this.proSelected != null)
            {
                // Builds the label from the parents, then the kind of the selected item, then its
                // name. For subproject B under root A the result is the project label with A, then
                // a new line with "└" and the subproject label, then B.
                this.proyectoActualText = "";
                this.SetProyectoSeleccionadoText(listProyectos, proSelected);
                if (proSelected.PadreId != "0")
                {
                    this.proyectoActualText = this.proyectoActualText + "\n\t └ " + lang.GetString("menu_subproject", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    this.proyectoActualText = this.proyectoActualText + lang.GetString("menu_project", System.Globalization.CultureInfo.CurrentCulture);
                }
                this.proyectoActualText = this.proyectoActualText + " " + proSelected.Nombre;
                this.proyectosItem.Text = proyectoActualText;
            }
            else
            {
                // Without a selection the stored proyectoActual is cleared.
                this.RemoveConfigValue("proyectoActual");
            }
        }

        /// <summary>
        /// Scans today's project intervals and takes the project of one without pro_tiem_fecha_fin;
        /// with several open, the last one enumerated wins, and with none, proyectoActualId keeps
        /// its value.
        /// </summary>
        private void ObtenerProyectoActual(JToken proyectosHoy)
        {
            foreach (JProperty proyecto in proyectosHoy)
            {
                // Each value is re-parsed from its own JSON text to read it as an object.
                JObject proyectoDia = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(proyecto.Value.ToString());
                if (proyectoDia["pro_tiem_fecha_fin"] == null)
                {
                    this.proyectoActualId = proyectoDia["pro_id"].ToString();
                }
            }
        }

        /// <summary>
        /// Builds one root Proyecto per property of the "proyectos" object. pro_id, pro_padre,
        /// pro_nombre and contadorSubProyectos must exist, because calling ToString on a missing
        /// key's null throws.
        /// </summary>
        private List<Proyecto> SetProjectList(JToken proyectos)
        {
            List<Proyecto> listProyectos = new List<Proyecto>();

            foreach (JProperty proyDict in proyectos)
            {
                Proyecto proAdd = new Proyecto();
                JObject proData = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(proyDict.Value.ToString());

                proAdd.Id = proData["pro_id"].ToString();
                proAdd.PadreId = proData["pro_padre"].ToString();
                proAdd.Nombre = proData["pro_nombre"].ToString();
                int contadorSubproyectos = int.Parse(proData["contadorSubProyectos"].ToString());
                proAdd.SubProyectosCont = contadorSubproyectos;
                // Children are read only when the count is positive and "subProyectos" is present;
                // Proyecto.SetSubproyectos builds them.
                if (contadorSubproyectos > 0 && proData["subProyectos"] != null)
                {
                    proAdd.SetSubproyectos(proData["subProyectos"], null);
                }

                listProyectos.Add(proAdd);
            }

            return listProyectos;
        }

        /// <summary>
        /// Adds one item per project to the given menu item and recurses into children, so the
        /// submenu mirrors the tree. Items with children also get the click handler, so parent
        /// projects can be selected too.
        /// </summary>
        private void GenerarMenuProyectos(List<Proyecto> listProyectos, ToolStripMenuItem menuItem)
        {
            int i = 0;
            if (listProyectos.Count > 0)
            {
                ToolStripMenuItem[] ItemsProyectos = new ToolStripMenuItem[listProyectos.Count];

                foreach (Proyecto proyecto in listProyectos)
                {
                    ToolStripMenuItem item = new ToolStripMenuItem();
                    // The name carries the id for ProyectosItem_Click, which splits it on '_':
                    // "pro_item_42" gives three parts and id "42".
                    item.Name = "pro_item_" + proyecto.Id;
                    item.Text = proyecto.Nombre;
                    item.Click += new EventHandler(this.ProyectosItem_Click);
                    ItemsProyectos[i] = item;
                    i++;
                    if (proyecto.SubProyectosCont > 0 && proyecto.SubProyectos != null)
                    {
                        this.GenerarMenuProyectos(proyecto.SubProyectos, item);
                    }
                }

                // Items are added in one batch after the array is filled, in list order.
                menuItem.DropDownItems.AddRange(ItemsProyectos);
            }
        }

        /// <summary>
        /// Searches the tree depth first for proyectoActualId. A matched project's children are not
        /// searched, and a later match overwrites an earlier one.
        /// </summary>
        private void GetSelectedProyecto(List<Proyecto> listProyectos)
        {
            foreach (Proyecto proyecto in listProyectos)
            {
                if (proyecto.Id == this.proyectoActualId)
                {
                    this.proSelected = proyecto;
                }
                else if (proyecto.SubProyectosCont > 0 && proyecto.SubProyectos != null)
                {
                    this.GetSelectedProyecto(proyecto.SubProyectos);
                }
            }
        }

        /// <summary>
        /// Appends a label and name for each project in the tree whose Id appears in
        /// proSelected.PadresList, in tree order rather than list order. A root gets the project
        /// label; a nested parent gets " - " and the subproject label. With parents A, a root, and
        /// C, a child of A, it yields the project label with A, then " - ", the subproject label
        /// and C.
        /// </summary>
        private void SetProyectoSeleccionadoText(List<Proyecto> listProyectos, Proyecto proSelected)
        {
            if (proSelected.PadresList != null && proSelected.PadresList.Count > 0)
            {
                foreach (Proyecto proyecto in listProyectos)
                {
                    foreach (string proyectoPadreId in proSelected.PadresList)
                    {
                        if (proyectoPadreId == proyecto.Id)
                        {
                            if (proyecto.PadreId == "0")
                            {
                                this.proyectoActualText = this.proyectoActualText + lang.GetString("menu_project", System.Globalization.CultureInfo.CurrentCulture);
                            }
                            else
                            {
                                this.proyectoActualText = this.proyectoActualText + " - " + lang.GetString("menu_subproject", System.Globalization.CultureInfo.CurrentCulture);
                            }
                            this.proyectoActualText = this.proyectoActualText + " " + proyecto.Nombre;
                        }
                    }
                    // Every branch is searched, since a parent may sit at any depth.
                    if (proyecto.SubProyectosCont > 0 && proyecto.SubProyectos != null)
                    {
                        this.SetProyectoSeleccionadoText(proyecto.SubProyectos, proSelected);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the choice, and on a real change updates the menu text, closes every open
        /// interval of today's projects at the current second, opens a new interval for the chosen
        /// project and posts the result. Choosing the current project again only stores it.
        /// </summary>
        private void SeleccionarProyecto(string proyectoId)
        {
            this.SaveConfigValue("proyectoActual", proyectoId);
            if (proyectoActualId != proyectoId)
            {
                this.proyectoActualId = proyectoId;
                this.SetSelectedProyectoItem();
                // The map shape is project id → interval start second → fields with
                // startDateTimestamp and, once closed, finishDateTimestamp.
                Dictionary<string, object> diaTiempos = this.timeFunctions.ObtenerDiccionarioDiaTotal();

                Dictionary<string, object> diccionarioProyectos;
                Dictionary<string, object> diccionarioProyectosDiarios;
                Dictionary<string, string> proyectoDiario = new Dictionary<string, string>();

                string diccionarioProyectosString = string.Empty;

                if (diaTiempos.ContainsKey("diccionarioProyectosDiarios"))
                {
                    diccionarioProyectosString = Newtonsoft.Json.JsonConvert.SerializeObject(diaTiempos["diccionarioProyectosDiarios"]);
                }
                // A missing or empty map starts both levels from scratch, so the new interval is
                // the first of the day.
                if (!diaTiempos.ContainsKey("diccionarioProyectosDiarios") || diccionarioProyectosString.Length == 0)
                {
                    diccionarioProyectos = new Dictionary<string, object>();
                    diccionarioProyectosDiarios = new Dictionary<string, object>();
                }
                else
                {
                    diccionarioProyectos = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(diccionarioProyectosString);
                    Dictionary<string, object> nuevaDiccionarioProyectos = new Dictionary<string, object>();

                    // Rebuilds the map, closing each interval that has no finish. Project 7 with
                    // interval "100" still open, switched away at second 160, becomes start 100
                    // and finish 160.
                    foreach (KeyValuePair<string, object> diccionarioProyecto in diccionarioProyectos)
                    {
                        string proyectoString = Newtonsoft.Json.JsonConvert.SerializeObject(diccionarioProyectos[diccionarioProyecto.Key]);
                        if (proyectoString != null && proyectoString.Length > 0)
                        {
                            Dictionary<string, object> diccionarioProyectoDiario = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(proyectoString);
                            Dictionary<string, object> diccionarioProyectoDiarioCerrado = new Dictionary<string, object>();

                            foreach (KeyValuePair<string, object> proyectoDia in diccionarioProyectoDiario)
                            {
                                string proyectoDiarioString = Newtonsoft.Json.JsonConvert.SerializeObject(diccionarioProyectoDiario[proyectoDia.Key]);
                                if (proyectoDiarioString != null && proyectoDiarioString.Length > 0)
                                {
                                    Dictionary<string, string> proyectoDiarioTemp = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(proyectoDiarioString);

                                    if (!proyectoDiarioTemp.ContainsKey("finishDateTimestamp"))
                                    {
                                        long finishDateTimestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds() / 1000;

                                        proyectoDiarioTemp["finishDateTimestamp"] = finishDateTimestamp.ToString();
                                    }
                                    diccionarioProyectoDiarioCerrado[proyectoDia.Key] = proyectoDiarioTemp;
                                }
                            }
                            nuevaDiccionarioProyectos[diccionarioProyecto.Key] = diccionarioProyectoDiarioCerrado;
                        }
                    }

                    diccionarioProyectos = nuevaDiccionarioProyectos;

                    string diccionarioProyectosDiariosString = string.Empty;

                    // After closing, the chosen project's earlier intervals are read so the new
                    // one is added beside them.
                    if (diccionarioProyectos.ContainsKey(this.proyectoActualId))
                    {
                        diccionarioProyectosDiariosString = Newtonsoft.Json.JsonConvert.SerializeObject(diccionarioProyectos[this.proyectoActualId]);
                    }
                    if (!diccionarioProyectos.ContainsKey(this.proyectoActualId) || diccionarioProyectosDiariosString.Length == 0)
                    {
                        diccionarioProyectosDiarios = new Dictionary<string, object>();
                    }
                    else
                    {
                        diccionarioProyectosDiarios = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(diccionarioProyectosDiariosString);
                    }
                }

                // The start second is also the interval key, so reselecting the same project
                // within one second replaces that interval.
                long timestampStart = DateTimeOffset.Now.ToUnixTimeMilliseconds() / 1000;
                proyectoDiario["startDateTimestamp"] = timestampStart.ToString();
                diccionarioProyectosDiarios[timestampStart.ToString()] = proyectoDiario;
                diccionarioProyectos[this.proyectoActualId] = diccionarioProyectosDiarios;
                diaTiempos["diccionarioProyectosDiarios"] = diccionarioProyectos;

                // Saved through ManejoTiempo, which ActualizarClienteServidor reloads before
                // posting.
                this.timeFunctions.GuardarDiccionarioDiaTotal(diaTiempos);
                this.ActualizarClienteServidor();
            }
        }

        /// <summary>
        /// Attaches the Tick handlers only the first time, then enables all three timers and shows
        /// the counter entry on every call.
        /// </summary>
        private void InicializarTimers()
        {
            if (!this.timersInicializados)
            {
                this.timerPrincipal.Interval = TIMER_PRINCIPAL_INTERVAL;
                this.timerPrincipal.Tick += new EventHandler(this.LanzarAccionesTimerPrincipal);

                this.timerSincronizar.Interval = TIMER_SINCRONIZAR_INTERVAL;
                // Uses the overload with event arguments, which forwards to the parameterless
                // sync.
                this.timerSincronizar.Tick += new EventHandler(this.ActualizarClienteServidor);

                this.timerHorasMenuItem.Interval = TIMER_CRONO_INTERVAL;
                this.timerHorasMenuItem.Tick += new EventHandler(this.ActualizarMenuHoras);

                this.timersInicializados = true;
            }
            this.timerPrincipal.Enabled = true;
            this.timerSincronizar.Enabled = true;
            this.horasTrabajadasToolStripMenuItem.Visible = true;
            this.timerHorasMenuItem.Enabled = true;
        }

        /// <summary>
        /// Disabling keeps the timers and handlers so a later login can restart them.
        /// </summary>
        private void DetenerTimers()
        {
            this.timerPrincipal.Enabled = false;
            this.timerSincronizar.Enabled = false;
            this.timerHorasMenuItem.Enabled = false;
        }

        /// <summary>
        /// Stopped and disposed timers can't be restarted, so this is only called when the
        /// application exits.
        /// </summary>
        private void RemoveTimers()
        {
            this.timerPrincipal.Stop();
            this.timerSincronizar.Stop();
            this.timerHorasMenuItem.Stop();

            this.timerPrincipal.Dispose();
            this.timerSincronizar.Dispose();
            this.timerHorasMenuItem.Dispose();
        }

        /// <summary>
        /// When not paused, a new day takes the whole tick; otherwise five idle minutes open a
        /// backdated pause and anything less moves the work moment to now, and both counters are
        /// stored. When paused, input within the last five minutes ends the pause, first checking
        /// the day and fetching the server's pauses.
        /// </summary>
        private void LanzarAccionesTimerPrincipal(Object Sender, EventArgs e)
        {
            long tiempoActual = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            if (!this.estaEnParada)
            {
                if (!this.ComprobarNuevoDia())
                {
                    // The boundary counts as idle: last input 300000 ms ago opens a pause, 299000
                    // ms ago counts as work.
                    if (tiempoActual - this.tiempoUltimaActividad >= TIEMPO_INACTIVIDAD)
                    {
                        this.AnadirParada(true);
                    }
                    else
                    {
                        this.lastWorkDate = tiempoActual;
                        this.ActualizarDiccionarioTiempoTotal();
                    }
                    // Stored on both paths so a restart on the same day resumes from these values.
                    this.SaveConfigValue("todaySeconds", this.todaySeconds.ToString());
                    this.SaveConfigValue("lastWorkDate", this.lastWorkDate.ToString());
                }
            }
            else
            {
                // Strictly below the limit, the opposite of the >= test above, so every gap lands
                // in exactly one state.
                if (((tiempoActual - this.tiempoUltimaActividad) < TIEMPO_INACTIVIDAD))
                {
                    if (!this.ComprobarNuevoDia())
                    {
                        // usr_hash is read at tick time; the fetch is not awaited.
                        string usrHash = Settings.Default["usr_hash"].ToString();
                        _ = this.ObtenerParadasDia(usrHash);
                    }

                    // Cleared even when a new day has just started, so counting resumes either
                    // way.
                    this.estaEnParada = false;
                }
            }
        }

        /// <summary>
        /// The counter advances by one per tick rather than by elapsed clock time, and stops while
        /// paused; the menu text is refreshed every tick, so it shows the frozen value during a
        /// pause.
        /// </summary>
        private void ActualizarMenuHoras(Object Sender, EventArgs e)
        {
            if (!this.estaEnParada)
            {
                this.todaySeconds += 1;
            }
            this.horasTrabajadasToolStripMenuItem.Text = lang.GetString("menu_today", System.Globalization.CultureInfo.CurrentCulture) + " " + this.timeFunctions.CastSecondsToString((int)this.todaySeconds);
        }

        private void ActualizarClienteServidor(Object Sender, EventArgs e)
        {
            this.ActualizarClienteServidor();
        }

        /// <summary>
        /// Shows a popup when usr_notifications is empty, meaning never set, or "true"; any other
        /// value suppresses it. Clicking the popup opens the info window through AbrirItem_Click.
        /// </summary>
        private void ShowNotification(string title, string msg)
        {
            if (Settings.Default["usr_notifications"].ToString() == "" || Settings.Default["usr_notifications"].ToString() == "true")
            {
                Tulpep.NotificationWindow.PopupNotifier popup = new Tulpep.NotificationWindow.PopupNotifier()
                {
                    TitleText = title,
                    TitleFont = new System.Drawing.Font(SystemFonts.CaptionFont, FontStyle.Bold),
                    ContentText = msg,
                    BodyColor = ColorTranslator.FromHtml("#333333"),
                    BorderColor = ColorTranslator.FromHtml("#333333"),
                    TitleColor = Color.FromArgb(255, 255, 255),
                    ContentColor = Color.FromArgb(255, 255, 255),
                    HeaderHeight = 1,
                    ShowGrip = false,
                    Scroll = true,
                    ShowCloseButton = true,
                    Image = Resources.logo1,
                    ImagePadding = new Padding(20, 20, 10, 10),
                    ImageSize = new Size(32, 32),
                    TitlePadding = new Padding(5, 15, 10, 10),
                    ContentPadding = new Padding(5, 0, 10, 10),
                    GradientPower = 0
                };
                popup.Click += new EventHandler(this.AbrirItem_Click);
                popup.Popup();
            }
        }

        /// <summary>
        /// A left double click opens the info window, but only for a signed-in user.
        /// </summary>
        private void NotifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (Settings.Default["usr_hash"].ToString() != string.Empty && e.Button == MouseButtons.Left)
            {
                if (InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        this.AbrirInfo();
                    }));
                }
                else
                {
                    this.AbrirInfo();
                }
            }
        }

        /// <summary>
        /// A left click toggles the menu, placing its bottom-right corner at the pointer; right
        /// clicks are handled by the icon's ContextMenuStrip.
        /// </summary>
        private void NotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (this.contextMenuStrip.Visible)
                {
                    this.contextMenuStrip.Close();
                }
                else
                {
                    this.contextMenuStrip.Show(new System.Drawing.Point(Control.MousePosition.X - this.contextMenuStrip.Width, Control.MousePosition.Y - this.contextMenuStrip.Height));
                }
            }
        }

        private void AbrirItem_Click(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    this.AbrirInfo();
                }));
            }
            else
            {
                this.AbrirInfo();
            }
        }

        /// <summary>
        /// Opens the public site in the default browser.
        /// </summary>
        private void LowItem_Click(object sender, EventArgs e)
        {
            Process.Start("https://timekeeper.example");
        }

        /// <summary>
        /// An empty key makes VisitarPanel open the bare panel.
        /// </summary>
        private void PanelItem_Click(object sender, EventArgs e)
        {
            this.VisitarPanel(string.Empty);
        }

        private void UserTarjetaItem_Click(object sender, EventArgs e)
        {
            this.VisitarPanel("usr_hash");
        }

        /// <summary>
        /// The company card uses the company hash, which VisitarPanel sends as "idempresa".
        /// </summary>
        private void ComTarjetaItem_Click(object sender, EventArgs e)
        {
            this.VisitarPanel("usuario_empresa_hash");
        }

        /// <summary>
        /// The same entry signs out a signed-in user and opens the login window otherwise.
        /// </summary>
        private void LogoutItem_Click(object sender, EventArgs e)
        {
            if (Settings.Default["usr_hash"].ToString() != "")
            {
                this.LogOut();
            }
            else
            {
                this.OpenLogin();
            }
        }

        private void PreferenciasItem_Click(object sender, EventArgs e)
        {
            this.AbrirPreferencias();
        }

        private void UpdatesItem_Click(object sender, EventArgs e)
        {
            // When esParaMicrosoftStore is set, only a message box is shown; otherwise the updater
            // checks at once.
            if (!this.esParaMicrosoftStore)
            {
                this.sparkle.CheckForUpdatesAtUserRequest();
            }
            else
            {
                MessageBox.Show("Esta versión es la versión de Microsoft Store, se debe actualizar mediante Microsfot Store");
            }
        }

        /// <summary>
        /// The About window is not one of the tracked windows, so CloseAllForms(0) leaves it open
        /// while closing the others.
        /// </summary>
        private void AboutItem_Click(object sender, EventArgs e)
        {
            About about = new About();
            about.Show();
            this.CloseAllForms(0);
        }

        /// <summary>
        /// Order matters: closing the idle-time window first still runs its handler, which adds
        /// seconds and syncs, before the timers are stopped, disposed and this form is closed.
        /// </summary>
        private void SalirItem_Click(object sender, EventArgs e)
        {
            this.CloseAllForms(0);

            this.DetenerTimers();
            this.RemoveTimers();
            this.Close();
        }

        /// <summary>
        /// Items not named "pro_item_&lt;id&gt;", such as ids containing '_', split into a count
        /// other than three and are ignored.
        /// </summary>
        private void ProyectosItem_Click(object sender, EventArgs e)
        {
            ToolStripItem Sender = (ToolStripItem)sender;

            string idItem = Sender.Name;
            string[] elems = idItem.Split('_');

            if (elems.Length == 3)
            {
                if (InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        this.SeleccionarProyecto(elems[2]);
                    }));
                }
                else
                {
                    this.SeleccionarProyecto(elems[2]);
                }
            }
        }

        /// <summary>
        /// Any defined keyboard message, including key releases, counts as activity.
        /// </summary>
        private void Keyboard_Pressed(object sender, GlobalHookEventArgs e)
        {
            this.tiempoUltimaActividad = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Despite the event name, every defined mouse message raises it, including button presses
        /// and wheel turns.
        /// </summary>
        private void Mouse_Action(object sender, GlobalHookEventArgs e)
        {
            this.tiempoUltimaActividad = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        private void Menu_Load(object sender, EventArgs e)
        {
            this.ShowInTaskbar = false;
            // This form only hosts the tray icon. Application.Run shows it after the constructor
            // hid it, and under Mono the window that ShowInTaskbar recreates is shown un-minimized,
            // so it is hidden again once shown; its handle stays for Invoke.
            this.BeginInvoke(new Action(this.Hide));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                // Mono's NotifyIcon does not join the container it is given; left to the finalizer
                // at exit, its removal from the tray can wait there for good, and the program never
                // ends.
                notifyIcon.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Menu));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.abrirItem = new System.Windows.Forms.ToolStripMenuItem();
            this.horasTrabajadasToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.proyectosItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.webItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.logoutItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.preferenciasItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updatesItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.salirItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lowItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panelItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tarjetaItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "TimeKeeper";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIcon_MouseClick);
            this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIcon_MouseDoubleClick);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.abrirItem,
            this.horasTrabajadasToolStripMenuItem,
            this.toolStripSeparator1,
            this.proyectosItem,
            this.toolStripSeparator2,
            this.webItem,
            this.toolStripSeparator3,
            this.logoutItem,
            this.toolStripSeparator4,
            this.preferenciasItem,
            this.updatesItem,
            this.aboutItem,
            this.toolStripSeparator5,
            this.salirItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(202, 254);
            // 
            // abrirItem
            // 
            this.abrirItem.Name = "abrirItem";
            this.abrirItem.Size = new System.Drawing.Size(201, 22);
            this.abrirItem.Text = "Abrir";
            this.abrirItem.Click += new System.EventHandler(this.AbrirItem_Click);
            // 
            // horasTrabajadasToolStripMenuItem
            // 
            this.horasTrabajadasToolStripMenuItem.Enabled = false;
            this.horasTrabajadasToolStripMenuItem.ForeColor = System.Drawing.SystemColors.AppWorkspace;
            this.horasTrabajadasToolStripMenuItem.Name = "horasTrabajadasToolStripMenuItem";
            this.horasTrabajadasToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
            this.horasTrabajadasToolStripMenuItem.Text = "Horas trabajadas";
            this.horasTrabajadasToolStripMenuItem.Visible = false;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(198, 6);
            // 
            // proyectosItem
            // 
            this.proyectosItem.Enabled = false;
            this.proyectosItem.Name = "proyectosItem";
            this.proyectosItem.Size = new System.Drawing.Size(201, 22);
            this.proyectosItem.Text = "Proyecto";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(198, 6);
            // 
            // webItem
            // 
            this.webItem.Name = "webItem";
            this.webItem.RightToLeftAutoMirrorImage = true;
            this.webItem.Size = new System.Drawing.Size(201, 22);
            this.webItem.Text = "Web";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(198, 6);
            // 
            // logoutItem
            // 
            this.logoutItem.Name = "logoutItem";
            this.logoutItem.Size = new System.Drawing.Size(201, 22);
            this.logoutItem.Text = "Log out";
            this.logoutItem.Click += new System.EventHandler(this.LogoutItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(198, 6);
            // 
            // preferenciasItem
            // 
            this.preferenciasItem.Name = "preferenciasItem";
            this.preferenciasItem.Size = new System.Drawing.Size(201, 22);
            this.preferenciasItem.Text = "Preferencias";
            this.preferenciasItem.Click += new System.EventHandler(this.PreferenciasItem_Click);
            // 
            // updatesItem
            // 
            this.updatesItem.Name = "updatesItem";
            this.updatesItem.Size = new System.Drawing.Size(201, 22);
            this.updatesItem.Text = "Buscar actualizaciones";
            this.updatesItem.Click += new System.EventHandler(this.UpdatesItem_Click);
            // 
            // aboutItem
            // 
            this.aboutItem.Name = "aboutItem";
            this.aboutItem.Size = new System.Drawing.Size(201, 22);
            this.aboutItem.Text = "Acerca de TimeKeeper";
            this.aboutItem.Click += new System.EventHandler(this.AboutItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(198, 6);
            // 
            // salirItem
            // 
            this.salirItem.Name = "salirItem";
            this.salirItem.Size = new System.Drawing.Size(201, 22);
            this.salirItem.Text = "Salir";
            this.salirItem.Click += new System.EventHandler(this.SalirItem_Click);
            // 
            // lowItem
            // 
            this.lowItem.Name = "lowItem";
            this.lowItem.Size = new System.Drawing.Size(32, 19);
            // 
            // panelItem
            // 
            this.panelItem.Name = "panelItem";
            this.panelItem.Size = new System.Drawing.Size(32, 19);
            // 
            // tarjetaItem
            // 
            this.tarjetaItem.Name = "tarjetaItem";
            this.tarjetaItem.Size = new System.Drawing.Size(32, 19);
            // 
            // Menu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Menu";
            this.Text = "Menu";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.Menu_Load);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Builds the web submenu with two to four items: the site and the panel always; the user
        /// card when signed in with usuario_ver_tarjeta "S"; the company card when signed in with
        /// group "1", a company hash and usuario_empresa_ver_tarjeta "S".
        /// </summary>
        private ToolStripMenuItem[] setWebItems()
        {
            // A local manager on the same resource base name; GetString without a culture uses the
            // current UI culture.
            ResourceManager rm = new ResourceManager("AlriVia.WinFromStrings", typeof(Menu).Assembly);
            // Counts the entries first because the array is fixed in size before any item is
            // placed.
            int itemWebCount = 2;

            string tarjeta = "N";
            string tarjetaCom = "N";
            if (Settings.Default["usr_hash"].ToString() != "")
            {
                if (Settings.Default["usuario_ver_tarjeta"].ToString() != "")
                {
                    tarjeta = Settings.Default["usuario_ver_tarjeta"].ToString();
                    if (tarjeta == "S")
                    {
                        itemWebCount++;
                    }
                }
                // All four company conditions must hold; a group other than "1" never shows the
                // company card.
                if (Settings.Default["usuario_empresa_ver_tarjeta"].ToString() != "" && Settings.Default["usuario_empresa_hash"].ToString() != "" && Settings.Default["usuario_grupo"].ToString() != "" && Settings.Default["usuario_grupo"].ToString() == "1")
                {
                    tarjetaCom = Settings.Default["usuario_empresa_ver_tarjeta"].ToString();
                    if (tarjetaCom == "S")
                    {
                        itemWebCount++;
                    }
                }
            }
            ToolStripMenuItem[] itemWeb = new ToolStripMenuItem[itemWebCount];

            ToolStripMenuItem lowI = new ToolStripMenuItem();
            lowI.Name = "lowItem";
            lowI.Size = new System.Drawing.Size(180, 22);
            lowI.Text = "TimeKeeper";
            lowI.Click += new System.EventHandler(this.LowItem_Click);
            itemWeb[0] = lowI;

            ToolStripMenuItem panelI = new ToolStripMenuItem();
            panelI.Name = "panelItem";
            panelI.Size = new System.Drawing.Size(180, 22);
            panelI.Text = rm.GetString("menu_panel");
            panelI.Click += new System.EventHandler(this.PanelItem_Click);
            itemWeb[1] = panelI;

            if (tarjeta == "S")
            {
                ToolStripMenuItem tarjetaI = new ToolStripMenuItem();
                tarjetaI.Name = "userTarjetaItem";
                tarjetaI.Size = new System.Drawing.Size(180, 22);
                tarjetaI.Text = rm.GetString("menu_user_card");
                tarjetaI.Click += new System.EventHandler(this.UserTarjetaItem_Click);
                itemWeb[2] = tarjetaI;
            }
            if (tarjetaCom == "S")
            {
                // The company card takes the last slot: index 2 when it is the only card, giving
                // an array of 3, or 3 after the user card, giving an array of 4.
                int extra = 2;
                if (tarjeta == "S")
                {
                    extra = 3;
                }
                ToolStripMenuItem tarjetaCI = new ToolStripMenuItem();
                tarjetaCI.Name = "comTarjetaItem";
                tarjetaCI.Size = new System.Drawing.Size(180, 22);
                tarjetaCI.Text = rm.GetString("menu_comp_card");
                tarjetaCI.Click += new System.EventHandler(this.ComTarjetaItem_Click);
                itemWeb[extra] = tarjetaCI;
            }

            return itemWeb;
        }

        public static ResourceManager rm = new ResourceManager("AlriVia.WinFromStrings", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Installs one global low-level hook, keyboard or mouse, and raises the matching event for
        /// messages whose id is a State value. A message is swallowed only if a handler sets
        /// Handled; Menu's handlers don't, so all are passed on.
        /// </summary>
        private class GlobalHook : IDisposable
        {
            #region API

            /// <summary>
            /// One of KEYBOARD_TYPE or MOUSE_TYPE, read by both the constructor and LowLevelProc.
            /// </summary>
            private readonly int hookType;

            /// <summary>
            /// Window message ids as the hook delivers them in wParam; a message not listed here
            /// raises no event.
            /// </summary>
            public enum State
            {
                /// <summary>
                /// A key has been pressed
                /// </summary>
                KB_KEYDOWN = 0x100,

                /// <summary>
                /// A key has been released
                /// </summary>
                KB_KEYUP = 0x101,

                /// <summary>
                /// A function key (F10) or key combination (e.g. ALT+TAB) was pressed
                /// </summary>
                KB_SYSKEYDOWN = 0x104,

                /// <summary>
                /// A function key (F10) or key combination (e.g. ALT+TAB) was released
                /// </summary>
                KB_SYSKEYUP = 0x105,

                /// <summary>
                /// The left mouse button was pressed
                /// </summary>
                WM_LBUTTONDOWN = 0x0201,

                /// <summary>
                /// The left mouse button was released
                /// </summary>
                WM_LBUTTONUP = 0x0202,

                /// <summary>
                /// The mouse was moved
                /// </summary>
                WM_MOUSEMOVE = 0x0200,

                /// <summary>
                /// The mouse wheel was rotated
                /// </summary>
                WM_MOUSEWHEEL = 0x020A,

                /// <summary>
                /// The right mouse button was pressed
                /// </summary>
                WM_RBUTTONDOWN = 0x0204,

                /// <summary>
                /// The right mouse button was released
                /// </summary>
                WM_RBUTTONUP = 0x0205
            }

            /// <summary>
            /// Defines the hook callback delegate
            /// </summary>
            private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

            /// <summary>
            /// Loads the library.
            /// </summary>
            /// <param name="lpFileName">Name of the library</param>
            /// <returns>A handle to the library</returns>
            [DllImport("kernel32.dll")]
            private static extern IntPtr LoadLibrary(string lpFileName);

            /// <summary>
            /// Frees the loaded library.
            /// </summary>
            /// <param name="hModule">Handle to the library</param>
            /// <returns>True means success</returns>
            [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
            private static extern bool FreeLibrary(IntPtr hModule);

            /// <summary>
            /// Sets a windows hook
            /// </summary>
            /// <param name="idHook">Id of the event you want to hook</param>
            /// <param name="lpfn">Callback.</param>
            /// <param name="hMod">Library you want to hook into (use the DLL which contains lpfn)</param>
            /// <param name="dwThreadId">0 for global hook</param>
            /// <returns></returns>
            [DllImport("USER32", SetLastError = true)]
            private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

            /// <summary>
            /// Unhooks the windows hook.
            /// </summary>
            /// <param name="hHook">Hook handle that was returned from SetWindowsHookEx</param>
            /// <returns>True if successful</returns>
            [DllImport("USER32", SetLastError = true)]
            public static extern bool UnhookWindowsHookEx(IntPtr hHook);

            /// <summary>
            /// Calls the next hook.
            /// </summary>
            /// <param name="hHook">The hook handle.</param>
            /// <param name="code">The hook code</param>
            /// <param name="wParam">The wParam.</param>
            /// <param name="lParam">The lParam</param>
            /// <returns></returns>
            [DllImport("USER32", SetLastError = true)]
            private static extern IntPtr CallNextHookEx(IntPtr hHook, int code, IntPtr wParam, IntPtr lParam);

            #endregion

            #region Constants

            /// <summary>
            /// The WH_KEYBOARD_LL hook constant for use with
            /// SetWindowsHookEx.
            /// </summary>
            public const int WH_KEYBOARD_LL = 13;

            /// <summary>
            /// The WH_MOUSE_LL hook constant for use with
            /// SetWindowsHookEx.
            /// </summary>
            public const int WH_MOUSE_LL = 14;

            /// <summary>
            /// The constructor treats every type except MOUSE_TYPE as keyboard, while LowLevelProc
            /// treats every type except KEYBOARD_TYPE as mouse; only these two constants keep the
            /// installed hook and the raised event in step.
            /// </summary>
            public const int KEYBOARD_TYPE = 1;
            public const int MOUSE_TYPE = 2;

            #endregion

            #region Instance Variables

            /// <summary>
            /// The Hook procedure we will pass to SetWindowsHookEx.
            /// We must keep this alive for the life of the hook or
            /// the runtime may garbage collect the delegate and us
            /// in the process.
            /// </summary>
            private HookProc hookProc;

            /// <summary>
            /// The current Windows Hook handle.
            /// </summary>
            private IntPtr windowsHookHandle;

            /// <summary>
            /// Handle to the loaded User32 library.
            /// </summary>
            private IntPtr user32LibraryHandle;

            #endregion

            #region Event

            /// <summary>
            /// Raised when KeyDown, KeyUp, SysKeyDown or SysKeyUp was called
            /// </summary>
            public event EventHandler<GlobalHookEventArgs> KeyboardPressed;

            /// <summary>
            /// Raised when a mouse message is received
            /// </summary>
            public event EventHandler<GlobalHookEventArgs> MouseMove;

            #endregion

            #region Constructor/Destructor

            /// <summary>
            /// Initializes a new instance of the <see cref="GlobalHook"/> class and
            /// installs the keyboard or mouse hook.
            /// </summary>
            public GlobalHook(int type)
            {
                this.hookType = type;

                this.user32LibraryHandle = IntPtr.Zero;
                this.windowsHookHandle = IntPtr.Zero;
                // The delegate is kept in a field for as long as the hook stays installed.
                this.hookProc = LowLevelProc;

                // Keyboard is the default; only MOUSE_TYPE selects the mouse hook.
                int idHook = WH_KEYBOARD_LL;
                if (this.hookType == MOUSE_TYPE)
                {
                    idHook = WH_MOUSE_LL;
                }

                this.user32LibraryHandle = LoadLibrary("User32");
                // A thread id of 0 makes the hook global, with the User32 module handle passed as
                // the owning module.
                this.windowsHookHandle = SetWindowsHookEx(idHook, this.hookProc, this.user32LibraryHandle, 0);

                if (this.user32LibraryHandle == IntPtr.Zero)
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new Win32Exception(errorCode, $"Failed to load library 'User32.dll'. Error {errorCode}: {new Win32Exception(Marshal.GetLastWin32Error()).Message}.");
                }

                if (this.windowsHookHandle == IntPtr.Zero)
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new Win32Exception(errorCode, $"Failed to adjust keyboard hooks for '{Process.GetCurrentProcess().ProcessName}'. Error {errorCode}: {new Win32Exception(Marshal.GetLastWin32Error()).Message}.");
                }
            }

            /// <summary>
            /// With disposing true the hook is removed before the library is freed; from the
            /// finalizer only the library handle is freed. A failed unhook throws before the
            /// library is freed, leaving it loaded.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (this.windowsHookHandle != IntPtr.Zero)
                    {
                        if (!UnhookWindowsHookEx(this.windowsHookHandle))
                        {
                            int errorCode = Marshal.GetLastWin32Error();
                            throw new Win32Exception(errorCode, $"Failed to remove keyboard hooks for '{Process.GetCurrentProcess().ProcessName}'. Error {errorCode}: {new Win32Exception(Marshal.GetLastWin32Error()).Message}.");
                        }
                        this.windowsHookHandle = IntPtr.Zero;

                        // Removing the only target leaves hookProc null.
                        this.hookProc -= this.LowLevelProc;
                    }
                }

                if (this.user32LibraryHandle != IntPtr.Zero)
                {
                    if (!FreeLibrary(this.user32LibraryHandle))
                    {
                        int errorCode = Marshal.GetLastWin32Error();
                        throw new Win32Exception(errorCode, $"Failed to unload library 'User32.dll'. Error {errorCode}: {new Win32Exception(Marshal.GetLastWin32Error()).Message}.");
                    }
                    this.user32LibraryHandle = IntPtr.Zero;
                }
            }

            /// <summary>
            /// Finalizes an instance of the <see cref="GlobalHook"/> class and
            /// uninstalls this keyboard or mouse hook.
            /// </summary>
            ~GlobalHook()
            {
                Dispose(false);
            }

            /// <summary>
            /// SuppressFinalize stops the finalizer from running after an explicit dispose.
            /// </summary>
            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion

            /// <summary>
            /// Processes the event captured by the keyboard or mouse hook.
            /// </summary>
            /// <param name="nCode">Hook code</param>
            /// <param name="wParam">wParam</param>
            /// <param name="lParam">lParam</param>
            public IntPtr LowLevelProc(int nCode, IntPtr wParam, IntPtr lParam)
            {
                bool handled = false;

                // wParam carries the message id for both hook kinds; a mouse move gives 0x0200,
                // WM_MOUSEMOVE, which raises MouseMove.
                int keyState = wParam.ToInt32();
                if (Enum.IsDefined(typeof(State), keyState))
                {
                    GlobalHookEventArgs eventArguments = new GlobalHookEventArgs((State)keyState);

                    EventHandler<GlobalHookEventArgs> calledEvent = null;
                    // The event follows hookType, so one instance only ever raises one of the two
                    // events.
                    if (hookType == KEYBOARD_TYPE)
                    {
                        calledEvent = this.KeyboardPressed;
                    }
                    else
                    {
                        calledEvent = this.MouseMove;
                    }

                    if (calledEvent != null)
                    {
                        calledEvent(this, eventArguments);
                    }

                    handled = eventArguments.Handled;
                }

                // Returning 1 swallows the message; otherwise it goes on to the next hook in the
                // chain.
                return handled ? (IntPtr)1 : CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
            }

        }

        /// <summary>
        /// Carries the message kind; Handled, inherited from HandledEventArgs, starts false.
        /// </summary>
        private class GlobalHookEventArgs : HandledEventArgs
        {
            public GlobalHook.State State { get; private set; }

            public GlobalHookEventArgs(GlobalHook.State state)
            {
                this.State = state;
            }
        }

    }
}
