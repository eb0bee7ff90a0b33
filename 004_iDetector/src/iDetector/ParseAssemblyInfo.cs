using System.Reflection;

namespace iDetector
{
    /// <summary>
    /// The program's assembly attributes, as shown in window titles.
    /// </summary>
    public static class ParseAssemblyInfo
    {
        public static string AssemblyTitle
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                return attributes.Length > 0 ? ((AssemblyTitleAttribute)attributes[0]).Title : "";
            }
        }
    }
}
