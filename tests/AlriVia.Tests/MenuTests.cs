using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AlriVia.Properties;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AlriVia.Tests
{
    public class MenuTests : Prueba
    {
        private ToolStripMenuItem Item(string nombre)
        {
            return (ToolStripMenuItem)Campo(this.menu, nombre);
        }

        private static JObject ParadasDeHoy()
        {
            JObject dias = JObject.Parse(Settings.Default.diccionarioTiempoTotal);
            return (JObject)dias[DateTime.Now.ToString("d-M-yyyy")]["diccionarioParadasDiarias"];
        }

        [Fact]
        public void StartOpensLoginAndSetsTheRunEntryAndExitEndsTheProgram()
        {
            Settings.Default.UpgradeRequired = true;
            Settings.Default.Save();
            Thread programa = new Thread(() => Llamar(typeof(Program), "Main"));
            programa.SetApartmentState(ApartmentState.STA);
            programa.IsBackground = true;
            programa.Start();

            Esperar(() => Application.OpenForms.OfType<Login>().Any(f => f.Visible) && Application.OpenForms.OfType<Menu>().Any());
            Menu principal = Application.OpenForms.OfType<Menu>().Single();
            Esperar(() => !principal.Visible);
            Assert.False(Settings.Default.UpgradeRequired);
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(RUN_KEY).GetValue("Melrator"));

            NotifyIcon icono = (NotifyIcon)Campo(principal, "notifyIcon");
            principal.Invoke(new Action(() => Llamar(principal, "SalirItem_Click", principal, EventArgs.Empty)));
            Assert.True(programa.Join(10000));
            Assert.Null(icono.Icon);
            // The program's process would end here and take the Login it left open with it; its
            // thread has ended, so nothing else disposes it.
            Application.OpenForms.OfType<Login>().Single().Dispose();
        }

        [Fact]
        public void LoggedInMenuCreatesItsHooksAndCountsOnFromTheSavedSeconds()
        {
            SesionIniciada(segundos: 100);
            this.AbrirMenu();

            Assert.NotNull(Campo(this.menu, "globalKeyboardHook"));
            Assert.NotNull(Campo(this.menu, "globalMouseHook"));
            Assert.True(Item("horasTrabajadasToolStripMenuItem").Available);
            Llamar(this.menu, "ActualizarMenuHoras", this.menu, EventArgs.Empty);
            Assert.Equal("Datos de hoy 00:01:41", Item("horasTrabajadasToolStripMenuItem").Text);
        }

        [Fact]
        public void AStartEarlierTodayIsNoNewDayWhereTheLocalDateIsNotTheUtcDate()
        {
            string zona = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", DateTime.UtcNow.Hour >= 12 ? "Etc/GMT-14" : "Etc/GMT+12");
            TimeZoneInfo.ClearCachedData();
            try
            {
                SesionIniciada(segundos: 500);
                this.AbrirMenu();

                Llamar(this.menu, "LanzarAccionesTimerPrincipal", this.menu, EventArgs.Empty);

                Assert.Equal(500L, (long)Campo(this.menu, "todaySeconds"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zona);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void FiveMinutesWithoutInputRecordsABackdatedPauseAndStopsCounting()
        {
            SesionIniciada(segundos: 3600);
            this.AbrirMenu();
            long ultimaActividad = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 301000;
            Fijar(this.menu, "tiempoUltimaActividad", ultimaActividad);

            Llamar(this.menu, "LanzarAccionesTimerPrincipal", this.menu, EventArgs.Empty);

            Assert.True((bool)Campo(this.menu, "estaEnParada"));
            Assert.Equal("3300", Settings.Default.todaySeconds);
            JObject parada = (JObject)ParadasDeHoy()[(ultimaActividad / 1000).ToString()];
            Assert.Equal("Si", (string)parada["contieneRetraso"]);
            Assert.Null(parada["paradaFinishDateTimestamp"]);
            Llamar(this.menu, "ActualizarMenuHoras", this.menu, EventArgs.Empty);
            Assert.Equal(3300L, (long)Campo(this.menu, "todaySeconds"));
        }

        [Fact]
        public void WindowsVersionIsTheCaptionOfThisMachine()
        {
            string caption = File.ReadLines("/etc/os-release").First(l => l.StartsWith("PRETTY_NAME=")).Substring(12).Trim('"');
            string esperado = string.Join(" ", caption.Split(' ').Where(p => p != "Microsoft" && p != "Windows"));

            Assert.Equal(esperado, Llamar(new RecogidaDatos(), "GetWindowsVersion"));
        }

        [Fact]
        public void LogOutClearsTheSessionAndLogInStartsTrackingAgain()
        {
            this.servicio = new Servicio();
            SesionIniciada();
            this.AbrirMenu();

            Llamar(this.menu, "LogoutItem_Click", this.menu, EventArgs.Empty);

            Assert.Equal("", Settings.Default.usr_hash);
            Assert.Equal("", Settings.Default.diccionarioTiempoTotal);
            Assert.Null(Campo(this.menu, "globalKeyboardHook"));
            Assert.False(((System.Windows.Forms.Timer)Campo(this.menu, "timerSincronizar")).Enabled);
            Login login = Abierta<Login>();
            Assert.NotNull(login);

            ((TextBox)Campo(login, "userBox")).Text = "ana";
            ((TextBox)Campo(login, "passBox")).Text = "ana123";
            ((Button)Campo(login, "loginButton")).PerformClick();
            Esperar(() => Abierta<InfoWindow>() != null);
            Assert.True(((System.Windows.Forms.Timer)Campo(this.menu, "timerSincronizar")).Enabled);
            Assert.NotNull(Campo(this.menu, "globalKeyboardHook"));
        }

        [Fact]
        public void UpdatesShowTheStoreMessage()
        {
            this.AbrirMenu();

            string texto = Mensaje(() => Llamar(this.menu, "UpdatesItem_Click", this.menu, EventArgs.Empty));

            Assert.StartsWith("Esta versión es la versión de Microsoft Store", texto);
        }

        [Fact]
        public void WebMenuShowsTheCardsTheLoginDataAllow()
        {
            SesionIniciada();
            Settings.Default.usuario_ver_tarjeta = "S";
            Settings.Default.usuario_empresa_ver_tarjeta = "S";
            Settings.Default.usuario_empresa_hash = "e5a1c0de";
            Settings.Default.usuario_grupo = "1";
            this.AbrirMenu();
            Assert.Equal(new[] { "TimeKeeper", "Panel de control", "Tarjeta de usuario", "Tarjeta de la empresa" },
                Item("webItem").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

            Settings.Default.usuario_grupo = "2";
            Assert.Equal(3, ((ToolStripMenuItem[])Llamar(this.menu, "setWebItems")).Length);
        }
    }
}
