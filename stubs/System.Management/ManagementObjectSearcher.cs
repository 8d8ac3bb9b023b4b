// Stand-in for WMI, which these machines lack. A WQL query returns every instance of the class in
// its "from" clause, in the namespace of the scope (root\cimv2 when none is given), read at each
// query from the XML file that the environment variable WMI_DATA names:
//   <wmi><namespace name="root\cimv2"><Win32_ComputerSystem Manufacturer="..." /></namespace></wmi>
// Each instance is an element and its properties are attributes.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string scope;
        private readonly string query;

        public ManagementObjectSearcher(string queryString) : this(@"root\cimv2", queryString)
        {
        }

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = scope;
            this.query = queryString;
        }

        public IEnumerable<ManagementObject> Get()
        {
            List<ManagementObject> instances = new List<ManagementObject>();
            string dataFile = Environment.GetEnvironmentVariable("WMI_DATA");
            if (string.IsNullOrEmpty(dataFile) || !File.Exists(dataFile))
                return instances;
            string className = Regex.Match(query, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            XmlDocument document = new XmlDocument();
            document.Load(dataFile);
            foreach (XmlElement ns in document.DocumentElement.SelectNodes("namespace"))
            {
                if (string.Compare(ns.GetAttribute("name"), scope, true) != 0)
                    continue;
                foreach (XmlElement instance in ns.SelectNodes("*"))
                {
                    if (string.Compare(instance.Name, className, true) == 0)
                        instances.Add(new ManagementObject(instance));
                }
            }
            return instances;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly XmlElement instance;

        internal ManagementObject(XmlElement instance)
        {
            this.instance = instance;
        }

        // A property the instance lacks reads null.
        public object this[string propertyName]
        {
            get { return instance.HasAttribute(propertyName) ? instance.GetAttribute(propertyName) : null; }
        }
    }
}
