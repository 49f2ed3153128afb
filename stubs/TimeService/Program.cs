// Stand-in for the time-keeping web service that RecogidaDatos talks to through Conexion. It listens
// on 127.0.0.1 on the port given, answers the four tasks (login, sincronizar_cliente_servidor,
// obtener_datos_dia, obtener_paradas_dia) from one JSON data file, and writes that file back after
// each change. Usage: TimeService.exe PORT DATA_FILE
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TimeService
{
    class Program
    {
        private static string archivoDatos;
        private static JObject datos;

        static void Main(string[] args)
        {
            archivoDatos = args[1];
            datos = JObject.Parse(File.ReadAllText(archivoDatos));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("TimeService en " + listener.Prefixes.First());

            while (true)
            {
                HttpListenerContext contexto = listener.GetContext();
                string cuerpo;
                using (StreamReader lector = new StreamReader(contexto.Request.InputStream, Encoding.UTF8))
                {
                    cuerpo = lector.ReadToEnd();
                }

                byte[] respuesta = Encoding.UTF8.GetBytes(Atender(LeerFormulario(cuerpo)).ToString(Formatting.None));
                contexto.Response.ContentType = "application/json; charset=utf-8";
                contexto.Response.OutputStream.Write(respuesta, 0, respuesta.Length);
                contexto.Response.Close();
            }
        }

        private static JObject LeerFormulario(string cuerpo)
        {
            JObject campos = new JObject();
            foreach (string par in cuerpo.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] partes = par.Split(new[] { '=' }, 2);
                campos[Decodificar(partes[0])] = partes.Length > 1 ? Decodificar(partes[1]) : "";
            }
            return campos;
        }

        private static string Decodificar(string texto)
        {
            return Uri.UnescapeDataString(texto.Replace('+', ' '));
        }

        private static JObject Atender(JObject peticion)
        {
            string tarea = (string)peticion["tarea"];
            if (tarea == "login")
            {
                return Login((string)peticion["user"], (string)peticion["password"]);
            }

            string usrHash = (string)peticion["usr_hash"];
            if (usrHash == null || !((JObject)datos["usuarios"]).Properties().Any(u => (string)u.Value["usr_hash"] == usrHash))
            {
                return Error("Usuario no válido");
            }

            switch (tarea)
            {
                case "sincronizar_cliente_servidor":
                    return Sincronizar(usrHash, JObject.Parse((string)peticion["json_datos"]));
                case "obtener_datos_dia":
                    return ObtenerDatosDia(usrHash, (string)peticion["dia"]);
                case "obtener_paradas_dia":
                    JObject respuesta = new JObject { ["error"] = "No" };
                    AnadirParadas(respuesta, Dia(usrHash, Hoy()));
                    return respuesta;
                default:
                    return Error("Tarea desconocida");
            }
        }

        private static JObject Login(string user, string password)
        {
            JProperty cuenta = ((JObject)datos["usuarios"]).Properties()
                .FirstOrDefault(u => u.Name == user || (string)u.Value["usr_email"] == user);
            if (cuenta == null || (string)cuenta.Value["password"] != password)
            {
                JObject error = Error("Usuario o contraseña incorrectos");
                error["usr_hash"] = "";
                return error;
            }

            JObject usuario = (JObject)cuenta.Value;
            if ((string)usuario["activo"] != "S")
            {
                return new JObject { ["error"] = "Si" };
            }

            JObject empresa = (JObject)datos["empresas"][(string)usuario["emp_hash"]];
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes((string)usuario["usr_email"]));
                return new JObject
                {
                    ["error"] = "No",
                    ["usr_hash"] = usuario["usr_hash"],
                    ["usr_email"] = usuario["usr_email"],
                    ["md5_usr_email"] = string.Concat(hash.Select(b => b.ToString("x2"))),
                    ["emp_nombre"] = empresa["emp_nombre"],
                    ["emp_hash"] = usuario["emp_hash"],
                    ["emp_nombre_completo"] = empresa["emp_nombre_completo"],
                    ["usr_grupo"] = usuario["usr_grupo"],
                    ["usr_vertarjeta"] = usuario["usr_vertarjeta"],
                    ["emp_vertarjeta"] = empresa["emp_vertarjeta"],
                };
            }
        }

        /// <summary>
        /// Records each day the client sends (keyed d-M-yyyy): the larger of the seconds, the
        /// earlier of the starts, each pause by its start and each project interval by project and
        /// start. A pause recorded for the first time with contieneRetraso "Si" takes the five
        /// idle minutes that the client took off its own counter off the stored seconds too,
        /// before the larger is kept. Then answers with today's state.
        /// </summary>
        private static JObject Sincronizar(string usrHash, JObject jsonDatos)
        {
            long segundosCliente = -1;
            foreach (JProperty diaCliente in jsonDatos.Properties())
            {
                JObject cliente = (JObject)diaCliente.Value;
                JObject dia = Dia(usrHash, diaCliente.Name, true);

                long segundos = long.Parse((string)cliente["todaySeconds"] ?? "0");
                if (diaCliente.Name == Hoy())
                {
                    segundosCliente = segundos;
                }
                if (cliente["todayStartDate"] != null && (dia["todayStartDate"] == null || long.Parse((string)cliente["todayStartDate"]) < long.Parse((string)dia["todayStartDate"])))
                {
                    dia["todayStartDate"] = cliente["todayStartDate"];
                }

                long retraso = 0;
                foreach (JProperty parada in ((JObject)cliente["diccionarioParadasDiarias"] ?? new JObject()).Properties())
                {
                    string inicio = (string)parada.Value["lastWorkDateTimestamp"] ?? parada.Name;
                    JObject guardada = (JObject)dia["paradas"][inicio];
                    if (guardada == null && (string)parada.Value["contieneRetraso"] == "Si")
                    {
                        retraso += 5 * 60;
                    }
                    guardada = guardada ?? new JObject();
                    guardada["usr_par_fecha_ini"] = inicio;
                    Copiar(parada.Value, "paradaFinishDateTimestamp", guardada, "usr_par_fecha_fin");
                    Copiar(parada.Value, "act_id", guardada, "usr_par_act_id");
                    dia["paradas"][inicio] = guardada;
                }
                dia["todaySeconds"] = Math.Max(segundos, long.Parse((string)dia["todaySeconds"] ?? "0") - retraso).ToString();

                foreach (JProperty proyecto in ((JObject)cliente["diccionarioProyectosDiarios"] ?? new JObject()).Properties())
                {
                    foreach (JProperty intervalo in ((JObject)proyecto.Value).Properties())
                    {
                        string clave = proyecto.Name + "-" + intervalo.Name;
                        JObject guardado = (JObject)dia["proyectos"][clave] ?? new JObject();
                        guardado["pro_id"] = proyecto.Name;
                        guardado["pro_tiem_fecha_ini"] = (string)intervalo.Value["startDateTimestamp"] ?? intervalo.Name;
                        Copiar(intervalo.Value, "finishDateTimestamp", guardado, "pro_tiem_fecha_fin");
                        dia["proyectos"][clave] = guardado;
                    }
                }
            }

            JObject hoy = Dia(usrHash, Hoy());
            JObject respuesta = new JObject { ["error"] = "No", ["actividades"] = datos["actividades"], ["proyectos"] = ArbolProyectos("0") };
            AnadirProyectos(respuesta, hoy);
            AnadirParadas(respuesta, hoy);

            long segundosServidor = long.Parse((string)hoy["todaySeconds"] ?? "0");
            respuesta["actualizarSegundos"] = segundosCliente >= 0 && segundosServidor > segundosCliente ? "Si" : "No";
            if ((string)respuesta["actualizarSegundos"] == "Si")
            {
                respuesta["segundosNuevoValor"] = segundosServidor.ToString();
            }

            JArray pendientes = (JArray)datos["notificaciones"][usrHash];
            respuesta["notificacion"] = "No";
            if (pendientes != null && pendientes.Count > 0)
            {
                respuesta["notificacion"] = "Si";
                respuesta["notificacion_titulo"] = pendientes[0]["titulo"];
                respuesta["notificacion_descripcion"] = pendientes[0]["descripcion"];
                pendientes.RemoveAt(0);
            }

            Guardar();
            return respuesta;
        }

        private static JObject ObtenerDatosDia(string usrHash, string fecha)
        {
            JObject dia = Dia(usrHash, fecha);
            if (dia["todayStartDate"] == null)
            {
                return Error("No hay datos del día " + fecha);
            }

            long inicio = long.Parse((string)dia["todayStartDate"]);
            JObject respuesta = new JObject
            {
                ["error"] = "No",
                ["usr_hor_inicio"] = DateTimeOffset.FromUnixTimeMilliseconds(inicio).ToLocalTime().ToString("HH:mm"),
                ["usr_hor_inicio_timestamp"] = inicio.ToString(),
                ["segundosTotalesDia"] = (string)dia["todaySeconds"] ?? "0",
                ["proyectos"] = ArbolProyectos("0"),
                ["actividades"] = datos["actividades"],
            };
            AnadirProyectos(respuesta, dia);
            return respuesta;
        }

        /// <summary>
        /// The day's record of one user, created (and kept, when guardar) if missing.
        /// </summary>
        private static JObject Dia(string usrHash, string fecha, bool guardar = false)
        {
            JObject dias = (JObject)(datos["dias"][usrHash] ?? (datos["dias"][usrHash] = new JObject()));
            JObject dia = (JObject)dias[fecha];
            if (dia == null)
            {
                dia = new JObject { ["paradas"] = new JObject(), ["proyectos"] = new JObject() };
                if (guardar)
                {
                    dias[fecha] = dia;
                }
            }
            return dia;
        }

        private static JObject ArbolProyectos(string padre)
        {
            JObject arbol = new JObject();
            foreach (JObject proyecto in ((JObject)datos["proyectos"]).Properties().Select(p => p.Value).Where(p => (string)p["pro_padre"] == padre))
            {
                JObject nodo = (JObject)proyecto.DeepClone();
                JObject hijos = ArbolProyectos((string)proyecto["pro_id"]);
                nodo["contadorSubProyectos"] = hijos.Count.ToString();
                if (hijos.Count > 0)
                {
                    nodo["subProyectos"] = hijos;
                }
                arbol[(string)proyecto["pro_id"]] = nodo;
            }
            return arbol;
        }

        private static void AnadirProyectos(JObject respuesta, JObject dia)
        {
            respuesta["contadorProyectosHoy"] = ((JObject)dia["proyectos"]).Count.ToString();
            respuesta["proyectosHoy"] = dia["proyectos"];
        }

        private static void AnadirParadas(JObject respuesta, JObject dia)
        {
            respuesta["contadorParadasHoy"] = ((JObject)dia["paradas"]).Count.ToString();
            respuesta["paradasHoy"] = dia["paradas"];
        }

        private static void Copiar(JToken origen, string clave, JObject destino, string claveDestino)
        {
            if (origen[clave] != null)
            {
                destino[claveDestino] = origen[clave];
            }
        }

        private static JObject Error(string texto)
        {
            return new JObject { ["error"] = "Si", ["error_txt"] = texto };
        }

        private static string Hoy()
        {
            return DateTime.Now.ToString("d-M-yyyy");
        }

        /// <summary>
        /// The file is replaced in one step, so whoever reads it never sees it half written.
        /// </summary>
        private static void Guardar()
        {
            File.WriteAllText(archivoDatos + ".tmp", datos.ToString(Formatting.Indented));
            File.Replace(archivoDatos + ".tmp", archivoDatos, null);
        }
    }
}
