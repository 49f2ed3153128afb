/*
 * Shows an idle-time dialog for the current stop returned by ManejoTiempo, with the time work last
 * happened, how long the stop lasted, and one button per activity stored as JSON in settings.
 * Timestamps are read in the constructor, and activities and buttons are built in OnLoad. Pressing
 * a button may store the stop length in "actualizarSegundos", then passes the last-work timestamp
 * and the activity Id to CerrarParada and closes. A one-second timer closes the dialog unanswered
 * after about four minutes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.Resources;
using System.Configuration;

namespace AlriVia
{
    public partial class TiempoInactivo : Form
    {

        private int segundosTranscurridos = 0;
        /// <summary>
        /// At one tick per second the counter reaches 240 after 240 ticks, and the 241st tick
        /// closes the form, roughly four minutes after it opens.
        /// </summary>
        private const int SEGUNDOS_LIMIT = 240;
        private long seconds = 0;
        private long lastWorkDateTimestamp;
        private string timeHora = string.Empty;
        private string timeCompleto = string.Empty;
        private List<Actividad> listActividades;

        private System.Windows.Forms.Timer timerPrincipal = new System.Windows.Forms.Timer();
        private readonly ManejoTiempo mt;
        private readonly Dictionary<string, string> paradaActual;
        private readonly ResourceManager lang = WinFromStrings.ResourceManager;

        public TiempoInactivo()
        {
            InitializeComponent();
            CenterToScreen();
            InicializarTimer();
            this.FormClosed += new FormClosedEventHandler(Form_Closed);

            welcomelabel.Text = lang.GetString("inactive_welcome", CultureInfo.CurrentCulture);
            this.Text = lang.GetString("inactive_title");
            msglabel.Text = lang.GetString("inactive_msg_origin", CultureInfo.CurrentCulture);


            mt = new ManejoTiempo();
            paradaActual = mt.ObtenerParadaActual();
            // Both timestamps are needed to compute the idle span; without either one the dialog
            // closes as soon as it is shown instead of showing dates.
            if (paradaActual.ContainsKey("lastWorkDateTimestamp") && paradaActual.ContainsKey("paradaFinishDateTimestamp"))
            {
                SetFechas();
            }
            else {
                this.Load += (sender, e) => Close();
            }
        }

        private void InicializarTimer()
        {
            timerPrincipal.Interval = 1000;
            timerPrincipal.Tick += new EventHandler(ActualizarSegundosTranscurridos);
            timerPrincipal.Enabled = true;
        }

        private void SetActividades()
        {
            // Expects a JSON object whose values are activity objects; its keys are ignored. If
            // the setting is empty, listActividades stays null and no buttons are made. Each value
            // is serialized back to JSON and parsed as a JObject, which is the form SetActividad
            // receives.
            if (Properties.Settings.Default["actividades"].ToString() != "")
            {
                string actividades = Properties.Settings.Default["actividades"].ToString();
                listActividades = new List<Actividad>();
                var diccionarioActividades = JsonConvert.DeserializeObject<Dictionary<string, object>>(actividades);
                foreach (KeyValuePair<string, object> item in diccionarioActividades)
                {
                    var actividadJson = JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(item.Value));

                    Actividad act = new Actividad();
                    act.SetActividad(actividadJson);
                    listActividades.Add(act);
                }

            }

        }

        private void SetOptions() {
            // Both times stay empty when SetFechas did not run, so msglabel keeps the
            // "inactive_msg_origin" text; in that case the Load handler added in the constructor
            // has already closed the form.
            if (timeHora.Length > 0 && timeCompleto.Length > 0)
            {
                SetMsgText();
            }
            if (listActividades != null && listActividades.Count > 0)
            {
                SetStopButtons();
            }
        }

        private void SetMsgText() {
            // Joins msg1, a space, the HH:mm time, a comma, msg2, the duration, msg3 and a period,
            // then a line break and a tab before msg4.
            string msg = lang.GetString("inactive_msg_1", CultureInfo.CurrentCulture) + " " + timeHora + ", " + lang.GetString("inactive_msg_2", CultureInfo.CurrentCulture) + " " + timeCompleto + " " + lang.GetString("inactive_msg_3", CultureInfo.CurrentCulture) + ".\n\t" + lang.GetString("inactive_msg_4", CultureInfo.CurrentCulture);
            msglabel.Text = msg;
        }

        private void SetStopButtons() {
            // Buttons start 20 px below msglabel. With its designer bounds of Y 80 and height 70
            // the first button sits at 170, and each next one is 45 px lower (35 height plus a 10
            // gap), giving 170, 215, 260.
            int nextY = (msglabel.Location.Y + msglabel.Height) + 20;
            int nextX = 140;
            for (int i = 0; i < listActividades.Count; i++) {
                // Boton_Action splits this name on '_' and acts only on exactly two parts, so an
                // Id containing '_' makes the button do nothing.
                Button myButton = new Button
                {
                    Name = "boton_" + listActividades[i].Id,
                    Left = nextX,
                    Top = nextY,
                    Width = 300,
                    Height = 35,
                    Text = listActividades[i].Text
                };
                myButton.Click += new EventHandler(Boton_Action);
                this.Controls.Add(myButton);

                nextY += myButton.Height + 10;
            }
             
        }

        private void SetFechas() {
            lastWorkDateTimestamp = long.Parse(paradaActual["lastWorkDateTimestamp"]);
            long paradaFinishTimestamp = long.Parse(paradaActual["paradaFinishDateTimestamp"]);
            // Example: a last-work time of 1000 and a stop finish of 1900 give 900 seconds. The
            // cast to int assumes the span fits in Int32.
            seconds = paradaFinishTimestamp - lastWorkDateTimestamp;
            timeCompleto = new ManejoTiempo().CastSecondsToString((int)seconds);

            // Adding seconds to the Unix epoch gives a DateTime of unspecified kind, and
            // ToLocalTime treats that as UTC, so the hour shown is local time.
            DateTime finalDate = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            finalDate = finalDate.AddSeconds(lastWorkDateTimestamp);
            timeHora = finalDate.ToLocalTime().ToString("HH:mm");
        }

        // ----------------------------------- EVENTOS ------------------------------------

        private void ActualizarSegundosTranscurridos(Object Sender, EventArgs e)
        {
            if (segundosTranscurridos >= SEGUNDOS_LIMIT)
            {
                Close();
            }
            else
            {
                segundosTranscurridos += 1;
            }
        }

        private void Boton_Action(object sender, EventArgs e) {
            string[] parts = ((Button)sender).Name.Split('_');
            // Defaults to saving. Only an activity whose Parada is "N" prevents the seconds from
            // being stored, and if no activity matches the Id the seconds are still saved.
            bool guardarSegundos = true;
            if (parts.Length == 2) {
                foreach (Actividad ac in listActividades)
                {                    
                    if (ac.Id == parts[1])
                    {
                        if (ac.Parada == "N")
                        {
                            guardarSegundos = false;
                        }
                    }
                }

                if (guardarSegundos) {
                    try
                    {
                        Properties.Settings.Default["actualizarSegundos"] = seconds.ToString();
                        Properties.Settings.Default.Save();
                    }
                    catch (System.Configuration.SettingsPropertyNotFoundException s)
                    {
                    Console.WriteLine("Error al guardar variable Boton_Action TiempoInactivo 1 " + s.Message);
                    }
                    catch (Exception ex)
                    {
                    Console.WriteLine("Error al guardar variable Boton_Action TiempoInactivo 2 " + ex.Message);
                    }
                }

                // Runs whether or not the seconds were saved. parts[1] must parse as an int, or
                // Int32.Parse throws before Close is reached.
                mt.CerrarParada(lastWorkDateTimestamp.ToString(), Int32.Parse(parts[1]));
                Close();
            }

        }

        //https://stackoverflow.com/questions/13912128/cross-threading-error-if-another-function-is-call-at-the-onload-event-call-by-th
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Must run before SetOptions, which reads listActividades to decide whether to add
            // buttons.
            SetActividades();
            if (InvokeRequired)
            {
                Invoke(new Action(() => {
                    SetOptions();
                }));
            }
            else
            {
                SetOptions();
            }
        }

        // ----------------------------------- FIN EVENTOS ------------------------------------

        private void Form_Closed(object sender, EventArgs e)
        {
            if (timerPrincipal != null)
            {
                if (timerPrincipal.Enabled)
                {
                    // Disabling the timer stops further ticks, so Close is not called again on the
                    // closed form.
                    timerPrincipal.Enabled = false;
                }
                timerPrincipal = null;
            }
        }

    }
}
