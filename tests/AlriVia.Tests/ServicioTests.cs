/*
 * Tests drive the tray menu of a logged-in user against a service seeded per test with today's
 * record, projects, pauses, fields or notifications, then assert on menu items, open windows,
 * settings and the data the service ends up holding. Each test builds its Servicio before
 * SesionIniciada and AbrirMenu, because opening the menu starts the sync that reads it.
 * Asynchronous results are awaited with Esperar, and private members are read, set or called with
 * Campo, Fijar and Llamar. Helpers seed today's entry, wait for the project menu, read a stored
 * pause and locate the notification popup.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AlriVia.Properties;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AlriVia.Tests
{
    /// <summary>
    /// The tray menu of a logged-in user against the service stand-in.
    /// </summary>
    public class ServicioTests : Prueba
    {
        /// <summary>
        /// Seeds the service with today's record of the active user.
        /// </summary>
        private static Action<JObject> Hoy(JObject paradas = null, JObject proyectos = null, JObject campos = null)
        {
            // Caller-given fields are kept and the pauses and projects are written into that same
            // object, so a campos argument holding either key has it replaced.
            JObject dia = campos ?? new JObject();
            dia["paradas"] = paradas ?? new JObject();
            dia["proyectos"] = proyectos ?? new JObject();
            // The entry sits under the user key and a date key in day-month-year form without
            // leading zeros, the form the popup test also expects in its title.
            return datos => datos["dias"]["u7f3a9b1"] = new JObject { [DateTime.Now.ToString("d-M-yyyy")] = dia };
        }

        private static JObject ParadaAbierta(string inicio)
        {
            // A pause is keyed by its start in Unix seconds and, having no usr_par_fecha_fin, is
            // still open.
            return new JObject { [inicio] = new JObject { ["usr_par_fecha_ini"] = inicio } };
        }

        private ToolStripMenuItem Proyectos()
        {
            ToolStripMenuItem proyectos = (ToolStripMenuItem)Campo(this.menu, "proyectosItem");
            // Two top-level entries only appear once the first sync has delivered the projects, so
            // callers must not inspect the menu before this returns.
            Esperar(() => proyectos.DropDownItems.Count == 2);
            return proyectos;
        }

        private JToken ParadaEnServicio(string inicio)
        {
            // Reads the service's current day, so callers see what the sync wrote back, not local
            // state.
            return this.servicio.Dia()["paradas"][inicio];
        }

        [Fact]
        public void SyncFillsTheProjectMenuMarksTheRunningProjectAndSavesTheActivities()
        {
            string inicio = (Ahora - 600).ToString();
            // The project key joins pro_id and start, and the missing pro_tiem_fecha_fin makes
            // project 11 the running one.
            this.servicio = new Servicio(Hoy(proyectos: new JObject { ["11-" + inicio] = new JObject { ["pro_id"] = "11", ["pro_tiem_fecha_ini"] = inicio } }));
            SesionIniciada();
            // The reply is applied on the thread of the timers, which change the same settings.
            int hilo = 0;
            // Only a change of "actividades" records a thread id; other settings keep the last
            // value.
            SettingChangingEventHandler anotar = (sender, e) => hilo = e.SettingName == "actividades" ? Thread.CurrentThread.ManagedThreadId : hilo;
            Settings.Default.SettingChanging += anotar;
            this.AbrirMenu();

            ToolStripMenuItem proyectos = this.Proyectos();
            // Unhooked before the asserts so later setting changes cannot overwrite the recorded
            // thread.
            Settings.Default.SettingChanging -= anotar;

            Assert.Equal("Diseño", ((ToolStripMenuItem)proyectos.DropDownItems["pro_item_10"]).DropDownItems[0].Text);
            Assert.Equal("Proyecto Web\n\t └ Subproyecto Diseño", proyectos.Text);
            Assert.Contains("Comida", Settings.Default.actividades);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, hilo);

            // A project added on the server joins the menu at the next sync.
            this.servicio.Dispose();
            // The new service holds only project 30; three entries with one child still under item
            // 10 show the sync adds to the menu without duplicating what it already had.
            this.servicio = new Servicio(datos => datos["proyectos"]["30"] = new JObject { ["pro_id"] = "30", ["pro_padre"] = "0", ["pro_nombre"] = "Formación" });
            Llamar(this.menu, "ActualizarClienteServidor");
            Esperar(() => proyectos.DropDownItems.Count == 3);
            Assert.Equal("Formación", proyectos.DropDownItems["pro_item_30"].Text);
            Assert.Single(((ToolStripMenuItem)proyectos.DropDownItems["pro_item_10"]).DropDownItems);
        }

        [Fact]
        public void ChosenProjectIsRecordedAsAnIntervalThatTheSyncSends()
        {
            this.servicio = new Servicio();
            SesionIniciada();
            this.AbrirMenu();
            ToolStripMenuItem proyectos = this.Proyectos();

            // The click goes through the handler with the item as sender, as a real menu click
            // would.
            Llamar(this.menu, "ProyectosItem_Click", proyectos.DropDownItems["pro_item_20"], EventArgs.Empty);

            Assert.Equal("Proyecto Soporte", proyectos.Text);
            // The interval is recorded with no end, so it stays open until another project is
            // chosen.
            Esperar(() => this.servicio.Dia()["proyectos"].Values().Any(p => (string)p["pro_id"] == "20" && p["pro_tiem_fecha_fin"] == null));
        }

        [Fact]
        public void OpenProgramShowsTodaysStartHoursAndTheProjectsAndPausesTheServiceHolds()
        {
            string inicio = (Ahora - 2000).ToString(), cambio = (Ahora - 600).ToString();
            JObject proyectos = new JObject
            {
                ["11-" + inicio] = new JObject { ["pro_id"] = "11", ["pro_tiem_fecha_ini"] = inicio, ["pro_tiem_fecha_fin"] = cambio },
                ["20-" + cambio] = new JObject { ["pro_id"] = "20", ["pro_tiem_fecha_ini"] = cambio },
            };
            JObject paradas = new JObject { [inicio] = new JObject { ["usr_par_fecha_ini"] = inicio, ["usr_par_fecha_fin"] = cambio, ["usr_par_act_id"] = "1" } };
            // todayStartDate is in milliseconds while pause and project times are in seconds.
            JObject campos = new JObject { ["todaySeconds"] = "3725", ["todayStartDate"] = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString() };
            this.servicio = new Servicio(Hoy(paradas, proyectos, campos));
            // 3725 seconds is 1 hour, 2 minutes and 5 seconds, which the summary shows as
            // 01:02:05.
            SesionIniciada(segundos: 3725);
            string hora = DateTime.Now.ToString("HH:mm");
            this.AbrirMenu();

            Llamar(this.menu, "AbrirItem_Click", this.menu, EventArgs.Empty);

            InfoWindow info = Abierta<InfoWindow>();
            Assert.Equal("Inicio Jornada: " + hora, ((Label)Campo(info, "inicioLabel")).Text);
            Assert.Equal("Horas totales: 01:02:05", ((Label)Campo(info, "horasLabel")).Text);
            // The summary arrives later than the labels and counts the two project intervals and
            // the one pause seeded above.
            Esperar(() => ((Label)Campo(info, "resumenLabel")).Text == "2 proyectos, 1 parada");
        }

        [Fact]
        public void ShortOpenPauseFromTheServiceIsClosedAsActivityTwo()
        {
            // A pause 100 seconds old counts as short here, while the 900-second pauses below open
            // the idle window.
            string inicio = (Ahora - 100).ToString();
            this.servicio = new Servicio(Hoy(ParadaAbierta(inicio)));
            SesionIniciada();
            this.AbrirMenu();

            Esperar(() => (string)this.ParadaEnServicio(inicio)["usr_par_act_id"] == "2");
            Assert.NotNull(this.ParadaEnServicio(inicio)["usr_par_fecha_fin"]);
            // A short pause is closed silently, with no window for the user.
            Assert.Null(Abierta<TiempoInactivo>());
        }

        /// <summary>
        /// Does not start a session, so callers call SesionIniciada first.
        /// </summary>
        private TiempoInactivo VentanaDeParadaLarga(string inicio)
        {
            this.servicio = new Servicio(Hoy(ParadaAbierta(inicio)));
            this.AbrirMenu();
            Esperar(() => Abierta<TiempoInactivo>() != null);
            return Abierta<TiempoInactivo>();
        }

        [Fact]
        public void LongOpenPauseOpensTheIdleWindowWhoseActivityButtonClosesIt()
        {
            string inicio = (Ahora - 900).ToString();
            SesionIniciada(segundos: 1000);
            TiempoInactivo ventana = this.VentanaDeParadaLarga(inicio);

            string hora = DateTimeOffset.FromUnixTimeSeconds(long.Parse(inicio)).ToLocalTime().ToString("HH:mm");
            Assert.Contains(hora, ((Label)Campo(ventana, "msglabel")).Text);
            ((Button)ventana.Controls["boton_1"]).PerformClick();

            Esperar(() => (string)this.ParadaEnServicio(inicio)["usr_par_act_id"] == "1");
            // The 900-second pause is assigned to activity 1 and added to the 1000 seconds, giving
            // about 1900; the upper bound leaves room for the test's own running time.
            Assert.InRange((long)Campo(this.menu, "todaySeconds"), 1900, 1960);
        }

        [Fact]
        public void IdleWindowWithoutACurrentPauseClosesAtOnce()
        {
            SesionIniciada();
            this.AbrirMenu();

            Llamar(this.menu, "AbrirVentanaTiempoInactivo");

            // With no open pause to show, the window closes itself and clears the flag that marks
            // it as open.
            Esperar(() => !(bool)Campo(this.menu, "tiempoInactivoOpen"));
            Assert.Null(Abierta<TiempoInactivo>());
        }

        [Fact]
        public void ActivityThatIsNotWorkKeepsTheIdleSecondsOutAfterAnEarlierPause()
        {
            string inicio = (Ahora - 900).ToString();
            SesionIniciada(segundos: 1000);
            ((Button)this.VentanaDeParadaLarga(inicio).Controls["boton_1"]).PerformClick();
            Esperar(() => Abierta<TiempoInactivo>() == null);
            long segundos = (long)Campo(this.menu, "todaySeconds");

            Llamar(this.menu, "AbrirVentanaTiempoInactivo");
            ((Button)Abierta<TiempoInactivo>().Controls["boton_3"]).PerformClick();

            Esperar(() => (string)this.ParadaEnServicio(inicio)["usr_par_act_id"] == "3");
            // Activity 3 adds nothing, so the count stays within 30 seconds of the value read
            // after the first pause.
            Assert.InRange((long)Campo(this.menu, "todaySeconds"), segundos, segundos + 30);
        }

        [Fact]
        public void FiveIdleMinutesTakenOffByThePauseStayOffWhenTheIdleSecondsAreKept()
        {
            this.servicio = new Servicio();
            SesionIniciada(segundos: 3600);
            this.AbrirMenu();
            // Waits until the first sync has stored the 3600 seconds before idling is simulated.
            Esperar(() => (string)this.servicio.Dia()?["todaySeconds"] == "3600");
            // 301000 ms is 301 seconds, just over five minutes of inactivity before this timer
            // tick.
            long sinActividad = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 301000;
            Fijar(this.menu, "tiempoUltimaActividad", sinActividad);
            Llamar(this.menu, "LanzarAccionesTimerPrincipal", this.menu, EventArgs.Empty);
            // The pause is keyed by the last activity time in seconds, so it starts where the
            // inactivity began.
            string inicio = (sinActividad / 1000).ToString();
            Esperar(() => this.ParadaEnServicio(inicio) != null);
            // The reply to that sync is applied before the user comes back, as it is minutes before.
            Bombear(1000);

            Fijar(this.menu, "tiempoUltimaActividad", DateTimeOffset.Now.ToUnixTimeMilliseconds());
            Llamar(this.menu, "LanzarAccionesTimerPrincipal", this.menu, EventArgs.Empty);
            Esperar(() => Abierta<TiempoInactivo>() != null);
            ((Button)Abierta<TiempoInactivo>().Controls["boton_1"]).PerformClick();

            Esperar(() => (string)this.ParadaEnServicio(inicio)["usr_par_act_id"] == "1");
            // After activity 1 the count is back near the seeded 3600 seconds, within 30 seconds
            // of elapsed test time.
            Assert.InRange((long)Campo(this.menu, "todaySeconds"), 3600, 3630);
        }

        [Fact]
        public void NewDayTakesItsStartAndSecondsFromTheServiceAndKeepsCounting()
        {
            // One second after local midnight, in milliseconds.
            long inicio = new DateTimeOffset(DateTime.Today).ToUnixTimeMilliseconds() + 1000;
            this.servicio = new Servicio(Hoy(campos: new JObject { ["todaySeconds"] = "5000", ["todayStartDate"] = inicio.ToString() }));
            SesionIniciada(segundos: 42);
            // A local start from yesterday makes opening the menu treat today as a new day.
            Settings.Default.todayStartDate = DateTimeOffset.Now.AddDays(-1).ToUnixTimeMilliseconds().ToString();
            this.AbrirMenu();

            // The local 42 seconds are replaced by the service's 5000 together with its start
            // date.
            Esperar(() => Settings.Default.todayStartDate == inicio.ToString() && (long)Campo(this.menu, "todaySeconds") >= 5000);
            Llamar(this.menu, "LanzarAccionesTimerPrincipal", this.menu, EventArgs.Empty);

            // A further timer tick must not lower the count below the service's value.
            Assert.True((long)Campo(this.menu, "todaySeconds") >= 5000);
        }

        /// <summary>
        /// The notification popup once it is on screen, and the title it draws.
        /// </summary>
        private static Form Popup(out string titulo)
        {
            Form popup = null;
            // The popup is recognised as the visible, borderless, topmost form.
            Esperar(() => (popup = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.TopMost && f.FormBorderStyle == FormBorderStyle.None && f.Visible)) != null);
            // The title is not exposed by the form, so it is taken from the target of its Paint
            // handler, looked up in Component.Events under Control's static PaintEvent key and
            // cast to the notifier.
            object pintar = typeof(Control).GetField("PaintEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            EventHandlerList eventos = (EventHandlerList)typeof(Component).GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popup);
            titulo = ((Tulpep.NotificationWindow.PopupNotifier)eventos[pintar].Target).TitleText;
            return popup;
        }

        [Fact]
        public void StartOnANewDayShowsTheNewDayPopup()
        {
            // The service knows today and has no notification: the only popup is the one the start asks for.
            long inicio = new DateTimeOffset(DateTime.Today).ToUnixTimeMilliseconds() + 1000;
            Action<JObject> hoy = Hoy(campos: new JObject { ["todayStartDate"] = inicio.ToString() });
            // Wraps the day seeding to also empty the notifications, so no service notice competes
            // with the new-day popup.
            this.servicio = new Servicio(datos => { hoy(datos); datos["notificaciones"] = new JObject(); });
            SesionIniciada();
            Settings.Default.todayStartDate = DateTimeOffset.Now.AddDays(-1).ToUnixTimeMilliseconds().ToString();
            // Popups are shown only with notifications turned on.
            Settings.Default.usr_notifications = "true";

            this.AbrirMenu();

            Popup(out string titulo);
            Assert.Equal("Hoy es tu nuevo día para datos diarios " + DateTime.Now.ToString("d-M-yyyy"), titulo);
            Esperar(() => Settings.Default.todayStartDate == inicio.ToString());
        }

        [Fact]
        public void ServiceNotificationPopsUpAndAClickOnItOpensTodaysSummary()
        {
            this.servicio = new Servicio();
            SesionIniciada();
            Settings.Default.usr_notifications = "true";
            this.AbrirMenu();

            Form popup = Popup(out string titulo);
            Assert.Equal("Bienvenida", titulo);
            // The click is queued onto the popup's own thread through BeginInvoke instead of being
            // raised from the test.
            popup.BeginInvoke(new Action(() => Llamar(popup, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0))));

            Esperar(() => Abierta<InfoWindow>() != null);
            // Serialised without formatting so an emptied list compares as exactly "[]".
            Assert.Equal("[]", this.servicio.Leer()["notificaciones"]["u7f3a9b1"].ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
