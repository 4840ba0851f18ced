/*
 * Backs an operate view by keeping dictionaries of setting, monitoring and IO control entries,
 * keyed by prefixed control IDs ("Setting_", "Monitoring_", "InputOutputTerminal_"). Each setting
 * and monitoring entry is also mirrored in a device "current" group. Attribute linkers are
 * registered under those IDs, and NotificationLinkedDataHasChanged routes them back to the
 * matching update by prefix and suffix. Initialization takes the current group if the operate tab
 * was visited and the default group otherwise, then adds and refreshes each parameter. Whether a
 * setting control is enabled depends on F700's value and, for MotorRunning_State parameters, on
 * GatingOffHappened. F700 changes, synchronized attribute changes and gating-off updates all
 * re-run the per-control updates, and OnRelease drops the F700 subscription made during setting
 * initialization.
 */
using System;
using System.Collections.Generic;
using Operate.Model;
using ParametersManager.Context;
using ParametersManager.Parameters;
using ParametersManager.Utils;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Parameters.Extractors;
using Operate.Common;
using System.Collections.ObjectModel;

namespace ATV212OpeartePresenters.Operate
{
    public class ATV212OperateModel : BusinessModel
    {
       /// <summary>
       /// Device groups that track which setting and monitoring parameters are currently displayed;
       /// AddX and UnlinkX keep them in step with the dictionaries.
       /// </summary>
       private IGroup currentSettingsParametersGroup;
       private IGroup currentMonitoringParametersGroup;

       private IGroup OperateIOBitParametersGroup; 
       private IGroup OperateIOParametersGroup;

       /// <summary>
       /// Parameter IDs that AddIOParameter never places in the IO dictionary.
       /// </summary>
       private const string FA50ParameterId = "FA50";
       private const string FA51ParameterId = "FA51";

       private const string FD06ParameterId = "FD06";
       private const string FD07ParameterId = "FD07"; 

       /// <summary>
       /// Name of the device group listing every setting parameter this model supports, returned
       /// through SupportedSettingsGroupName.
       /// </summary>
       private const string OperateSettingsGroupName = "ParametersListDataSources.TVPS3.Settings";
       /// <summary>
       /// Codes from the MotorRunning_State group; for these, the control's enabled state follows
       /// GatingOffHappened when F700 reads "0".
       /// </summary>
       private IList<string> mutableSettingParameterIds;
       /// <summary>
       /// Value attribute of F700 in the RAM configuration; its hex string decides whether setting
       /// controls are enabled, and its ValueChanged event triggers a full refresh.
       /// </summary>
       private IAttribute paramF700Attrib;

        #region Constructors

        public ATV212OperateModel(BusinessPresenter businessPresenter)
            : base(businessPresenter)
        {
        }
        #endregion

        protected override string SupportedSettingsGroupName
        {
            get { return OperateSettingsGroupName; }
        }

        #region Public Methods

        /// <summary>
        /// Null IDs or values are ignored; otherwise the control ID prefix selects which kind of
        /// entry to refresh.
        /// </summary>
        public override void NotificationLinkedDataHasChanged(object objectId, object newValue)
        {
            if (objectId == null || newValue == null)
                return;

            var controlId = objectId.ToString();

            if (controlId.StartsWith("Setting_"))
            {
                // For "Setting_FA50" this gives "FA50", which is used below to find the matching
                // IO entry "InputOutputTerminal_FA50".
                string parameterId = controlId.Substring("Setting_".Length);

                if (controlId.EndsWith("_Range"))
                {
                    // The "_Range" suffix comes from the linker that AddSettingParameter registers
                    // on the RangeChanged attribute.
                    UpdateOnSettingRangeChange(controlId);
                }
                else
                {
                    UpdateOnSettingParameterValueChange(controlId);

                    //Try to update IO params
                    string ioControlId = "InputOutputTerminal_" + parameterId;
                    // A setting parameter can also be shown as an IO terminal, so its IO entry is
                    // refreshed too when one exists.
                    if (CurrentIOParameters != null && CurrentIOParameters.ContainsKey(ioControlId))
                    {
                        UpdateOnIOParameterValueChange(ioControlId);
                    }
                }
            }
            else if (controlId.StartsWith("Monitoring_"))
            {
                UpdateOnMonitoringParameterValueChange(controlId);
            }
            else if (controlId.StartsWith("InputOutputTerminal_"))
            {
                UpdateOnIOParameterValueChange(controlId);
            }
        }

        #endregion


        #region Protected Methods

        /// <summary>
        /// Every step requires its device group to exist; if any lookup fails, the monitoring
        /// dictionary is not rebuilt.
        /// </summary>
        protected override void InitializeMonitoringParameters()
        {
            if (DeviceModel != null)
            {
                IGroup supportedMonitoringParamsGroup = DeviceModel.GetGroup("OperateMonitoringSupportedParameters");
                if (supportedMonitoringParamsGroup != null)
                {
                    currentMonitoringParametersGroup = DeviceModel.GetGroup("OperateMonitoringCurrentParameters");
                    if (currentMonitoringParametersGroup != null)
                    {
                        // The cast yields null unless the group returns a List<IParameter>, and a
                        // null result ends initialization here.
                        supportedMonitoringParamList = supportedMonitoringParamsGroup.GetParameters() as List<IParameter>;

                        if (supportedMonitoringParamList != null)
                        {
                            // The supported count is only the starting capacity; it limits nothing.
                            currentMonitoringParameters = new Dictionary<string, ParamControlInfo>(supportedMonitoringParamList.Count);

                            IList<IParameter> defaultMonitoringParamList;
                            // Once the operate tab has been visited, the user's current selection
                            // is restored instead of the defaults.
                            if (OperateTabVisited)
                            {
                                defaultMonitoringParamList = currentMonitoringParametersGroup.GetParameters();
                            }
                            else
                                defaultMonitoringParamList = DeviceModel.GetGroup("OperateMonitoringDefaultParameters").GetParameters();
                            if (defaultMonitoringParamList != null)
                            {
                                foreach (var parameter in defaultMonitoringParamList)
                                {
                                    // A repeated ID makes AddMonitoringParameter return null, so
                                    // only the first occurrence is added.
                                    string monitoringParamId = AddMonitoringParameter(parameter.Id);
                                    UpdateMonitoringParameterInfo(monitoringParamId);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same shape as monitoring initialization, with an extra requirement that the F700 Value
        /// attribute exists before anything is built.
        /// </summary>
        protected override void InitializeSettingParameters()
        {
            if (DeviceModel != null)
            {
                IGroup supportedSettingParamsGroup = DeviceModel.GetGroup(SupportedSettingsGroupName);

                if (supportedSettingParamsGroup != null)
                {
                    currentSettingsParametersGroup = DeviceModel.GetGroup("OperateSettingsCurrentParameters");
                    if (currentSettingsParametersGroup != null)
                    {
                        supportedSettingParamList = supportedSettingParamsGroup.GetParameters() as List<IParameter>;

                        if (supportedSettingParamList != null)
                        {
                            // Obtained before the defaults are added, because
                            // UpdateSettingParameterInfo reads it for each added control.
                            paramF700Attrib = DeviceModel.GetConfiguration("RAM").GetParameter("F700").GetAttribute("Value");
                            if (paramF700Attrib != null)
                            {
                                currentSettingsParameters = new Dictionary<string, SettingParamControlInfo>(supportedSettingParamList.Count);
                                // Sized from the supported count only as a starting capacity.
                                mutableSettingParameterIds = new List<string>(supportedSettingParamList.Count);
                                IList<IParameter> defaultSettingParamList;
                                // Chooses the restored selection or the defaults, in the same way
                                // as monitoring initialization.
                                if (OperateTabVisited)
                                {
                                    defaultSettingParamList = currentSettingsParametersGroup.GetParameters();
                                }
                                else
                                {
                                    defaultSettingParamList = DeviceModel.GetGroup("OperateSettingsDefaultParameters").GetParameters();
                                }

                                // Filled before the defaults are added, because
                                // UpdateSettingParameterInfo checks this list to choose each
                                // control's enabled state.
                                IList<IParameter> settingParamGroup = DeviceModel.GetGroup("MotorRunning_State").GetParameters();
                                if (settingParamGroup != null)
                                {
                                    foreach (var parameter in settingParamGroup)
                                    {
                                        mutableSettingParameterIds.Add(parameter.Id);
                                    }
                                }

                                if (defaultSettingParamList != null)
                                {
                                    foreach (var parameter in defaultSettingParamList)
                                    {
                                        string settingParamId = AddSettingParameter(parameter.Id);
                                        // A duplicate yields a null ID, for which
                                        // UpdateSettingParameterInfo returns false without
                                        // touching anything.
                                        UpdateSettingParameterInfo(settingParamId);
                                    }
                                }
                                // Subscribed only after the initial population, so the first F700
                                // change refreshes controls that already exist.
                                paramF700Attrib.ValueChanged += new IAttributeValueChangedHandler(paramF700Attrib_ValueChanged);
                            }
                        }
                    }
                }
            }
        }

        private void paramF700Attrib_ValueChanged(object sender, IAttribute attribute)
        {
            UpdateProtectionStatus();
        }

        /// <summary>
        /// A fresh model subscribes again, so this one's F700 handler is dropped.
        /// </summary>
        protected override void OnRelease()
        {
            // A new delegate for the same instance method compares equal to the subscribed one, so
            // this removes the handler.
            if (paramF700Attrib != null)
                paramF700Attrib.ValueChanged -= new IAttributeValueChangedHandler(paramF700Attrib_ValueChanged);
        }

        /// <summary>
        /// Runs the value-change update for every supported setting parameter, not just those
        /// currently shown, so each enabled state follows the latest F700 value.
        /// </summary>
        private void UpdateProtectionStatus()
        {
            if (supportedSettingParamList != null)
            {
                foreach (var settingParam in supportedSettingParamList)
                {
                    string controlId = "Setting_" + settingParam.Id;
                    UpdateOnSettingParameterValueChange(controlId);
                }
            }
        }

        /// <summary>
        /// Creates one setting entry and returns its control ID, or returns null when the ID is
        /// empty or already present.
        /// </summary>
        protected override string AddSettingParameter(string parameterId)
        {
            if (string.IsNullOrEmpty(parameterId))
                return null;

            string id = "Setting_" + parameterId;
            if (!currentSettingsParameters.ContainsKey(id))
            {
                SettingParamControlInfo ctrlInfo = new SettingParamControlInfo
                {
                    Id = id,
                    Code = parameterId
                };

                IAttribute attrLongLabel = GetAttributeOfParameterFromRAM(ctrlInfo.Code, "LongLabel");
                IAttribute attrRangeChanged = GetAttributeOfParameterFromRAM(ctrlInfo.Code, "RangeChanged");
                IAttribute attrValue = GetAttributeOfParameterFromRAM(ctrlInfo.Code, "Value");

                //Update the parameter information
                if (attrLongLabel != null)
                {
                    ctrlInfo.LongLabel = attrLongLabel.AsString();
                }

                //possible Range change based on another parameters value change, mostly used on protection range.
                if (attrRangeChanged != null)
                {
                    // Registered under the control ID plus "_Range", the form that
                    // NotificationLinkedDataHasChanged sends to UpdateOnSettingRangeChange.
                    RegisterLinker(ctrlInfo.Id + "_Range", attrRangeChanged);
                }

                //Register to attribute change notification
                if (attrValue != null)
                {
                    // Registered under the bare control ID, which NotificationLinkedDataHasChanged
                    // sends to the value update.
                    RegisterLinker(ctrlInfo.Id, attrValue);
                }

                // The entry is added even when all three attributes are missing; only the label
                // and the linkers are skipped.
                currentSettingsParameters.Add(ctrlInfo.Id, ctrlInfo);

                if (currentSettingsParametersGroup != null)
                {
                    IParameter deviceParameter = GetParameterFromRAM(parameterId);
                    if (deviceParameter != null)
                    {
                        // Mirrors the addition in the current-settings group, keyed by the RAM
                        // parameter's own ID; a parameter missing from RAM stays out of the group
                        // but remains in the dictionary.
                        currentSettingsParametersGroup.AddParameter(deviceParameter, deviceParameter.Id);
                    }
                }
                return ctrlInfo.Id;
            }

            return null;

        }



        /// <summary>
        /// Mirrors AddSettingParameter without the range linker: it returns the new control ID, or
        /// null for an empty or already present ID.
        /// </summary>
        protected override string AddMonitoringParameter(string parameterId)
        {
            if (string.IsNullOrEmpty(parameterId))
                return null;

            var controlId = "Monitoring_" + parameterId;

            if (!currentMonitoringParameters.ContainsKey(controlId))
            {
                ParamControlInfo info = new ParamControlInfo();
                info.Id = controlId;
                info.Code = parameterId;

                var labelAttribute = GetAttributeOfParameterFromRAM(info.Code, "LongLabel");
                var valueAttribute = GetAttributeOfParameterFromRAM(info.Code, "Value");

                //Label
                if (labelAttribute != null)
                {
                    info.LongLabel = labelAttribute.AsString();
                }

                //value
                if (valueAttribute != null)
                {
                    RegisterLinker(info.Id, valueAttribute);
                }

                //Add to the dictionary
                currentMonitoringParameters.Add(info.Id, info);

                //Update the group
                if (currentMonitoringParametersGroup != null)
                {
                    IParameter parameter = GetParameterFromRAM(parameterId);
                    if (parameter != null)
                        currentMonitoringParametersGroup.AddParameter(parameter, parameter.Id);
                }
                return info.Id;
            }
            return null;
        }

        public override void UnlinkMonitoringParameterNotifications(string controlId)
        {
            if (string.IsNullOrEmpty(controlId))
                return;
            // The link is removed even when the ID is not in the dictionary; the group and
            // dictionary are only touched for a known entry.
            this.BusinessPresenter.UnRegisterLink(controlId);

            ParamControlInfo currentMonitoringParam;

            if (currentMonitoringParameters.TryGetValue(controlId, out currentMonitoringParam))
            {
                //Update the group
                currentMonitoringParametersGroup.RemoveParameter(currentMonitoringParam.Code);

                //Remove from the dictionary
                currentMonitoringParameters.Remove(controlId);
                // Notification is sent only when an entry was actually removed.
                base.NotifyToFDTOnParameterChanged();
            }
        }
        /// <summary>
        /// Setting entries carry two links, the value and "_Range", so both are removed.
        /// </summary>
        public override void UnlinkSettingParameterNotifications(string controlId)
        {
            if (string.IsNullOrEmpty(controlId))
                return;
            this.BusinessPresenter.UnRegisterLink(controlId);
            this.BusinessPresenter.UnRegisterLink(controlId + "_Range");

            SettingParamControlInfo currentSettingsParam;

            if (currentSettingsParameters.TryGetValue(controlId, out currentSettingsParam))
            {
                //Update the group
                currentSettingsParametersGroup.RemoveParameter(currentSettingsParam.Code);

                //Remove from the dictionary
                currentSettingsParameters.Remove(controlId);
                base.NotifyToFDTOnParameterChanged();
            }
        }

        protected override void UpdateOnIOParameterValueChange(string controlId)
        {
            // The HMI is contacted only when the info update reports a change and the entry is
            // still present.
            if (UpdateIOParameterInfo(controlId))
            {
                IOParamControlInfo info;
                if (CurrentIOParameters.TryGetValue(controlId, out info))
                {
                    SendInfoToHMI("SetControlValue", info);
                }
            }
        }

        /// <summary>
        /// Refreshes one setting entry from its RAM Value attribute and returns true whenever the
        /// attribute has a data type, whether or not any field differs.
        /// </summary>
        protected override bool UpdateSettingParameterInfo(string controlId)
        {
            bool changed = false;
            SettingParamControlInfo modelSettingsParam;

            if (!string.IsNullOrEmpty(controlId) && currentSettingsParameters.TryGetValue(controlId, out modelSettingsParam))
            {
                IAttribute attrValue = GetAttributeOfParameterFromRAM(modelSettingsParam.Code, "Value");
                if (attrValue != null)
                {
                    var dataType = attrValue.DataType;
                    if (dataType != null)
                    {
                        // Enum data types are recognised by a base type whose name starts with
                        // "Enum", which selects a combo box; anything else gets a plain input.
                        Type baseType = dataType.GetType().BaseType;
                        if (baseType != null &&
                            baseType.Name.StartsWith("Enum"))
                        {
                            modelSettingsParam.ValueControlType = ValueControlType.EnumDictionaryComboBox;

                            Collection<string> newValues = new Collection<string>(GetPossibleValues(attrValue));
                            // The item list is replaced only when its contents differ, so an
                            // unchanged list keeps the same collection instance.
                            if (!Utilities.AreEnumItemsEqual(modelSettingsParam.EnumItems, newValues))
                            {
                                modelSettingsParam.EnumItems = newValues;
                            }
                        }
                        else
                        {
                            modelSettingsParam.ValueControlType = ValueControlType.Input;
                        }

                        string value = GetDisplayModeValue(attrValue);
                        // An empty display string keeps the previous value rather than blanking
                        // it.
                        if (!string.IsNullOrEmpty(value))
                        {
                            modelSettingsParam.Value = value;
                        }

                        // With F700 at "0", a MotorRunning_State parameter such as one in
                        // mutableSettingParameterIds is enabled only if GatingOffHappened is true,
                        // and all others are enabled. With "1" every control is disabled. For any
                        // other value, the enabled state is left as it was.
                        if (paramF700Attrib.AsHexString().Equals("0"))
                        {
                            if (mutableSettingParameterIds.Contains(modelSettingsParam.Code))
                            {
                                modelSettingsParam.ValueControlEnabled = GatingOffHappened();
                            }
                            else
                                modelSettingsParam.ValueControlEnabled = true;
                        }
                        else if (paramF700Attrib.AsHexString().Equals("1"))
                        {
                            modelSettingsParam.ValueControlEnabled = false;
                        }


                        changed = true;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// The base handling runs first, then every setting control's enabled state is recomputed.
        /// </summary>
        protected override void OnSynchronizedAttributeValueChange()
        {
            base.OnSynchronizedAttributeValueChange();

            //Update the protection status of all setting parameters
            UpdateProtectionStatus();
        }

        /// <summary>
        /// Only the MotorRunning_State parameters depend on the gating-off state, so only those
        /// controls are refreshed.
        /// </summary>
        protected override void UpdateGatingOffStatus()
        {
            foreach (var param in DeviceModel.GetGroup("MotorRunning_State").GetParameters())
            {
                UpdateOnSettingParameterValueChange("Setting_" + param.Id);
            }
        }

        /// <summary>
        /// Builds an analog or bit IO entry depending on membership in SupportedIOAnalogParamIds.
        /// It returns the control ID, or null for an empty ID, an ID already present, or one of
        /// FD06, FD07, FA50 and FA51.
        /// </summary>
        protected override string AddIOParameter(string parameterId)
        {
            if (string.IsNullOrEmpty(parameterId))
                return null;

            string id = "InputOutputTerminal_" + parameterId;

            if (!CurrentIOParameters.ContainsKey(id))
            {
                IOParamControlInfo info = null;

                if (SupportedIOAnalogParamIds.Contains(parameterId))
                {
                    info = new IOAnalogParamControlInfo
                    {
                        Id = id,
                        Code = parameterId
                    };
                }
                else
                {
                    info = new IOBitParamControlInfo()
                    {
                        Id = id,
                        Code = parameterId
                    };
                }

                var valueAttribute = GetAttributeOfParameterFromRAM(parameterId, "Value");
                var labelAttribute = GetAttributeOfParameterFromRAM(parameterId, "LongLabel");
                var possibleValues = GetAttributeOfParameterFromRAM(info.Code, "RegisterBit");

                //Possible values
                if (possibleValues != null)
                {
                    // The RegisterBit and Value attributes share the same control ID, so a change
                    // in either is routed to the same IO update.
                    RegisterLinker(info.Id, possibleValues);
                }

                //value
                if (valueAttribute != null)
                {
                    RegisterLinker(info.Id, valueAttribute);
                }

                //Label
                if (labelAttribute != null)
                {
                    info.LongLabel = labelAttribute.AsString();
                }

                if (info is IOAnalogParamControlInfo)
                {
                    //If the parameter is an analog, then it has RegisterBit attribute
                    //so we need to register this attribute too because the ranges change sometimes.
                    var analogAttribute = IOAnalogParametersGroup.GetParameter(parameterId).GetAttribute("RegisterBit");
                    if (analogAttribute != null)
                    {
                        RegisterLinker(info.Id + "_Analog", analogAttribute);
                    }
                }

                // The four excluded IDs still have their linkers registered above, but they are
                // left out of the dictionary and null is returned.
                if (!string.Equals(parameterId, FD06ParameterId) && !string.Equals(parameterId, FD07ParameterId) &&
                    !string.Equals(parameterId, FA50ParameterId) && !string.Equals(parameterId, FA51ParameterId))
                {
                    //Add to the dictionary
                    CurrentIOParameters.Add(info.Id, info);
                    return info.Id;
                }
            }

           return null;
        }

        /// <summary>
        /// Looks the ID up in the RAM configuration, returning null for an empty ID or when no RAM
        /// configuration is present.
        /// </summary>
        protected override IParameter GetParameterFromRAM(string parameterId)
        {
            if (string.IsNullOrEmpty(parameterId))
                return null;

            if (ramConfiguration != null)
                return ramConfiguration.GetParameter(parameterId);

            return null;
        }
        #endregion

        #region Private static constants
        private static class MutableAttributeValues
        {
            public const string Never = "Never";
            public const string Internal = "Internal";
            public const string GatingOff = "GatingOff";
        }
        #endregion
    }
}
