/*
 * Decides whether a named calibration-page button is shown: if the product has no CalibPageButtons
 * section or no button with exactly that name, it is hidden; otherwise the shared condition check
 * decides.
 */
namespace iDetector.AttrVisibilityManager
{
    public class CalibPageButtonVisibilityManager : ButtonVisibilityManager
    {
        public bool IsVisible(ProductInfo curPrdInfo, int detID, string btnName)
        {
            if (curPrdInfo.CalibPageButtons == null)
            {
                return false;
            }

            ButtonInfo btnInfo = curPrdInfo.CalibPageButtons.Items.Find(item => item.name.Equals(btnName));
            return CheckCondition(btnInfo, detID);
        }
    }
}
