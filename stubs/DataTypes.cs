// Stand-in for the parameter manager library, which no registry serves: the data types of
// attribute values.
using System.Collections.Generic;

namespace ParametersManager.Parameters
{
    /// <summary>
    /// Data type of an attribute value.
    /// </summary>
    public abstract class DataType
    {
    }

    /// <summary>
    /// A 16-bit register value.
    /// </summary>
    public class UInt16DataType : DataType
    {
    }

    /// <summary>
    /// Base of the enum data types: the items, value to label, in order.
    /// </summary>
    public abstract class EnumDataType : DataType
    {
        protected EnumDataType(IList<KeyValuePair<string, string>> items)
        {
            Items = items;
        }

        public IList<KeyValuePair<string, string>> Items { get; private set; }
    }

    /// <summary>
    /// A 16-bit register value chosen from a list of items.
    /// </summary>
    public class UInt16EnumDataType : EnumDataType
    {
        public UInt16EnumDataType(IList<KeyValuePair<string, string>> items)
            : base(items)
        {
        }
    }
}

namespace ParametersManager.Utils
{
    public static class Utilities
    {
        /// <summary>
        /// Same items in the same order; null equals only null.
        /// </summary>
        public static bool AreEnumItemsEqual(IList<string> first, IList<string> second)
        {
            if (first == null || second == null)
                return first == second;
            if (first.Count != second.Count)
                return false;
            for (int i = 0; i < first.Count; i++)
            {
                if (first[i] != second[i])
                    return false;
            }
            return true;
        }
    }
}
