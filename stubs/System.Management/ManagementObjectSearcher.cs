// Stand-in for WMI (System.Management), whose searcher throws NotImplementedException under Mono.
// It answers only what RecogidaDatos.GetWindowsVersion asks: "SELECT Caption FROM
// Win32_OperatingSystem" gives one object whose Caption is this machine's operating system name
// (PRETTY_NAME of /etc/os-release); any other query gives no objects.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private const string OS_RELEASE = "/etc/os-release";
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            this.query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementBaseObject> objetos = new List<ManagementBaseObject>();
            if (Regex.IsMatch(this.query.Trim(), @"^SELECT\s+Caption\s+FROM\s+Win32_OperatingSystem$", RegexOptions.IgnoreCase) && File.Exists(OS_RELEASE))
            {
                string prettyName = File.ReadLines(OS_RELEASE).FirstOrDefault(l => l.StartsWith("PRETTY_NAME="));
                if (prettyName != null)
                {
                    objetos.Add(new ManagementBaseObject("Caption", prettyName.Substring("PRETTY_NAME=".Length).Trim('"')));
                }
            }
            return new ManagementObjectCollection(objetos);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>
    {
        private readonly List<ManagementBaseObject> objetos;

        internal ManagementObjectCollection(List<ManagementBaseObject> objetos)
        {
            this.objetos = objetos;
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator()
        {
            return this.objetos.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> propiedades = new Dictionary<string, object>();

        internal ManagementBaseObject(string propiedad, object valor)
        {
            this.propiedades[propiedad] = valor;
        }

        /// <summary>
        /// In this stub an unknown property name throws KeyNotFoundException, whereas
        /// System.Management throws ManagementException.
        /// </summary>
        public object this[string propertyName]
        {
            get { return this.propiedades[propertyName]; }
        }
    }
}
