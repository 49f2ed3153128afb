/*
 * Packs each server request into a dictionary of fields whose "tarea" key names the operation,
 * sends it through one shared Conexion and returns the raw response string unparsed. Apart from
 * Login, requests identify the user by a hash rather than credentials, and the sync request also
 * reports the assembly version and the Windows edition read through WMI.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlriVia
{
    class RecogidaDatos
    {
        /// <summary>
        /// One connection object per RecogidaDatos instance, reused by every request method.
        /// </summary>
        readonly Conexion conexion = new Conexion();

        public async Task<string> Login(string user, string pass)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                    {"tarea", "login"},
                    {"user", user},
                    {"password", pass}
            };

            return await conexion.SendConexion(parameters);
        }

        public async Task<string> ObtenerDatosDia(string userHash, string date)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                    {"tarea", "obtener_datos_dia"},
                    {"usr_hash", userHash },
                    {"dia", date}
            };

            return await conexion.SendConexion(parameters);
        }



        public async Task<string> ObtenerParadasDia(string userHash)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                    {"tarea", "obtener_paradas_dia"},
                    {"usr_hash", userHash }
            };

            return await conexion.SendConexion(parameters);
        }

        public async Task<string> SincronizarClienteServidor(string userHash, string jsonDatosString)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                {"tarea", "sincronizar_cliente_servidor"},
                { "usr_hash", userHash },
                { "dispostivo", "WindowsPC" },
                { "bundle", "com.melrator.AlriVia"},
                { "build", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() },
                { "version", this.GetWindowsVersion() },
                { "json_datos", jsonDatosString }
            };

            return await conexion.SendConexion(parameters);
        }

        /// <summary>
        /// Strips the words "Microsoft" and "Windows" from the WMI OS caption and joins the rest
        /// with single spaces, so "Microsoft Windows 10 Pro" gives "10 Pro"; "10" is returned only
        /// when WMI yields no row or an empty caption.
        /// </summary>
        string GetWindowsVersion()
        {
            string win_version = "10";
            string name = string.Empty;
            System.Management.ManagementObjectSearcher osSearcher = new System.Management.ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
            foreach (var os_info in osSearcher.Get())
            {
                // Only the first result row is read; the loop exits right after it.
                name = os_info["Caption"].ToString();
                break;
            }

            if (name.Length > 0)
            {
                win_version = "";
                var separador = "";
                string[] palabras = name.Split(' ');
                for (int i = 0; i < palabras.Length; i++)
                {
                    if (palabras[i] != "Microsoft" && palabras[i] != "Windows")
                    {
                        win_version += (separador + palabras[i]);
                        // The separator starts empty so the result has no leading space.
                        separador = " ";
                    }
                }
            }
            osSearcher.Dispose();

            return win_version;
        }

    }
}
