/*
 * Keeps a per-day record of stops and projects inside the application setting
 * "diccionarioTiempoTotal", stored as one JSON object whose keys are local dates in "d-M-yyyy"
 * form. Each public operation loads the whole store through CargarDiccionarioTotal and takes
 * today's entry through ObtenerDiccionarioDiaTotal. It then edits that entry and writes it back
 * through GuardarDiccionarioDiaTotal, which saves the full store via SaveConfigValue. Stops live
 * under today's "diccionarioParadasDiarias", keyed by their start timestamp string, and an entry
 * without "paradaFinishDateTimestamp" counts as still open. The class has no fields, so every call
 * works from the last saved settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using Newtonsoft.Json;

namespace AlriVia
{
    /// <summary>
    ///     Clase.
    /// </summary>
    internal class ManejoTiempo
    {
        /// <summary>
        ///     Método cargar diccionario total.
        /// </summary>
        public Dictionary<string, object> CargarDiccionarioTotal()
        {
            Dictionary<string, object> respuestaDiccionario;
            // An empty setting means nothing has been saved yet, so callers get an empty store
            // instead of a deserialization error.
            if (Properties.Settings.Default["diccionarioTiempoTotal"].ToString() != "")
                respuestaDiccionario =
                    JsonConvert.DeserializeObject<Dictionary<string, object>>(Properties.Settings.Default
                        ["diccionarioTiempoTotal"].ToString());
            else
                respuestaDiccionario = new Dictionary<string, object>();

            // Nested values come back from Json.NET as JSON tokens rather than dictionaries, which
            // is why the methods below re-serialize and deserialize them again to get typed
            // dictionaries.
            return respuestaDiccionario;
        }

        /// <summary>
        ///     Método obtener diccionario dia total.
        /// </summary>
        public Dictionary<string, object> ObtenerDiccionarioDiaTotal()
        {
            // Each call reloads from settings, so the result reflects the last save, not an
            // in-memory copy.
            var diccionarioTotal = CargarDiccionarioTotal();
            var respuestaDiccionario = new Dictionary<string, object>();
            // Local time with no leading zeros on day or month. This format must match the one in
            // GuardarDiccionarioDiaTotal, or today's entry would be written under one key and read
            // under another.
            var fechaHoy = DateTime.Now.ToString("d-M-yyyy");

            if (diccionarioTotal.ContainsKey(fechaHoy))
            {
                // Turns the stored token back into JSON text so it can be deserialized as a plain
                // string-keyed dictionary.
                var respuesta = JsonConvert.SerializeObject(diccionarioTotal[fechaHoy]);

                if (respuesta != null && respuesta.Length > 0)
                    respuestaDiccionario = JsonConvert.DeserializeObject<Dictionary<string, object>>(respuesta);
            }

            // Returns an empty dictionary when there is no entry for today, so a new day starts
            // with no stops or projects.
            return respuestaDiccionario;
        }

        /// <summary>
        ///     Guardar diccionario dia total.
        /// </summary>
        public void GuardarDiccionarioDiaTotal(Dictionary<string, object> diccionarioDiaActual)
        {
            // Computed at save time, so an entry read just before local midnight and saved just
            // after it lands under the new day's key.
            var fechaHoy = DateTime.Now.ToString("d-M-yyyy");
            var diccionarioTotal = CargarDiccionarioTotal();
            // Replaces today's entry as a whole and leaves every other day's entry untouched.
            // Reloading the store here keeps any changes saved since the caller read it, except to
            // today's entry.
            diccionarioTotal[fechaHoy] = diccionarioDiaActual;
            SaveConfigValue("diccionarioTiempoTotal", JsonConvert.SerializeObject(diccionarioTotal));
        }

        /// <summary>
        ///     Obtener parada actual.
        /// </summary>
        public Dictionary<string, string> ObtenerParadaActual()
        {
            // Finds the stop with the greatest numeric start key, which is the most recently
            // started stop.
            var diccionarioDiaTotal = ObtenerDiccionarioDiaTotal();
            var parada = new Dictionary<string, string>();
            // Starts at zero so the first parsed key always wins the first comparison.
            long ultimoTimestamp = 0;

            if (diccionarioDiaTotal.ContainsKey("diccionarioParadasDiarias"))
            {
                var valor = JsonConvert.SerializeObject(diccionarioDiaTotal["diccionarioParadasDiarias"]);

                if (valor != null && valor.Length > 0)
                    foreach (var keyValuePair in
                        JsonConvert.DeserializeObject<Dictionary<string, object>>(valor))
                    {
                        var diccionarioParsed =
                            JsonConvert.DeserializeObject<Dictionary<string, string>>(
                                JsonConvert.SerializeObject(keyValuePair.Value));
                        // Because the check is >=, a later entry with an equal key replaces an
                        // earlier one. With keys "1700000000" and "1700000300", the second is
                        // kept.
                        if (int.Parse(keyValuePair.Key) >= ultimoTimestamp)
                        {
                            parada = diccionarioParsed;
                            ultimoTimestamp = int.Parse(keyValuePair.Key);
                        }
                    }
            }

            // Empty when today has no stops.
            return parada;
        }

        /// <summary>
        ///     Cerrar paradas sin cerrar dia.
        /// </summary>
        public void CerrarParadasSinCerrarDia()
        {
            // Stamps the current time on every stop that has no finish time. Stops that already
            // have one are copied over unchanged.
            var diccionarioDiaTotal = ObtenerDiccionarioDiaTotal();


            // If today has no stops dictionary, nothing is saved.
            if (diccionarioDiaTotal.ContainsKey("diccionarioParadasDiarias"))
            {
                var valorDict = JsonConvert.SerializeObject(diccionarioDiaTotal["diccionarioParadasDiarias"]);

                if (valorDict != null && valorDict.Length > 0)
                {
                    var parsedDict =
                        JsonConvert.DeserializeObject<Dictionary<string, object>>(valorDict);
                    var newDict = new Dictionary<string, object>();

                    foreach (var keyValuePair in parsedDict)
                    {
                        var diccionarioParsed =
                            JsonConvert.DeserializeObject<Dictionary<string, string>>(
                                JsonConvert.SerializeObject(keyValuePair.Value));

                        newDict[keyValuePair.Key] = diccionarioParsed;

                        if (!diccionarioParsed.ContainsKey("paradaFinishDateTimestamp"))
                        {
                            // Dividing milliseconds by 1000 truncates to whole seconds. For
                            // example, 1700000000999 ms becomes 1700000000.
                            var unixTimestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds() / 1000; // segundos

                            diccionarioParsed["paradaFinishDateTimestamp"] = unixTimestamp.ToString();
                            newDict[keyValuePair.Key] = diccionarioParsed;
                        }
                    }

                    // Swaps in the rebuilt dictionary, whose entries are typed string
                    // dictionaries, before saving the whole day.
                    diccionarioDiaTotal["diccionarioParadasDiarias"] = newDict;
                    GuardarDiccionarioDiaTotal(diccionarioDiaTotal);
                }
            }
        }

        /// <summary>
        ///     Comprobar si existe parada sin cerrar dia actual.
        /// </summary>
        public bool ComprobarSiExisteParadaSinCerrarDiaActual()
        {
            // Reports whether any stop today lacks a finish timestamp, meaning it was opened, for
            // example by CrearParada, and not yet closed.
            var diccionarioDiaTotal = ObtenerDiccionarioDiaTotal();
            var existeParada = false;

            if (diccionarioDiaTotal.ContainsKey("diccionarioParadasDiarias"))
            {
                var valorDict = JsonConvert.SerializeObject(diccionarioDiaTotal["diccionarioParadasDiarias"]);

                if (valorDict != null && valorDict.Length > 0)
                {
                    var parsedDict =
                        JsonConvert.DeserializeObject<Dictionary<string, object>>(valorDict);


                    foreach (var keyValuePair in parsedDict)
                    {
                        var diccionarioParsed =
                            JsonConvert.DeserializeObject<Dictionary<string, string>>(
                                JsonConvert.SerializeObject(keyValuePair.Value));

                        // The loop keeps going after a match, but the result is only ever turned
                        // from false to true.
                        if (!diccionarioParsed.ContainsKey("paradaFinishDateTimestamp")) existeParada = true;
                    }
                }
            }

            return existeParada;
        }

        /// <summary>
        ///     Cerrar parada.
        /// </summary>
        public void CerrarParada(string fechaInicioTimeStamp, int tipoParada)
        {
            // Overwrites the stop keyed by fechaInicioTimeStamp with a closed record carrying
            // tipoParada and the current time. The stop's previous fields are not carried over.
            var diccionarioDiaTotal = ObtenerDiccionarioDiaTotal();

            // When today has no stops dictionary, no stop is written, but today's entry is still
            // saved below.
            if (diccionarioDiaTotal.ContainsKey("diccionarioParadasDiarias"))
            {
                var valor = JsonConvert.SerializeObject(diccionarioDiaTotal["diccionarioParadasDiarias"]);

                if (valor != null && valor.Length > 0)
                {
                    // lastWorkDate is stored in milliseconds and lastWorkDateTimestamp in seconds.
                    // From 1700000000123 ms they become "1700000000123" and "1700000000".
                    var dateTimestampAhora = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    var dateTimestampLastTime = dateTimestampAhora / 1000; // segundos

                    var parsedDict =
                        JsonConvert.DeserializeObject<Dictionary<string, object>>(valor);

                    var diccionarioParada = new Dictionary<string, string>
                    {
                        { "contieneRetraso", "No" },
                        { "lastWorkDateTimestamp", fechaInicioTimeStamp },
                        { "act_id", tipoParada.ToString() },
                        { "paradaFinishDateTimestamp", dateTimestampLastTime.ToString() }
                    };

                    if (parsedDict.ContainsKey(fechaInicioTimeStamp))
                        parsedDict.Remove(fechaInicioTimeStamp);

                    // Whether or not the key existed before, the stop now holds only the four
                    // fields built above.
                    parsedDict[fechaInicioTimeStamp] = diccionarioParada;

                    diccionarioDiaTotal["lastWorkDateTimestamp"] =
                        dateTimestampLastTime.ToString();
                    diccionarioDiaTotal["lastWorkDate"] =
                        dateTimestampAhora.ToString();

                    diccionarioDiaTotal["diccionarioParadasDiarias"] = parsedDict;
                }
            }


            // Runs even when no stop was touched, which writes today's entry into the store,
            // creating an empty one if it was missing.
            GuardarDiccionarioDiaTotal(diccionarioDiaTotal);
        }

        /// <summary>
        ///     Crear cerrar parada.
        /// </summary>
        public void CrearCerrarParada(string dateComienzoParada, int tipoParada)
        {
            // Records a stop that is already closed. Unlike CerrarParada, it creates the stops
            // dictionary when today has none.
            var diccionarioDiaTotal = ObtenerDiccionarioDiaTotal();
            Dictionary<string, object> parsedDictParadasDiarias;


            if (diccionarioDiaTotal.ContainsKey("diccionarioParadasDiarias"))
            {
                var diccionarioParadasDiarias =
                    JsonConvert.SerializeObject(diccionarioDiaTotal["diccionarioParadasDiarias"]);

                if (diccionarioParadasDiarias != null && diccionarioParadasDiarias.Length > 0)
                    parsedDictParadasDiarias =
                        JsonConvert.DeserializeObject<Dictionary<string, object>>(diccionarioParadasDiarias);
                else
                    parsedDictParadasDiarias = new Dictionary<string, object>();
            }
            else
            {
                parsedDictParadasDiarias = new Dictionary<string, object>();
            }

            var dateTimestampAhora = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            var dateTimestampLastTime = dateTimestampAhora / 1000; // segundos

            var diccionarioParada = new Dictionary<string, string>
            {
                { "contieneRetraso", "No" },
                { "lastWorkDateTimestamp", dateComienzoParada },
                { "act_id", tipoParada.ToString() },
                { "paradaFinishDateTimestamp", dateTimestampLastTime.ToString() }
            };

            // A stop with the same start key is replaced.
            parsedDictParadasDiarias[dateComienzoParada] = diccionarioParada;

            // Updates the day's last-work markers in the same two units as CerrarParada: seconds
            // and milliseconds.
            diccionarioDiaTotal["lastWorkDateTimestamp"] =
                dateTimestampLastTime.ToString();
            diccionarioDiaTotal["lastWorkDate"] =
                dateTimestampAhora.ToString();

            diccionarioDiaTotal["diccionarioParadasDiarias"] = parsedDictParadasDiarias;

            GuardarDiccionarioDiaTotal(diccionarioDiaTotal);
        }

        /// <summary>
        ///     Crear parada.
        /// </summary>
        public void CrearParada(long dateComienzoParada, int tipoParada)
        {
            // Records an open stop with no finish timestamp.
            // ComprobarSiExisteParadaSinCerrarDiaActual will then report it, and
            // CerrarParadasSinCerrarDia or CerrarParada can close it.
            var diccionarioDiaTotal = ObtenerDiccionarioDiaTotal();
            Dictionary<string, object> parsedDictParadasDiarias;

            if (diccionarioDiaTotal.ContainsKey("diccionarioParadasDiarias"))
            {
                var diccionarioParadasDiarias =
                    JsonConvert.SerializeObject(diccionarioDiaTotal["diccionarioParadasDiarias"]);

                if (diccionarioParadasDiarias != null && diccionarioParadasDiarias.Length > 0)
                    parsedDictParadasDiarias =
                        JsonConvert.DeserializeObject<Dictionary<string, object>>(diccionarioParadasDiarias);
                else
                    parsedDictParadasDiarias = new Dictionary<string, object>();
            }
            else
            {
                parsedDictParadasDiarias = new Dictionary<string, object>();
            }

            var diccionarioParada = new Dictionary<string, string>
            {
                { "contieneRetraso", "No" },
                { "lastWorkDateTimestamp", dateComienzoParada.ToString() }
            };

            // A tipoParada of 0 stores no act_id at all, so readers must not assume the field is
            // present.
            if (tipoParada != 0)
            {
                diccionarioParada["act_id"] = tipoParada.ToString();
            }

            // The key is the start value's decimal text, the same form ObtenerParadaActual parses
            // back with int.Parse.
            parsedDictParadasDiarias[dateComienzoParada.ToString()] = diccionarioParada;


            // Unlike the closing methods, this leaves lastWorkDate and lastWorkDateTimestamp
            // unchanged.
            diccionarioDiaTotal["diccionarioParadasDiarias"] = parsedDictParadasDiarias;

            GuardarDiccionarioDiaTotal(diccionarioDiaTotal);
        }

        /// <summary>
        ///     Borrar paradas procesadas hoy.
        /// </summary>
        public void BorrarParadasProcesadasHoy()
        {
            // Removes stops that finished at least 300 seconds ago. Open stops and stops closed
            // more recently are kept.
            var diccionarioDiaTotal = ObtenerDiccionarioDiaTotal();

            if (diccionarioDiaTotal.ContainsKey("diccionarioParadasDiarias"))
            {
                var valor = JsonConvert.SerializeObject(diccionarioDiaTotal["diccionarioParadasDiarias"]);

                if (valor != null && valor.Length > 0)
                {
                    var parsedDict =
                        JsonConvert.DeserializeObject<Dictionary<string, object>>(valor);
                    var paradasAEliminar = new ArrayList();

                    foreach (var keyValuePair in parsedDict)
                    {
                        var diccionarioParsed =
                            JsonConvert.DeserializeObject<Dictionary<string, string>>(
                                JsonConvert.SerializeObject(keyValuePair.Value));

                        // Stops without a finish time are never selected, so open stops survive
                        // this cleanup.
                        if (diccionarioParsed.ContainsKey("paradaFinishDateTimestamp"))
                        {
                            var paradaFinishDateTimestampSegundos =
                                Convert.ToInt64(diccionarioParsed["paradaFinishDateTimestamp"]); //segundos
                            // Read on each iteration, so all entries are compared against a
                            // current time in seconds.
                            var unixTimestampAhora =
                                DateTimeOffset.Now.ToUnixTimeMilliseconds() / 1000; // segundos

                            // With a finish time of 1700000000, a now of 1700000299 gives 299 and
                            // the stop is kept. A now of 1700000300 gives 300 and it is removed.
                            if (unixTimestampAhora - paradaFinishDateTimestampSegundos >= 300) //5 minutos
                                paradasAEliminar.Add(keyValuePair.Key);
                        }
                    }

                    // Keys are collected first and removed afterwards, because removing from a
                    // Dictionary while enumerating it throws InvalidOperationException.
                    if (paradasAEliminar.Count > 0) parsedDict = RemoveObjectByKey(parsedDict, paradasAEliminar);

                    diccionarioDiaTotal["diccionarioParadasDiarias"] = parsedDict;

                    GuardarDiccionarioDiaTotal(diccionarioDiaTotal);
                }
            }
        }

        /// <summary>
        ///     Borrar paradas hoy.
        /// </summary>
        public void BorrarParadasHoy()
        {
            // Removes every stop for today but keeps the "diccionarioParadasDiarias" key, holding
            // an empty dictionary.
            var diccionarioDiaTotal = ObtenerDiccionarioDiaTotal();

            if (diccionarioDiaTotal.ContainsKey("diccionarioParadasDiarias"))
            {
                var valor = JsonConvert.SerializeObject(diccionarioDiaTotal["diccionarioParadasDiarias"]);

                if (valor != null && valor.Length > 0)
                {
                    var paradasAEliminar = new ArrayList();

                    var parsedDict =
                        JsonConvert.DeserializeObject<Dictionary<string, object>>(valor);

                    foreach (var keyValuePair in parsedDict) paradasAEliminar.Add(keyValuePair.Key);

                    if (paradasAEliminar.Count > 0) parsedDict = RemoveObjectByKey(parsedDict, paradasAEliminar);

                    diccionarioDiaTotal["diccionarioParadasDiarias"] = parsedDict;

                    GuardarDiccionarioDiaTotal(diccionarioDiaTotal);
                }
            }
        }

        /// <summary>
        ///     Comprobar si existe parada en diccionario.
        /// </summary>
        public bool ComprobarSiExisteParadaEnDiccionario(string fechaInicioTimestamp)
        {
            // Compares keys by exact string equality, so "0170" and "170" are different stops.
            var diccionarioDiaTotal = ObtenerDiccionarioDiaTotal();
            var existeParada = false;

            if (diccionarioDiaTotal.ContainsKey("diccionarioParadasDiarias"))
            {
                var valor = JsonConvert.SerializeObject(diccionarioDiaTotal["diccionarioParadasDiarias"]);

                if (valor != null && valor.Length > 0)
                {
                    var parsedDict =
                        JsonConvert.DeserializeObject<Dictionary<string, object>>(valor);

                    foreach (var keyValuePair in parsedDict)
                        if (keyValuePair.Key == fechaInicioTimestamp)
                            existeParada = true;
                }
            }

            return existeParada;
        }

        /// <summary>
        ///     Borrar parada.
        /// </summary>
        public void BorrarParada(string fechaInicioTimestamp)
        {
            // Removes the single stop keyed by fechaInicioTimestamp. If no key matches, the day is
            // still saved unchanged.
            var diccionarioDiaTotal = ObtenerDiccionarioDiaTotal();

            if (diccionarioDiaTotal.ContainsKey("diccionarioParadasDiarias"))
            {
                var valor = JsonConvert.SerializeObject(diccionarioDiaTotal["diccionarioParadasDiarias"]);

                if (valor != null && valor.Length > 0)
                {
                    var parsedDict =
                        JsonConvert.DeserializeObject<Dictionary<string, object>>(valor);
                    var paradasAEliminar = new ArrayList();

                    foreach (var keyValuePair in parsedDict)
                        if (keyValuePair.Key == fechaInicioTimestamp)
                            paradasAEliminar.Add(keyValuePair.Key);


                    if (paradasAEliminar.Count > 0) parsedDict = RemoveObjectByKey(parsedDict, paradasAEliminar);

                    diccionarioDiaTotal["diccionarioParadasDiarias"] = parsedDict;

                    GuardarDiccionarioDiaTotal(diccionarioDiaTotal);
                }
            }
        }

        /// <summary>
        ///     Borrar proyectos procesados hoy.
        /// </summary>
        public void BorrarProyectosProcesadosHoy()
        {
            // Removes every entry under "diccionarioProyectosDiarios", whatever its contents, and
            // keeps the key with an empty dictionary.
            var diccionarioDiaTotal = ObtenerDiccionarioDiaTotal();

            if (diccionarioDiaTotal.ContainsKey("diccionarioProyectosDiarios"))
            {
                var valor = JsonConvert.SerializeObject(diccionarioDiaTotal["diccionarioProyectosDiarios"]);

                if (valor != null && valor.Length > 0)
                {
                    var parsedDict =
                        JsonConvert.DeserializeObject<Dictionary<string, object>>(valor);
                    var proyectosAEliminar = new ArrayList();

                    foreach (var keyValuePair in parsedDict) proyectosAEliminar.Add(keyValuePair.Key);

                    if (proyectosAEliminar.Count > 0)
                        parsedDict = RemoveObjectByKey(parsedDict, proyectosAEliminar);

                    diccionarioDiaTotal["diccionarioProyectosDiarios"] = parsedDict;

                    GuardarDiccionarioDiaTotal(diccionarioDiaTotal);
                }
            }
        }

        /// <summary>
        ///     Remueve la object by key.
        /// </summary>
        public Dictionary<string, object> RemoveObjectByKey(Dictionary<string, object> diccionario, ArrayList keys)
        {
            // Mutates the dictionary passed in and returns that same instance. Each element of
            // keys is cast to string, so a non-string element throws InvalidCastException, and
            // absent keys are ignored.
            foreach (string keyAEliminar in keys) diccionario.Remove(keyAEliminar);

            return diccionario;
        }

        /// <summary>
        /// Reads a refresh interval in seconds from settings.
        /// </summary>
        public long SegundosActualizar()
        {
            // An empty setting gives 0. A non-numeric value makes long.Parse throw
            // FormatException.
            long respuesta = 0;

            if (Properties.Settings.Default["actualizarSegundos"].ToString() != "")
                respuesta = long.Parse(Properties.Settings.Default["actualizarSegundos"].ToString());

            return respuesta;
        }

        /// <summary>
        /// Writes one setting and persists all settings.
        /// </summary>
        private void SaveConfigValue(string key, string value)
        {
            try
            {
                Properties.Settings.Default[key] = value;
                Properties.Settings.Default.Save();
            }
            catch (SettingsPropertyNotFoundException ex1)
            {
                // Failures are written to the console and swallowed, so callers such as
                // GuardarDiccionarioDiaTotal cannot tell that a save did not happen.
                Console.WriteLine("Error al guardar variable SaveConfigValue ManejoTiempo 1 " + ex1.Message);
            }
            catch (Exception ex2)
            {
                Console.WriteLine("Error al guardar variable SaveConfigValue ManejoTiempo 2 " + ex2.Message);
            }
        }

        /// <summary>
        /// Formats a duration as hours, minutes and seconds, each padded to at least two digits.
        /// For example, 3725 gives "01:02:05".
        /// </summary>
        public string CastSecondsToString(int secs)
        {
            var respuesta = "";

            // Hours are not wrapped at 24, so 360000 seconds gives "100:00:00".
            var hours = secs / 3600;
            var minutes = (secs % 3600) / 60;
            // (secs % 3600) % 60 equals secs % 60, taking the seconds left after whole minutes.
            var seconds = (secs % 3600) % 60;


            if (hours < 10) respuesta += "0";
            respuesta += hours + ":";

            if (minutes < 10) respuesta += "0";
            respuesta += minutes + ":";

            if (seconds < 10) respuesta += "0";
            respuesta += seconds;

            return respuesta;
        }
    }
}
