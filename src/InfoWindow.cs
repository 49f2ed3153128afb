/*
 * Shows today's start time and worked hours from the local day record that
 * ManejoTiempo.ObtenerDiccionarioDiaTotal returns. The project and pause counts are then fetched
 * from the service on a thread-pool thread and written back on the UI thread. The constructor
 * builds the controls before SetTexts fills them. When the local record has no todaySeconds, only
 * the no-data line is shown and nothing is requested. ContarProyectosParadas waits for both
 * replies before it sets the summary label once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace AlriVia
{
    /// <summary>
    /// Today's summary: the start and the hours from today's entry of diccionarioTiempoTotal, the
    /// projects and pauses as the service holds them.
    /// </summary>
    public class InfoWindow : Form
    {
        private readonly ResourceManager lang = WinFromStrings.ResourceManager;
        private readonly ManejoTiempo timeFunctions = new ManejoTiempo();
        private readonly RecogidaDatos recogidaDatos = new RecogidaDatos();

        private Label title;
        private Label inicioLabel;
        private Label horasLabel;
        private Label resumenLabel;

        public InfoWindow()
        {
            InitializeComponent();
            this.SetTexts();
        }

        private void SetTexts()
        {
            this.title.Text = lang.GetString("menu_today", CultureInfo.CurrentCulture);
            Dictionary<string, object> dia = this.timeFunctions.ObtenerDiccionarioDiaTotal();
            // Without todaySeconds, horasLabel and resumenLabel keep their empty text and no
            // request is sent.
            if (!dia.ContainsKey("todaySeconds"))
            {
                this.inicioLabel.Text = lang.GetString("info_no_data", CultureInfo.CurrentCulture);
                return;
            }

            // todayStartDate is in Unix milliseconds; the start is shown in local time.
            string inicio = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(dia["todayStartDate"].ToString())).ToLocalTime().ToString("HH:mm");
            this.inicioLabel.Text = lang.GetString("info_init_hour", CultureInfo.CurrentCulture) + ": " + inicio;
            // int.Parse throws if the stored value is not a whole number in int range.
            this.horasLabel.Text = lang.GetString("info_total_hours", CultureInfo.CurrentCulture) + ": " + this.timeFunctions.CastSecondsToString(int.Parse(dia["todaySeconds"].ToString()));

            // The local dictionaries hold only what is still to be sent, so the counts come from
            // the service.
            this.resumenLabel.Text = lang.GetString("info_loading", CultureInfo.CurrentCulture);
            string usrHash = Properties.Settings.Default["usr_hash"].ToString();
            // This is not awaited, so the constructor returns and the form shows the loading text
            // while both requests run.
            Task.Run(async () =>
            {
                await this.ContarProyectosParadas(usrHash);
            });
        }

        /// <summary>
        /// Runs on a thread-pool thread: contadorProyectosHoy from obtener_datos_dia and
        /// contadorParadasHoy from obtener_paradas_dia. An error reply from either shows
        /// info_no_data.
        /// </summary>
        private async Task ContarProyectosParadas(string usrHash)
        {
            // The day is given as d-M-yyyy, so day and month have no leading zeros. The paradas
            // request is sent only after this reply has arrived.
            JObject datosDia = JObject.Parse(await this.recogidaDatos.ObtenerDatosDia(usrHash, DateTime.Now.ToString("d-M-yyyy")));
            JObject paradasDia = JObject.Parse(await this.recogidaDatos.ObtenerParadasDia(usrHash));

            string resumen = lang.GetString("info_no_data", CultureInfo.CurrentCulture);
            // Both replies must say "No". A reply of "Si" from either, including the one Conexion
            // builds when the service cannot be reached, leaves the summary at info_no_data.
            if ((string)datosDia["error"] == "No" && (string)paradasDia["error"] == "No")
            {
                int proyectos = int.Parse(datosDia["contadorProyectosHoy"].ToString());
                int paradas = int.Parse(paradasDia["contadorParadasHoy"].ToString());
                // The singular text is used only for exactly 1. For example, 1 project and 3
                // pauses give "1 " + info_project + ", 3 " + info_stops, and 0 takes the plural.
                resumen = proyectos + " " + lang.GetString(proyectos == 1 ? "info_project" : "info_projects", CultureInfo.CurrentCulture)
                    + ", " + paradas + " " + lang.GetString(paradas == 1 ? "info_stop" : "info_stops", CultureInfo.CurrentCulture);
            }

            // The labels belong to the UI thread. After the awaits this code runs on a pool
            // thread, so the text is set through Invoke, which waits until the UI thread has
            // applied it.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() =>
                {
                    this.resumenLabel.Text = resumen;
                }));
            }
            else
            {
                this.resumenLabel.Text = resumen;
            }
        }

        private void InitializeComponent()
        {
            this.title = new Label();
            this.inicioLabel = new Label();
            this.horasLabel = new Label();
            this.resumenLabel = new Label();
            this.SuspendLayout();
            // 
            // title
            // 
            this.title.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.title.Location = new Point(100, 40);
            this.title.Name = "title";
            this.title.Size = new Size(380, 40);
            this.title.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // inicioLabel, horasLabel, resumenLabel
            // 
            Label[] lineas = { this.inicioLabel, this.horasLabel, this.resumenLabel };
            for (int i = 0; i < lineas.Length; i++)
            {
                lineas[i].Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
                lineas[i].Location = new Point(100, 110 + i * 40);
                lineas[i].Size = new Size(380, 25);
                lineas[i].TabIndex = i;
            }
            this.inicioLabel.Name = "inicioLabel";
            this.horasLabel.Name = "horasLabel";
            this.resumenLabel.Name = "resumenLabel";
            // 
            // InfoWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(584, 361);
            this.Controls.AddRange(new Control[] { this.title, this.inicioLabel, this.horasLabel, this.resumenLabel });
            this.MinimumSize = new Size(600, 400);
            this.Name = "InfoWindow";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "TimeKeeper";
            this.ResumeLayout(false);
        }
    }
}
