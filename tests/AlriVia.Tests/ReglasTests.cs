using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AlriVia.Tests
{
    /// <summary>
    /// The rules of ManejoTiempo and Proyecto that the pause, day and project jobs rest on.
    /// </summary>
    public class ReglasTests : Prueba
    {
        private readonly ManejoTiempo tiempo = new ManejoTiempo();

        private Dictionary<string, Dictionary<string, string>> Paradas()
        {
            string paradas = JsonConvert.SerializeObject(this.tiempo.ObtenerDiccionarioDiaTotal()["diccionarioParadasDiarias"]);
            return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(paradas);
        }

        [Fact]
        public void PausesOpenThenCloseAndTheLatestIsTheCurrentOne()
        {
            long primera = Ahora - 900, segunda = Ahora - 400;
            this.tiempo.CrearParada(segunda, 0);
            this.tiempo.CrearParada(primera, 0);

            Assert.True(this.tiempo.ComprobarSiExisteParadaSinCerrarDiaActual());
            Assert.Equal(segunda.ToString(), this.tiempo.ObtenerParadaActual()["lastWorkDateTimestamp"]);

            this.tiempo.CerrarParadasSinCerrarDia();
            Assert.False(this.tiempo.ComprobarSiExisteParadaSinCerrarDiaActual());

            this.tiempo.CerrarParada(primera.ToString(), 3);
            Assert.Equal("3", this.Paradas()[primera.ToString()]["act_id"]);
            Assert.False(this.Paradas()[segunda.ToString()].ContainsKey("act_id"));
        }

        [Fact]
        public void ClosedPausesAreRemovedFiveMinutesAfterTheirEndAndOpenOnesStay()
        {
            Func<long?, Dictionary<string, string>> parada = fin => fin == null
                ? new Dictionary<string, string> { ["lastWorkDateTimestamp"] = "1" }
                : new Dictionary<string, string> { ["lastWorkDateTimestamp"] = "1", ["paradaFinishDateTimestamp"] = fin.ToString() };
            this.tiempo.GuardarDiccionarioDiaTotal(new Dictionary<string, object>
            {
                ["diccionarioParadasDiarias"] = new Dictionary<string, object> { ["1"] = parada(Ahora - 300), ["2"] = parada(Ahora - 298), ["3"] = parada(null) }
            });

            this.tiempo.BorrarParadasProcesadasHoy();

            Assert.Equal(new[] { "2", "3" }, this.Paradas().Keys.OrderBy(k => k));
        }

        [Fact]
        public void SecondsAreShownAsHoursMinutesAndSeconds()
        {
            Assert.Equal("00:00:59", this.tiempo.CastSecondsToString(59));
            Assert.Equal("01:02:05", this.tiempo.CastSecondsToString(3725));
            Assert.Equal("100:00:00", this.tiempo.CastSecondsToString(360000));
        }

        [Fact]
        public void ProjectTreeGivesEachSubprojectItsOwnListOfParents()
        {
            JObject arbol = JObject.Parse(@"{ '1': { pro_id: '1', pro_padre: '0', pro_nombre: 'A', contadorSubProyectos: '2', subProyectos: {
                '2': { pro_id: '2', pro_padre: '1', pro_nombre: 'B', contadorSubProyectos: '1', subProyectos: {
                    '4': { pro_id: '4', pro_padre: '2', pro_nombre: 'D', contadorSubProyectos: '0' } } },
                '3': { pro_id: '3', pro_padre: '1', pro_nombre: 'C', contadorSubProyectos: '0' } } } }");
            Proyecto raiz = new Proyecto();

            raiz.SetSubproyectos(arbol, null);

            Proyecto a = raiz.SubProyectos.Single(), b = a.SubProyectos[0], c = a.SubProyectos[1];
            Assert.Null(a.PadresList);
            Assert.Equal(new[] { "1" }, b.PadresList);
            Assert.Equal(new[] { "1" }, c.PadresList);
            Assert.NotSame(b.PadresList, c.PadresList);
            Assert.Equal(new[] { "1", "2" }, b.SubProyectos.Single().PadresList);
            Assert.Null(c.SubProyectos);
        }
    }
}
