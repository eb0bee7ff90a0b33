namespace iDetector
{
    /// <summary>
    /// The SDK's text for an error code.
    /// </summary>
    public static class ErrorHelper
    {
        public static string GetErrorDesp(int errorCode)
        {
            ErrorInfo info = new ErrorInfo();
            SdkInterface.GetErrInfo(errorCode, ref info);
            return string.Format("{0}({1})", info.strDescription, errorCode);
        }
    }
}
