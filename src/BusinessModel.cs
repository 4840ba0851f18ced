/*
 * Holds the controls one operate tab shows, in three id-keyed maps, along with the update steps
 * that derived drive models share. A derived model implements the abstract members that choose,
 * build, link and refresh the monitoring and setting controls. The presenter creates the model,
 * calls Initialize once, and then forwards gating-off, sync and release calls. Linked attribute
 * changes arrive at NotificationLinkedDataHasChanged through the presenter's handlers. The refresh
 * helpers read the "Value" attribute of a control's RAM parameter and store its display form, and
 * the UpdateOn helpers send a control to the HMI only when that read succeeded.
 */
using System.Collections.Generic;
using Operate.Common;
using ParametersManager.Context;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Parameters.Extractors;

namespace Operate.Model
{
    /// <summary>
    /// Base of an operate tab's model: the shown controls and the update steps all drives share;
    /// the drive's model chooses and builds the monitoring and setting controls.
    /// </summary>
    public abstract class BusinessModel
    {
        /// <summary>
        /// Set by Initialize and null before it.
        /// </summary>
        protected Configuration ramConfiguration;
        protected IList<IParameter> supportedMonitoringParamList;
        protected IList<IParameter> supportedSettingParamList;
        /// <summary>
        /// Both maps are left null unless the derived initializers assign them, so every reader
        /// must check for null.
        /// </summary>
        protected IDictionary<string, ParamControlInfo> currentMonitoringParameters;
        protected IDictionary<string, SettingParamControlInfo> currentSettingsParameters;

        #region Constructors

        protected BusinessModel(BusinessPresenter businessPresenter)
        {
            BusinessPresenter = businessPresenter;
            // The IO map is always created here, so unlike the other two maps it is never null.
            CurrentIOParameters = new Dictionary<string, IOParamControlInfo>();
        }
        #endregion

        #region Properties

        public BusinessPresenter BusinessPresenter { get; private set; }

        public IDictionary<string, ParamControlInfo> CurrentMonitoringParameters
        {
            get { return currentMonitoringParameters; }
        }

        public IDictionary<string, SettingParamControlInfo> CurrentSettingsParameters
        {
            get { return currentSettingsParameters; }
        }

        public IDictionary<string, IOParamControlInfo> CurrentIOParameters { get; private set; }

        protected DeviceModel DeviceModel
        {
            // Read through the presenter on each access, so the model always uses whatever
            // description the presenter currently holds.
            get { return BusinessPresenter.DeviceModel; }
        }

        protected bool OperateTabVisited
        {
            get { return BusinessPresenter.OperateTabVisited; }
        }

        protected IGroup IOAnalogParametersGroup { get; private set; }

        protected IList<string> SupportedIOAnalogParamIds { get; private set; }

        protected abstract string SupportedSettingsGroupName { get; }
        #endregion

        #region Abstract Methods

        public abstract void NotificationLinkedDataHasChanged(object objectId, object newValue);

        public abstract void UnlinkMonitoringParameterNotifications(string controlId);

        public abstract void UnlinkSettingParameterNotifications(string controlId);

        protected abstract void InitializeMonitoringParameters();

        protected abstract void InitializeSettingParameters();

        protected abstract string AddMonitoringParameter(string parameterId);

        protected abstract string AddSettingParameter(string parameterId);

        protected abstract string AddIOParameter(string parameterId);

        /// <summary>
        /// UpdateOnSettingParameterValueChange indexes currentSettingsParameters with controlId
        /// whenever this returns true, so true must mean the id is present in that map.
        /// </summary>
        protected abstract bool UpdateSettingParameterInfo(string controlId);

        protected abstract void UpdateOnIOParameterValueChange(string controlId);

        protected abstract void UpdateGatingOffStatus();

        protected abstract IParameter GetParameterFromRAM(string parameterId);
        #endregion

        #region Internal Methods

        /// <summary>
        /// Builds the controls of a freshly opened tab: monitoring, settings, then IO.
        /// </summary>
        internal void Initialize()
        {
            // Fetched before the derived initializers run, so they can read it.
            ramConfiguration = DeviceModel.GetConfiguration("RAM");
            InitializeMonitoringParameters();
            InitializeSettingParameters();

            // The analog ids are collected before any IO control is added, so AddIOParameter can
            // consult SupportedIOAnalogParamIds when it builds each control.
            IOAnalogParametersGroup = DeviceModel.GetGroup("OperateIOAnalogParameters");
            SupportedIOAnalogParamIds = new List<string>();
            foreach (IParameter parameter in IOAnalogParametersGroup.GetParameters())
            {
                SupportedIOAnalogParamIds.Add(parameter.Id);
            }
            foreach (IParameter parameter in DeviceModel.GetGroup("OperateIOParameters").GetParameters())
            {
                // AddIOParameter's returned id is refreshed at once. A null id simply makes the
                // refresh return false.
                UpdateIOParameterInfo(AddIOParameter(parameter.Id));
            }
        }

        internal void GatingOffChanged()
        {
            UpdateGatingOffStatus();
        }

        internal void SynchronizedAttributeValueChanged()
        {
            OnSynchronizedAttributeValueChange();
        }

        internal void Release()
        {
            OnRelease();
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Runs after the frame synchronized the attribute values with the drive.
        /// </summary>
        protected virtual void OnSynchronizedAttributeValueChange()
        {
        }

        /// <summary>
        /// Runs when the presenter replaces the model; drops what the model subscribed itself.
        /// </summary>
        protected virtual void OnRelease()
        {
        }

        /// <summary>
        /// False for a null or unknown id or a parameter without Value; else refreshes the value.
        /// </summary>
        protected bool UpdateMonitoringParameterInfo(string controlId)
        {
            return UpdateDisplayValue(currentMonitoringParameters, controlId);
        }

        /// <summary>
        /// False for a null or unknown id or a parameter without Value; else refreshes the value.
        /// </summary>
        protected bool UpdateIOParameterInfo(string controlId)
        {
            return UpdateDisplayValue(CurrentIOParameters, controlId);
        }

        protected void UpdateOnSettingParameterValueChange(string controlId)
        {
            // The control is sent only after a successful refresh, so an unknown id or a parameter
            // without a Value sends nothing.
            if (UpdateSettingParameterInfo(controlId))
                SendInfoToHMI("SetControlValue", currentSettingsParameters[controlId]);
        }

        protected void UpdateOnMonitoringParameterValueChange(string controlId)
        {
            if (UpdateMonitoringParameterInfo(controlId))
                SendInfoToHMI("SetControlValue", currentMonitoringParameters[controlId]);
        }

        /// <summary>
        /// Refreshes the setting whose id is the range id without its "_Range" suffix.
        /// </summary>
        protected void UpdateOnSettingRangeChange(string rangeControlId)
        {
            // Strips the six characters of "_Range", so "Setting_F012_Range" becomes
            // "Setting_F012". An id shorter than six characters makes Substring throw
            // ArgumentOutOfRangeException.
            UpdateOnSettingParameterValueChange(rangeControlId.Substring(0, rangeControlId.Length - "_Range".Length));
        }

        protected IAttribute GetAttributeOfParameterFromRAM(string parameterId, string attributeName)
        {
            IParameter parameter = GetParameterFromRAM(parameterId);
            // An unknown code yields null, just like a missing attribute, so callers need only one
            // null check.
            if (parameter == null)
                return null;
            return parameter.GetAttribute(attributeName);
        }

        protected void RegisterLinker(string controlId, IAttribute attribute)
        {
            // The presenter keeps links per control id and drops all of them when the tab is
            // reopened.
            BusinessPresenter.RegisterLink(controlId, attribute);
        }

        protected void SendInfoToHMI(string command, ParamControlInfo info)
        {
            BusinessPresenter.SendInfoToHMI(command, info);
        }

        protected void NotifyToFDTOnParameterChanged()
        {
            // Raises the presenter's ParameterChanged event for whoever subscribed to it.
            BusinessPresenter.OnParameterChanged();
        }

        protected bool GatingOffHappened()
        {
            // Returns the presenter's flag as the frame last set it.
            return BusinessPresenter.GatingOff;
        }

        protected IList<string> GetPossibleValues(IAttribute attribute)
        {
            return AttributeValueExtractor.GetPossibleValues(attribute);
        }

        protected string GetDisplayModeValue(IAttribute attribute)
        {
            return AttributeValueExtractor.GetDisplayModeValue(attribute);
        }
        #endregion

        /// <summary>
        /// Shared by the monitoring and IO refresh. The lookup goes through info.Code rather than
        /// the control id. For instance, an enum-typed F111 Value of "3" is stored as its label,
        /// "Reverse run", while a plain value such as "5000" is stored unchanged.
        /// </summary>
        private bool UpdateDisplayValue<T>(IDictionary<string, T> controls, string controlId) where T : ParamControlInfo
        {
            T info;
            if (controlId == null || !controls.TryGetValue(controlId, out info))
                return false;

            IAttribute value = GetAttributeOfParameterFromRAM(info.Code, "Value");
            if (value == null)
                return false;

            // An enum value that matches no item keeps its raw string, so F700 set to "2" displays
            // as "2".
            info.Value = GetDisplayModeValue(value);
            return true;
        }
    }
}
