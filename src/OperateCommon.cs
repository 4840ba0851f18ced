using System.Collections.ObjectModel;

namespace Operate.Common
{
    public enum ValueControlType
    {
        Input,
        EnumDictionaryComboBox
    }

    /// <summary>
    /// What the HMI draws for one control: its id, the parameter code, label and display value.
    /// </summary>
    public class ParamControlInfo
    {
        public string Id { get; set; }

        public string Code { get; set; }

        public string LongLabel { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// A setting control: an input or a combo box of enum labels, which may be locked.
    /// </summary>
    public class SettingParamControlInfo : ParamControlInfo
    {
        public ValueControlType ValueControlType { get; set; }

        public Collection<string> EnumItems { get; set; }

        public bool ValueControlEnabled { get; set; }
    }

    /// <summary>
    /// An input/output terminal control.
    /// </summary>
    public class IOParamControlInfo : ParamControlInfo
    {
    }

    public class IOBitParamControlInfo : IOParamControlInfo
    {
    }

    public class IOAnalogParamControlInfo : IOParamControlInfo
    {
    }
}
