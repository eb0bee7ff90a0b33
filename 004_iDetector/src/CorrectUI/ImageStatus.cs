/*
 * Declares a three-valued image status: OK, NO and QUESTION.
 */
namespace CorrectUI
{
    public enum ImageStatus
    {
        OK,
        NO,
        QUESTION,
    }
    
}
