using Operate.Model;
using ParametersManager.Context;

namespace ATV212OpeartePresenters.Operate
{
    /// <summary>
    /// The start: what the frame calls to get this drive's operate presenter.
    /// </summary>
    public static class ATV212OperatePresenterFactory
    {
        /// <summary>
        /// Loads the device description and returns a presenter bound to it.
        /// </summary>
        public static BusinessPresenter CreatePresenter(string deviceDescriptionPath)
        {
            ATV212OperateBusinessPresenter presenter = new ATV212OperateBusinessPresenter();
            presenter.DeviceModel = DeviceModel.Load(deviceDescriptionPath);
            return presenter;
        }
    }
}
