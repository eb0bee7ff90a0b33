/*
 * Evaluates a button's configured visibility rules against live detector attribute values read
 * through the SDK.
 */
using System.Linq;

namespace iDetector.AttrVisibilityManager
{
    public class ButtonVisibilityManager
    {
        public bool CheckCondition(ButtonInfo btnInfo, int detID)
        {
            if (btnInfo == null)
            {
                return false;
            }

            // A button with no alternatives is always visible; otherwise it becomes visible as
            // soon as one alternative has every one of its conditions met.
            if (btnInfo.OptionConditions.Count == 0)
            {
                return true;
            }

            foreach (var cond in btnInfo.OptionConditions)
            {
                bool isVisible = true;
                // ToList forces the lazy Select to run, and the non-short-circuit & queries every
                // attribute. For FPD_ATTR_ID_TEST_03 the expected value is a bit mask: expected 5
                // with attribute 7 passes because 7 & 5 is 5. All other IDs need exact equality.
                cond.Conditions.Select(item => isVisible = isVisible & 
                    (item.AttrID == (int)AttrID.FPD_ATTR_ID_TEST_03
                    ?
                    item.ExpectedValue == 
                    (SdkInterface.GetAttrInt(detID, item.AttrID) & item.ExpectedValue)
                    :
                    SdkInterface.GetAttrInt(detID, item.AttrID) == item.ExpectedValue)
                    ).ToList(); ;
                if (isVisible)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
