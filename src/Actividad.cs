using Newtonsoft.Json.Linq;

namespace AlriVia
{
    /// <summary>
    /// One activity of the service's "actividades": a way to close a pause. Parada "N" means the
    /// idle time does not count as worked.
    /// </summary>
    class Actividad
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Parada { get; set; }

        public void SetActividad(JObject actividad)
        {
            Id = actividad["act_id"].ToString();
            Text = actividad["act_nombre"].ToString();
            Parada = actividad["act_parada"].ToString();
        }
    }
}
