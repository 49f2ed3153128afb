/*
 * Tests open the About, summary and preferences windows from the tray menu and check their texts,
 * the settings and the registry run entry they write, and check that real pointer moves reach the
 * menu's activity tracking. Windows are opened through the menu's click handlers and then found
 * among the open forms.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using AlriVia.Properties;
using Microsoft.Win32;
using Xunit;

namespace AlriVia.Tests
{
    public class VentanasTests : Prueba
    {
        private static string[] Textos(Form ventana)
        {
            // Only the form's direct child controls are read, not controls nested inside them.
            return ventana.Controls.Cast<Control>().Select(c => c.Text).ToArray();
        }

        [Fact]
        public void AboutShowsVersionMakerWebAndLicence()
        {
            this.AbrirMenu();

            Llamar(this.menu, "AboutItem_Click", this.menu, EventArgs.Empty);

            string[] textos = Textos(Abierta<About>());
            // The version comes from the assembly that holds Menu.
            Assert.Contains("Versión " + typeof(Menu).Assembly.GetName().Version, textos);
            Assert.Contains("MelraTor", textos);
            Assert.Contains("Página Web: https://timekeeper.example", textos);
            Assert.Contains(WinFromStrings.about_license, textos);
        }

        [Fact]
        public void SummarySaysThereIsNoDataWithoutTodaysEntryOrWithoutTheService()
        {
            // A window built with no session and no service shows "Sin datos".
            using (InfoWindow info = new InfoWindow())
            {
                Assert.Contains("Sin datos", Textos(info));
            }

            // No Servicio is set here, so the logged-in summary also has nothing to report.
            SesionIniciada();
            this.AbrirMenu();
            Llamar(this.menu, "AbrirItem_Click", this.menu, EventArgs.Empty);

            Esperar(() => ((Label)Campo(Abierta<InfoWindow>(), "resumenLabel")).Text == "Sin datos");
        }

        [Fact]
        public void PreferencesSaveTheChoicesAndTheRunEntry()
        {
            // Set to false before opening so the checkbox starts unchecked.
            Settings.Default.usr_open_on_login = "false";
            this.AbrirMenu();
            Llamar(this.menu, "PreferenciasItem_Click", this.menu, EventArgs.Empty);
            Preferencias preferencias = Abierta<Preferencias>();
            CheckBox abrir = (CheckBox)Campo(preferencias, "checkBoxOpen");
            CheckBox notificaciones = (CheckBox)Campo(preferencias, "checkBoxNotif");
            Assert.False(abrir.Checked);
            Assert.False(notificaciones.Checked);

            abrir.Checked = true;
            // Ticking the box saves the setting at once, with no separate save step.
            Assert.Equal("true", Settings.Default.usr_open_on_login);
            Assert.Equal(Application.ExecutablePath, Registry.CurrentUser.OpenSubKey(RUN_KEY).GetValue("Melrator"));

            abrir.Checked = false;
            notificaciones.Checked = true;
            Assert.Equal("false", Settings.Default.usr_open_on_login);
            Assert.Null(Registry.CurrentUser.OpenSubKey(RUN_KEY).GetValue("Melrator"));
            Assert.Equal("true", Settings.Default.usr_notifications);
        }

        [Fact]
        public void PointerMovesReachTheMouseHookAndEndAPause()
        {
            SesionIniciada();
            this.AbrirMenu();
            // Last activity is zeroed and a pause marked, so only a move detected by the hook can
            // change them.
            Fijar(this.menu, "tiempoUltimaActividad", 0L);
            Fijar(this.menu, "estaEnParada", true);
            int x = 0;

            Esperar(() =>
            {
                // Each pass moves the pointer 10 pixels further so every call is a real move, and
                // waits for the command to finish.
                Process.Start("xdotool", "mousemove " + (x += 10) + " 10").WaitForExit();
                return (long)Campo(this.menu, "tiempoUltimaActividad") > 0;
            });
            // A timer tick after detected activity is what ends the pause.
            Llamar(this.menu, "LanzarAccionesTimerPrincipal", this.menu, EventArgs.Empty);

            Assert.False((bool)Campo(this.menu, "estaEnParada"));
        }
    }
}
