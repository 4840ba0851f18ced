using System;
using System.Collections.Generic;
using Operate.Common;
using ParametersManager.Context;
using ParametersManager.Valorizations.Attributes;

namespace Operate.Model
{
    /// <summary>
    /// What the frame calls for an operate tab: opens it, passes the drive's state on, and links
    /// drive attributes to the open model's controls.
    /// </summary>
    public abstract class BusinessPresenter
    {
        private readonly Dictionary<string, List<KeyValuePair<IAttribute, IAttributeValueChangedHandler>>> links =
            new Dictionary<string, List<KeyValuePair<IAttribute, IAttributeValueChangedHandler>>>();
        private bool gatingOff;

        public event Action<string, ParamControlInfo> InfoSentToHMI;

        public event EventHandler ParameterChanged;

        #region Properties

        public DeviceModel DeviceModel { get; set; }

        /// <summary>
        /// The open tab's model.
        /// </summary>
        public BusinessModel BusinessModel { get; private set; }

        /// <summary>
        /// False until the tab was shown once.
        /// </summary>
        public bool OperateTabVisited { get; private set; }

        /// <summary>
        /// The drive's power stage is gated off (motor stopped), as the frame reports it.
        /// </summary>
        public bool GatingOff
        {
            get { return gatingOff; }
            set
            {
                gatingOff = value;
                if (BusinessModel != null)
                    BusinessModel.GatingOffChanged();
            }
        }
        #endregion

        #region Public Methods

        public abstract BusinessModel InitializeBusinessModel();

        /// <summary>
        /// Drops every link, releases the old model and opens the tab with a fresh model.
        /// </summary>
        public void ShowOperateTab()
        {
            if (BusinessModel != null)
                BusinessModel.Release();
            foreach (string controlId in new List<string>(links.Keys))
            {
                UnRegisterLink(controlId);
            }
            BusinessModel = InitializeBusinessModel();
            BusinessModel.Initialize();
            OperateTabVisited = true;
        }

        /// <summary>
        /// The frame calls this after a sync with the drive.
        /// </summary>
        public void NotifySynchronizedAttributeValueChange()
        {
            if (BusinessModel != null)
                BusinessModel.SynchronizedAttributeValueChanged();
        }

        /// <summary>
        /// Passes each change of the attribute to the open model under the control id.
        /// </summary>
        public void RegisterLink(string controlId, IAttribute attribute)
        {
            IAttributeValueChangedHandler handler = delegate (object sender, IAttribute changed)
            {
                BusinessModel.NotificationLinkedDataHasChanged(controlId, changed.Value);
            };
            attribute.ValueChanged += handler;

            List<KeyValuePair<IAttribute, IAttributeValueChangedHandler>> idLinks;
            if (!links.TryGetValue(controlId, out idLinks))
            {
                idLinks = new List<KeyValuePair<IAttribute, IAttributeValueChangedHandler>>();
                links.Add(controlId, idLinks);
            }
            idLinks.Add(new KeyValuePair<IAttribute, IAttributeValueChangedHandler>(attribute, handler));
        }

        /// <summary>
        /// Drops all links of the control id; an id with none is fine.
        /// </summary>
        public void UnRegisterLink(string controlId)
        {
            List<KeyValuePair<IAttribute, IAttributeValueChangedHandler>> idLinks;
            if (links.TryGetValue(controlId, out idLinks))
            {
                foreach (KeyValuePair<IAttribute, IAttributeValueChangedHandler> link in idLinks)
                {
                    link.Key.ValueChanged -= link.Value;
                }
                links.Remove(controlId);
            }
        }
        #endregion

        #region Internal Methods

        internal void SendInfoToHMI(string command, ParamControlInfo info)
        {
            if (InfoSentToHMI != null)
                InfoSentToHMI(command, info);
        }

        internal void OnParameterChanged()
        {
            if (ParameterChanged != null)
                ParameterChanged(this, EventArgs.Empty);
        }
        #endregion
    }
}
