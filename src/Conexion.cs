using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace AlriVia
{
    /// <summary>
    /// Posts one task's parameters, form-encoded, to the time-keeping service (the address is the
    /// application setting url_servicio) and returns the body of its reply.
    /// </summary>
    class Conexion
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// When the service cannot be reached, the reply is built in the service's own shape,
        /// {"error":"Si","error_txt":reason}, so each caller takes its usual error path.
        /// </summary>
        public async Task<string> SendConexion(Dictionary<string, string> parameters)
        {
            try
            {
                HttpResponseMessage response = await client.PostAsync(Properties.Settings.Default.url_servicio, new FormUrlEncodedContent(parameters));
                return await response.Content.ReadAsStringAsync();
            }
            catch (HttpRequestException e)
            {
                return JsonConvert.SerializeObject(new Dictionary<string, string>() { { "error", "Si" }, { "error_txt", e.Message } });
            }
        }
    }
}
