// Stand-in for the parameter manager library, which no registry serves: a device description
// loaded from plain XML.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using ParametersManager.Parameters;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Context
{
    /// <summary>
    /// The configurations and groups of one device; a group lists parameters of the "RAM"
    /// configuration.
    /// </summary>
    public class DeviceModel
    {
        private readonly IDictionary<string, Configuration> configurations = new Dictionary<string, Configuration>();
        private readonly IDictionary<string, IGroup> groups = new Dictionary<string, IGroup>();

        #region Public Methods

        /// <summary>
        /// Null when the device has no group of that name.
        /// </summary>
        public IGroup GetGroup(string name)
        {
            IGroup group;
            groups.TryGetValue(name, out group);
            return group;
        }

        /// <summary>
        /// Null when the device has no configuration of that name.
        /// </summary>
        public Configuration GetConfiguration(string name)
        {
            Configuration configuration;
            configurations.TryGetValue(name, out configuration);
            return configuration;
        }

        /// <summary>
        /// Reads Configuration elements of Parameter elements of Attribute elements (Name, Value,
        /// Type "UInt16" or "UInt16Enum" with Item elements), and Group elements listing codes.
        /// </summary>
        public static DeviceModel Load(string path)
        {
            XElement root = XDocument.Load(path).Root;
            DeviceModel deviceModel = new DeviceModel();

            foreach (XElement configurationElement in root.Elements("Configuration"))
            {
                Dictionary<string, IParameter> parameters = new Dictionary<string, IParameter>();
                foreach (XElement parameterElement in configurationElement.Elements("Parameter"))
                {
                    Dictionary<string, IAttribute> attributes = new Dictionary<string, IAttribute>();
                    foreach (XElement attributeElement in parameterElement.Elements("Attribute"))
                    {
                        attributes.Add((string)attributeElement.Attribute("Name"),
                            new ParameterAttribute(ReadDataType(attributeElement), (string)attributeElement.Attribute("Value")));
                    }
                    string id = (string)parameterElement.Attribute("Id");
                    parameters.Add(id, new Parameter(id, attributes));
                }
                deviceModel.configurations.Add((string)configurationElement.Attribute("Name"), new Configuration(parameters));
            }

            Configuration ram = deviceModel.GetConfiguration("RAM");
            foreach (XElement groupElement in root.Elements("Group"))
            {
                Group group = new Group();
                foreach (string code in groupElement.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                {
                    group.AddParameter(ram.GetParameter(code), code);
                }
                deviceModel.groups.Add((string)groupElement.Attribute("Name"), group);
            }
            return deviceModel;
        }
        #endregion

        private static DataType ReadDataType(XElement attributeElement)
        {
            string type = (string)attributeElement.Attribute("Type");
            if (type == "UInt16")
                return new UInt16DataType();
            if (type == "UInt16Enum")
            {
                List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();
                foreach (XElement itemElement in attributeElement.Elements("Item"))
                {
                    items.Add(new KeyValuePair<string, string>((string)itemElement.Attribute("Value"), (string)itemElement.Attribute("Label")));
                }
                return new UInt16EnumDataType(items);
            }
            return null;
        }
    }
}
