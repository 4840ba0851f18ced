/*
 * Drives an operate presenter from a console loop. It builds the presenter from ATV212.xml beside
 * the executable, prints each control the presenter sends to the HMI and each parameter-changed
 * notice, then reads whitespace-separated commands until standard input ends. "show" reopens the
 * tab and lists its monitoring, setting and IO controls. "set" writes a RAM attribute, so linked
 * controls react through the subscribed events. "gatingoff", "sync" and "remove" forward to the
 * presenter or its model.
 */
using System;
using System.IO;
using ATV212OpeartePresenters.Operate;
using Operate.Common;
using Operate.Model;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;

namespace ATV212OperateExample
{
    /// <summary>
    /// Plays the frame's part: reads a command a line from standard input and prints what the
    /// operate tab shows and sends.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Assigned once in Main and shared by every command handler.
        /// </summary>
        private static BusinessPresenter presenter;

        private static void Main()
        {
            // The description is looked up beside the built executable, so the result does not
            // depend on the working directory.
            presenter = ATV212OperatePresenterFactory.CreatePresenter(Path.Combine(AppContext.BaseDirectory, "ATV212.xml"));
            // Subscribing before the loop ensures that sends raised by the first "set",
            // "gatingoff" or "sync" are printed.
            presenter.InfoSentToHMI += new Action<string, ParamControlInfo>(OnInfoSentToHMI);
            presenter.ParameterChanged += new EventHandler(OnParameterChanged);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // A null separator array splits on any whitespace, and RemoveEmptyEntries drops
                // the gaps, so "set  F009 Value 10" yields exactly four words.
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;

                // Each command also checks its word count, and a wrong count falls through to the
                // unknown message. "remove" needs a model, which exists only after the first
                // "show". Before that, "gatingoff" only stores the flag because there is no model
                // to notify.
                if (words[0] == "show" && words.Length == 1)
                    Show();
                else if (words[0] == "set" && words.Length == 4)
                    Set(words[1], words[2], words[3]);
                else if (words[0] == "gatingoff" && words.Length == 2 && (words[1] == "on" || words[1] == "off"))
                    presenter.GatingOff = words[1] == "on";
                else if (words[0] == "sync" && words.Length == 1)
                    presenter.NotifySynchronizedAttributeValueChange();
                else if (words[0] == "remove" && words.Length == 2 && presenter.BusinessModel != null)
                    Remove(words[1]);
                else
                    Console.WriteLine("Unknown command: " + line);
            }
        }

        /// <summary>
        /// Prints the command word and then the control, for example "SetControlValue Setting_F009
        /// ...".
        /// </summary>
        private static void OnInfoSentToHMI(string command, ParamControlInfo info)
        {
            Console.WriteLine(command + " " + Describe(info));
        }

        private static void OnParameterChanged(object sender, EventArgs e)
        {
            Console.WriteLine("ParameterChanged");
        }

        /// <summary>
        /// Only the "Monitoring_" prefix selects the monitoring unlink. Every other id, terminal
        /// ids included, goes to the setting unlink.
        /// </summary>
        private static void Remove(string controlId)
        {
            if (controlId.StartsWith("Monitoring_"))
                presenter.BusinessModel.UnlinkMonitoringParameterNotifications(controlId);
            else
                presenter.BusinessModel.UnlinkSettingParameterNotifications(controlId);
        }

        /// <summary>
        /// ShowOperateTab releases the old model and drops every link before building a new one, so
        /// repeated "show" commands do not stack notifications.
        /// </summary>
        private static void Show()
        {
            presenter.ShowOperateTab();
            BusinessModel model = presenter.BusinessModel;
            // The monitoring and setting maps stay null when the description lacks what they are
            // built from. The IO map is created in the model's constructor, so it needs no check.
            if (model.CurrentMonitoringParameters != null)
            {
                foreach (ParamControlInfo info in model.CurrentMonitoringParameters.Values)
                    Console.WriteLine(Describe(info));
            }
            if (model.CurrentSettingsParameters != null)
            {
                foreach (ParamControlInfo info in model.CurrentSettingsParameters.Values)
                    Console.WriteLine(Describe(info));
            }
            foreach (ParamControlInfo info in model.CurrentIOParameters.Values)
                Console.WriteLine(Describe(info));
        }

        /// <summary>
        /// The drive reports a new value of an attribute of a RAM parameter.
        /// </summary>
        private static void Set(string code, string attributeName, string value)
        {
            // Values are stored as strings, and an attribute raises ValueChanged only when the new
            // value differs, so setting the value it already holds prints nothing.
            IParameter parameter = presenter.DeviceModel.GetConfiguration("RAM").GetParameter(code);
            IAttribute attribute = parameter == null ? null : parameter.GetAttribute(attributeName);
            if (attribute == null)
                Console.WriteLine("Unknown code or attribute: " + code + " " + attributeName);
            else
                attribute.Value = value;
        }

        /// <summary>
        /// Id, label and value; for a setting its control type, items and enabled state; for a
        /// terminal whether it is bit or analog.
        /// </summary>
        private static string Describe(ParamControlInfo info)
        {
            // Yields, for example, Setting_F009 "Acceleration time 1" = 100 [Input, enabled]. An
            // enum setting also lists its items joined by "|".
            string text = info.Id + " \"" + info.LongLabel + "\" = " + info.Value;
            SettingParamControlInfo setting = info as SettingParamControlInfo;
            if (setting != null)
            {
                text += " [" + setting.ValueControlType;
                if (setting.EnumItems != null)
                    text += ": " + string.Join("|", setting.EnumItems);
                return text + (setting.ValueControlEnabled ? ", enabled]" : ", disabled]");
            }
            // Terminals get a kind tag; monitoring controls and plain IOParamControlInfo get only
            // the base text.
            if ((info as IOAnalogParamControlInfo) != null)
                return text + " [analog]";
            if ((info as IOBitParamControlInfo) != null)
                return text + " [bit]";
            return text;
        }
    }
}
