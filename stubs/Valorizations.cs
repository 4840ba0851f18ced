// Stand-in for the parameter manager library, which no registry serves: the parameters, their
// attributes, groups and configurations of a loaded device description.
using System;
using System.Collections.Generic;
using System.Globalization;
using ParametersManager.Parameters;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Valorizations.Attributes
{
    public delegate void IAttributeValueChangedHandler(object sender, IAttribute attribute);

    public interface IAttribute
    {
        DataType DataType { get; }

        /// <summary>
        /// Setting another value raises ValueChanged.
        /// </summary>
        object Value { get; set; }

        event IAttributeValueChangedHandler ValueChanged;

        string AsString();

        /// <summary>
        /// The value as a hex number: "0", "1", "1F".
        /// </summary>
        string AsHexString();
    }

    public class ParameterAttribute : IAttribute
    {
        private object value;

        public ParameterAttribute(DataType dataType, object value)
        {
            DataType = dataType;
            this.value = value;
        }

        public event IAttributeValueChangedHandler ValueChanged;

        public DataType DataType { get; private set; }

        public object Value
        {
            get { return value; }
            set
            {
                if (Equals(this.value, value))
                    return;
                this.value = value;
                if (ValueChanged != null)
                    ValueChanged(this, this);
            }
        }

        public string AsString()
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public string AsHexString()
        {
            return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString("X", CultureInfo.InvariantCulture);
        }
    }
}

namespace ParametersManager.Valorizations.Parameters
{
    public interface IParameter
    {
        string Id { get; }

        /// <summary>
        /// Null when the parameter has no attribute of that name.
        /// </summary>
        IAttribute GetAttribute(string name);
    }

    public class Parameter : IParameter
    {
        private readonly IDictionary<string, IAttribute> attributes;

        public Parameter(string id, IDictionary<string, IAttribute> attributes)
        {
            Id = id;
            this.attributes = attributes;
        }

        public string Id { get; private set; }

        public IAttribute GetAttribute(string name)
        {
            IAttribute attribute;
            attributes.TryGetValue(name, out attribute);
            return attribute;
        }
    }
}

namespace ParametersManager.Valorizations.Parameters.Extractors
{
    /// <summary>
    /// Reads an attribute value as the HMI shows it.
    /// </summary>
    public static class AttributeValueExtractor
    {
        /// <summary>
        /// An enum value's label, else the value as a string.
        /// </summary>
        public static string GetDisplayModeValue(IAttribute attribute)
        {
            string value = attribute.AsString();
            EnumDataType enumDataType = attribute.DataType as EnumDataType;
            if (enumDataType != null)
            {
                foreach (KeyValuePair<string, string> item in enumDataType.Items)
                {
                    if (item.Key == value)
                        return item.Value;
                }
            }
            return value;
        }

        /// <summary>
        /// An enum's labels in order; empty for other data types.
        /// </summary>
        public static IList<string> GetPossibleValues(IAttribute attribute)
        {
            List<string> labels = new List<string>();
            EnumDataType enumDataType = attribute.DataType as EnumDataType;
            if (enumDataType != null)
            {
                foreach (KeyValuePair<string, string> item in enumDataType.Items)
                {
                    labels.Add(item.Value);
                }
            }
            return labels;
        }
    }
}

namespace ParametersManager.Valorizations.Groups
{
    public interface IGroup
    {
        /// <summary>
        /// A new list in group order on each call.
        /// </summary>
        IList<IParameter> GetParameters();

        IParameter GetParameter(string id);

        /// <summary>
        /// An id already in the group is not added twice.
        /// </summary>
        void AddParameter(IParameter parameter, string id);

        void RemoveParameter(string id);
    }

    /// <summary>
    /// Parameters in order, known by their ids.
    /// </summary>
    public class Group : IGroup
    {
        private readonly List<IParameter> parameters = new List<IParameter>();

        public IList<IParameter> GetParameters()
        {
            return new List<IParameter>(parameters);
        }

        public IParameter GetParameter(string id)
        {
            return parameters.Find(delegate (IParameter parameter) { return parameter.Id == id; });
        }

        public void AddParameter(IParameter parameter, string id)
        {
            if (GetParameter(id) == null)
                parameters.Add(parameter);
        }

        public void RemoveParameter(string id)
        {
            parameters.RemoveAll(delegate (IParameter parameter) { return parameter.Id == id; });
        }
    }
}

namespace ParametersManager.Valorizations.Configurations
{
    public class Configuration
    {
        private readonly IDictionary<string, IParameter> parameters;

        public Configuration(IDictionary<string, IParameter> parameters)
        {
            this.parameters = parameters;
        }

        /// <summary>
        /// Null when the configuration has no parameter of that id.
        /// </summary>
        public IParameter GetParameter(string id)
        {
            IParameter parameter;
            parameters.TryGetValue(id, out parameter);
            return parameter;
        }
    }
}
