/*
 * Decides whether a named acquisition-page button is shown: if the product has no AcqPageButtons
 * section or no button with exactly that name, it is hidden; otherwise the shared condition check
 * decides.
 */
namespace iDetector.AttrVisibilityManager
{
    public class AcqPageButtonVisibilityManager : ButtonVisibilityManager
    {
        public bool IsVisible(ProductInfo curPrdInfo, int detID, string btnName)
        {
            if (curPrdInfo.AcqPageButtons == null)
            {
                return false;
            }

            ButtonInfo btnInfo = curPrdInfo.AcqPageButtons.Items.Find(item => item.name.Equals(btnName));
            return CheckCondition(btnInfo, detID);
        }
    }
}
