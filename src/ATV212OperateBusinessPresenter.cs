/*
 * Supplies the operate presenter's business model by building an ATV212OperateModel bound to this
 * presenter.
 */
using Operate.Model;

namespace ATV212OpeartePresenters.Operate
{
    internal class ATV212OperateBusinessPresenter : BusinessPresenter
    {
        #region Public Methods

        public override BusinessModel InitializeBusinessModel()
        {
            return new ATV212OperateModel(this);
        }
        #endregion
    }

}
