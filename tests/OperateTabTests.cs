/*
 * Exercises the operate tab end to end against ATV212.xml placed beside the test binaries. Each
 * test opens a presenter through the factory and shows the tab, then changes RAM attributes,
 * gating-off, sync or removals and checks the model's maps and the controls sent to the HMI.
 * Record turns every send into an "id = value" string, with a setting's enabled state appended, so
 * expected sends can be compared as ordered lists. Set writes an attribute directly, which raises
 * ValueChanged only when the value differs. ShowWithout opens the tab on a trimmed copy of the
 * description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using ATV212OpeartePresenters.Operate;
using Operate.Common;
using Operate.Model;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Parameters;
using Xunit;

namespace ATV212OpeartePresenters.Tests
{
    /// <summary>
    /// The operate tab as the frame drives it, through the start on src/ATV212.xml.
    /// </summary>
    public class OperateTabTests
    {
        /// <summary>
        /// The description must be copied beside the test assembly.
        /// </summary>
        private static readonly string DescriptionPath = Path.Combine(AppContext.BaseDirectory, "ATV212.xml");

        #region Opening the tab

        /// <summary>
        /// Covers the first show with the default content, then a second show after entries are
        /// removed from the current groups.
        /// </summary>
        [Fact]
        public void ShowListsTheDefaultsFirstAndTheCurrentGroupsOnRevisit()
        {
            BusinessPresenter presenter = Open();
            BusinessModel model = presenter.BusinessModel;

            // Monitoring controls appear in group order, keyed by the "Monitoring_" prefix plus
            // the code.
            Assert.Equal(new[] { "Monitoring_FD00", "Monitoring_FE03" }, model.CurrentMonitoringParameters.Keys);
            Assert.Equal("Output frequency", model.CurrentMonitoringParameters["Monitoring_FD00"].LongLabel);
            Assert.Equal("0", model.CurrentMonitoringParameters["Monitoring_FD00"].Value);

            // F700's enum value shows as its label, and its labels become the combo items in
            // order.
            SettingParamControlInfo protection = model.CurrentSettingsParameters["Setting_F700"];
            Assert.Equal("Unlocked", protection.Value);
            Assert.Equal(ValueControlType.EnumDictionaryComboBox, protection.ValueControlType);
            Assert.Equal(new[] { "Unlocked", "Locked" }, protection.EnumItems);
            SettingParamControlInfo acceleration = model.CurrentSettingsParameters["Setting_F009"];
            Assert.Equal("Acceleration time 1", acceleration.LongLabel);
            Assert.Equal("100", acceleration.Value);
            Assert.Equal(ValueControlType.Input, acceleration.ValueControlType);
            Assert.True(acceleration.ValueControlEnabled);
            // With gating off false and F700 at its default, F003 starts disabled while F009 is
            // enabled.
            Assert.False(model.CurrentSettingsParameters["Setting_F003"].ValueControlEnabled);

            // Terminal keys keep group order. F130 becomes a bit control, FE36 an analog control,
            // and F111's enum value shows as its label.
            Assert.Equal(new[] { "InputOutputTerminal_F111", "InputOutputTerminal_F130", "InputOutputTerminal_FE36" }, model.CurrentIOParameters.Keys);
            Assert.IsType<IOBitParamControlInfo>(model.CurrentIOParameters["InputOutputTerminal_F130"]);
            Assert.IsType<IOAnalogParamControlInfo>(model.CurrentIOParameters["InputOutputTerminal_FE36"]);
            Assert.Equal("Forward run", model.CurrentIOParameters["InputOutputTerminal_F111"].Value);

            // After a show, the current groups hold exactly the codes shown, so editing them
            // changes what the next show lists.
            IGroup currentMonitoring = presenter.DeviceModel.GetGroup("OperateMonitoringCurrentParameters");
            IGroup currentSettings = presenter.DeviceModel.GetGroup("OperateSettingsCurrentParameters");
            Assert.Equal(new[] { "FD00", "FE03" }, Codes(currentMonitoring));
            Assert.Equal(new[] { "F700", "F003", "F009", "F012", "F111" }, Codes(currentSettings));

            currentMonitoring.RemoveParameter("FE03");
            currentSettings.RemoveParameter("F009");
            // Reopening builds a fresh model from the edited current groups, so FE03 and F009
            // disappear.
            presenter.ShowOperateTab();

            Assert.Equal(new[] { "Monitoring_FD00" }, presenter.BusinessModel.CurrentMonitoringParameters.Keys);
            Assert.Equal(new[] { "Setting_F700", "Setting_F003", "Setting_F012", "Setting_F111" }, presenter.BusinessModel.CurrentSettingsParameters.Keys);
        }

        [Fact]
        public void MissingF700ValueOrSupportedMonitoringGroupLeavesThatListUnset()
        {
            // Removing F700's Value leaves the settings map null while monitoring is still built.
            // Removing the supported monitoring group does the reverse.
            BusinessModel withoutF700Value = ShowWithout("//Parameter[@Id='F700']/Attribute[@Name='Value']");
            Assert.Null(withoutF700Value.CurrentSettingsParameters);
            Assert.NotNull(withoutF700Value.CurrentMonitoringParameters);

            BusinessModel withoutSupportedMonitoring = ShowWithout("//Group[@Name='OperateMonitoringSupportedParameters']");
            Assert.Null(withoutSupportedMonitoring.CurrentMonitoringParameters);
            Assert.NotNull(withoutSupportedMonitoring.CurrentSettingsParameters);
        }
        #endregion

        #region Live changes

        [Fact]
        public void LinkedChangesAreSentOncePerShownControl()
        {
            BusinessPresenter presenter = Open();
            // Showing twice checks that the second show dropped the first model's links, so each
            // change below is sent once, not twice.
            presenter.ShowOperateTab();
            // Recording starts after opening, so the initial builds are not captured.
            List<string> sent = Record(presenter);

            Set(presenter, "FD00", "Value", "5000");
            Assert.Equal(new[] { "Monitoring_FD00 = 5000" }, sent);

            sent.Clear();
            // One attribute feeds two controls, the F111 setting and the F111 terminal, and the
            // setting is sent first.
            Set(presenter, "F111", "Value", "3");
            Assert.Equal("Setting_F111 = Reverse run, enabled", sent[0]);
            Assert.Contains("InputOutputTerminal_F111 = Reverse run", sent);

            sent.Clear();
            // A "RangeChanged" attribute change refreshes the F012 setting itself.
            Set(presenter, "F012", "RangeChanged", "1");
            Assert.Equal(new[] { "Setting_F012 = 5000, enabled" }, sent);
        }

        [Fact]
        public void NullIdOrValueUnknownPrefixAndTerminalWithoutControlSendNothing()
        {
            BusinessPresenter presenter = Open();
            List<string> sent = Record(presenter);

            // A null id, a null value, an unknown prefix, and FD06 with no shown control must all
            // send nothing.
            presenter.BusinessModel.NotificationLinkedDataHasChanged(null, "1");
            presenter.BusinessModel.NotificationLinkedDataHasChanged("Monitoring_FD00", null);
            presenter.BusinessModel.NotificationLinkedDataHasChanged("Other_FD00", "1");
            Set(presenter, "FD06", "Value", "1");
            Assert.Empty(sent);
        }
        #endregion

        #region Write protection, gating-off and sync

        [Fact]
        public void F700AndGatingOffSetWhichSettingsAreEnabled()
        {
            BusinessPresenter presenter = Open();
            List<string> sent = Record(presenter);

            // F700 set to 1 disables F009, and setting it back to 0 re-enables it. F003 stays
            // disabled in both cases.
            Set(presenter, "F700", "Value", "1");
            Assert.Contains("Setting_F009 = 100, disabled", sent);
            Assert.Contains("Setting_F003 = Control panel, disabled", sent);

            sent.Clear();
            Set(presenter, "F700", "Value", "0");
            Assert.Contains("Setting_F009 = 100, enabled", sent);
            Assert.Contains("Setting_F003 = Control panel, disabled", sent);

            sent.Clear();
            // Gating off alone toggles F003, and only F003 is sent.
            presenter.GatingOff = true;
            Assert.Equal(new[] { "Setting_F003 = Control panel, enabled" }, sent);

            sent.Clear();
            presenter.GatingOff = false;
            Assert.Equal(new[] { "Setting_F003 = Control panel, disabled" }, sent);
        }

        [Fact]
        public void SyncSendsEveryShownSettingAndOtherF700ValuesKeepTheEnabledStates()
        {
            BusinessPresenter presenter = Open();
            // After 1 and then 2, F700 shows the raw "2" and the settings keep the disabled states
            // from 1. Sync then sends every shown setting in map order.
            Set(presenter, "F700", "Value", "1");
            Set(presenter, "F700", "Value", "2");
            List<string> sent = Record(presenter);

            presenter.NotifySynchronizedAttributeValueChange();
            Assert.Equal(new[] { "Setting_F700 = 2, disabled", "Setting_F003 = Control panel, disabled", "Setting_F009 = 100, disabled",
                "Setting_F012 = 5000, disabled", "Setting_F111 = Forward run, disabled" }, sent);
        }
        #endregion

        #region Removing controls

        [Fact]
        public void RemovedControlsLeaveTheTabForGood()
        {
            BusinessPresenter presenter = Open();
            int changes = 0;
            presenter.ParameterChanged += delegate { changes++; };
            List<string> sent = Record(presenter);

            // Removed controls send nothing on later changes, yet each removal raises
            // ParameterChanged once, giving two. A reshow does not bring them back.
            presenter.BusinessModel.UnlinkMonitoringParameterNotifications("Monitoring_FE03");
            presenter.BusinessModel.UnlinkSettingParameterNotifications("Setting_F012");
            Set(presenter, "FE03", "Value", "12");
            Set(presenter, "F012", "RangeChanged", "1");
            Assert.Empty(sent);
            Assert.Equal(2, changes);

            presenter.ShowOperateTab();
            Assert.Equal(new[] { "Monitoring_FD00" }, presenter.BusinessModel.CurrentMonitoringParameters.Keys);
            Assert.DoesNotContain("Setting_F012", presenter.BusinessModel.CurrentSettingsParameters.Keys);
        }

        [Fact]
        public void UnknownIdOnlyLosesItsLinksAndEmptyIdDoesNothing()
        {
            BusinessPresenter presenter = Open();
            int changes = 0;
            presenter.ParameterChanged += delegate { changes++; };
            List<string> sent = Record(presenter);

            // A terminal id passed to the setting unlink only drops FE36's links. The IO map keeps
            // all three entries and ParameterChanged is not raised. A null or empty id changes
            // nothing, so FD00 still sends.
            presenter.BusinessModel.UnlinkSettingParameterNotifications("InputOutputTerminal_FE36");
            presenter.BusinessModel.UnlinkMonitoringParameterNotifications(null);
            presenter.BusinessModel.UnlinkSettingParameterNotifications("");
            Set(presenter, "FE36", "Value", "512");
            Set(presenter, "FD00", "Value", "5000");
            Assert.Equal(new[] { "Monitoring_FD00 = 5000" }, sent);
            Assert.Equal(0, changes);
            Assert.Equal(3, presenter.BusinessModel.CurrentIOParameters.Count);
        }
        #endregion

        #region Helpers

        private static BusinessPresenter Open()
        {
            BusinessPresenter presenter = ATV212OperatePresenterFactory.CreatePresenter(DescriptionPath);
            presenter.ShowOperateTab();
            return presenter;
        }

        /// <summary>
        /// Records each control sent to the HMI as "id = value", with a setting's enabled state.
        /// </summary>
        private static List<string> Record(BusinessPresenter presenter)
        {
            List<string> sent = new List<string>();
            // The assertion inside the handler fails the test if any command other than
            // "SetControlValue" is sent.
            presenter.InfoSentToHMI += delegate (string command, ParamControlInfo info)
            {
                Assert.Equal("SetControlValue", command);
                SettingParamControlInfo setting = info as SettingParamControlInfo;
                sent.Add(info.Id + " = " + info.Value + (setting == null ? "" : setting.ValueControlEnabled ? ", enabled" : ", disabled"));
            };
            return sent;
        }

        /// <summary>
        /// The drive reports a new value of an attribute.
        /// </summary>
        private static void Set(BusinessPresenter presenter, string code, string attributeName, string value)
        {
            // Throws if the code or attribute is absent from the RAM configuration, so tests pass
            // only codes and attributes the description defines.
            presenter.DeviceModel.GetConfiguration("RAM").GetParameter(code).GetAttribute(attributeName).Value = value;
        }

        /// <summary>
        /// Lists parameter ids in group order.
        /// </summary>
        private static List<string> Codes(IGroup group)
        {
            List<string> codes = new List<string>();
            foreach (IParameter parameter in group.GetParameters())
            {
                codes.Add(parameter.Id);
            }
            return codes;
        }

        /// <summary>
        /// Opens the tab on a copy of the description without the element the path selects.
        /// </summary>
        private static BusinessModel ShowWithout(string path)
        {
            // Loads a fresh copy on every call, so the shared description file is never altered.
            XDocument description = XDocument.Load(DescriptionPath);
            description.XPathSelectElement(path).Remove();
            string copyPath = Path.GetTempFileName();
            description.Save(copyPath);

            BusinessPresenter presenter = ATV212OperatePresenterFactory.CreatePresenter(copyPath);
            // The temporary copy can be deleted right after CreatePresenter because
            // DeviceModel.Load has already read the whole document.
            File.Delete(copyPath);
            presenter.ShowOperateTab();
            return presenter.BusinessModel;
        }
        #endregion
    }
}
