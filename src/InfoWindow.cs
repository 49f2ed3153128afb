using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace AlriVia
{
    /// <summary>
    /// Today's summary, read from today's entry of diccionarioTiempoTotal.
    /// </summary>
    public class InfoWindow : Form
    {
        private readonly ResourceManager lang = WinFromStrings.ResourceManager;
        private readonly ManejoTiempo timeFunctions = new ManejoTiempo();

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
            if (!dia.ContainsKey("todaySeconds"))
            {
                this.inicioLabel.Text = lang.GetString("info_no_data", CultureInfo.CurrentCulture);
                return;
            }

            // todayStartDate is in Unix milliseconds; the start is shown in local time.
            string inicio = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(dia["todayStartDate"].ToString())).ToLocalTime().ToString("HH:mm");
            this.inicioLabel.Text = lang.GetString("info_init_hour", CultureInfo.CurrentCulture) + ": " + inicio;
            this.horasLabel.Text = lang.GetString("info_total_hours", CultureInfo.CurrentCulture) + ": " + this.timeFunctions.CastSecondsToString(int.Parse(dia["todaySeconds"].ToString()));

            int proyectos = Contar(dia, "diccionarioProyectosDiarios");
            int paradas = Contar(dia, "diccionarioParadasDiarias");
            this.resumenLabel.Text = proyectos + " " + lang.GetString(proyectos == 1 ? "info_project" : "info_projects", CultureInfo.CurrentCulture)
                + ", " + paradas + " " + lang.GetString(paradas == 1 ? "info_stop" : "info_stops", CultureInfo.CurrentCulture);
        }

        private static int Contar(Dictionary<string, object> dia, string key)
        {
            return dia.ContainsKey(key) ? ((JObject)dia[key]).Count : 0;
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
