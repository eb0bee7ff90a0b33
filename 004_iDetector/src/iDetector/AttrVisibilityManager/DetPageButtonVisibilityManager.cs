/*
 * Decides whether a named detector-page button is shown: if the product has no DetPageButtons
 * section or no button with exactly that name, it is hidden; otherwise the shared condition check
 * decides.
 */
namespace iDetector.AttrVisibilityManager
{
    public class DetPageButtonVisibilityManager : ButtonVisibilityManager
    {
        public bool IsVisible(ProductInfo curPrdInfo, int detID, string btnName)
        {
            if (curPrdInfo.DetPageButtons == null)
            {
                return false;
            }

            ButtonInfo btnInfo = curPrdInfo.DetPageButtons.Items.Find(item => item.name.Equals(btnName));
            return CheckCondition(btnInfo, detID);
        }
    }
}
