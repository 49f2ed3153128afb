/*
 * Builds a project tree from a JSON object whose properties each hold one project, recursing into
 * nested "subProyectos" so every non-root node also carries the ids of its ancestors, ordered from
 * the root down to its own parent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace AlriVia
{
    class Proyecto
    {
        public string Id { get; set; }
        public string PadreId { get; set; }
        public int SubProyectosCont { get; set; }
        public string Nombre { get;set;}
        public List<Proyecto> SubProyectos { get; set; } = null;
        public List<string> PadresList { get; set; }


        public Proyecto() { }

        /// <summary>
        /// Replaces SubProyectos with one child per property of proyectos; each property value is
        /// reparsed as a JObject, so missing pro_id, pro_padre, pro_nombre or contadorSubProyectos
        /// fields, or a non-numeric counter, make this throw.
        /// </summary>
        public void SetSubproyectos(JToken proyectos, List<string> padres)
        {
            SubProyectos = new List<Proyecto>();
            
            //Recorremos proyectos.
            foreach (JToken item in proyectos)
            {
                JObject oProyecto = JsonConvert.DeserializeObject<JObject>(((JProperty)item).Value.ToString());
                Proyecto proyecto = new Proyecto() { Id = oProyecto["pro_id"].ToString(), PadreId = oProyecto["pro_padre"].ToString(), Nombre = oProyecto["pro_nombre"].ToString() };
                int subProyectosCont = int.Parse(oProyecto["contadorSubProyectos"].ToString());
                proyecto.SubProyectosCont = subProyectosCont;

                //Vemos el array de padres anteriors
                if (proyecto.PadreId != "0")
                {
                    // A fresh list per project keeps siblings from sharing the list passed in as
                    // padres.
                    proyecto.PadresList = new List<string>();
                    //Añadimos los anteriors
                    if (padres != null)
                    {
                        foreach (var s in padres)
                        {
                            proyecto.PadresList.Add(s);
                        }
                    }
                    //Añadimos su propio padre.
                    proyecto.PadresList.Add(proyecto.PadreId);
                }

                //Si contador sup superior a cero creamos el subproyecto
                if (subProyectosCont > 0 && oProyecto["subProyectos"] != null)
                {
                    proyecto.SetSubproyectos(oProyecto["subProyectos"], proyecto.PadresList);
                }

                SubProyectos.Add(proyecto);
            }
        }
    }
}
