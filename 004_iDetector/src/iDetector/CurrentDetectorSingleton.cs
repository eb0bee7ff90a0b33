namespace iDetector
{
    /// <summary>
    /// The detector the user works with now (the last one connected or selected while Ready).
    /// </summary>
    public class CurrentDetectorSingleton
    {
        private static readonly CurrentDetectorSingleton _instance = new CurrentDetectorSingleton();

        public static CurrentDetectorSingleton Instance()
        {
            return _instance;
        }

        public Detector ActiveDetector { get; set; }
    }
}
