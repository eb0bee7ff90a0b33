/*
 * Fits a line through two dose and gray pairs at 70 kV, then checks that DoseAlgorithm turns a
 * gray value back into mAs with that fit.
 */
using CorrectUI;
using Xunit;

namespace iDetector.Tests
{
    public class CalibrationEarlierTests
    {
        [Fact]
        public void DoseStudyFitOnKnownPairs()
        {
            // gray = 200 * mAs + 100: 1 mAs gives 300, 3 mAs gives 700.
            DoseFactor df = new DoseFactor(70, 1.0, 3.0);
            df.Gray1 = 300;
            df.Gray2 = 700;
            Coefficient c = StudyAlgorithm.CalculateCoeff(df);
            Assert.Equal(200.0, c.Coeff);
            Assert.Equal(100.0, c.Intercept);

            DoseAlgorithm algorithm = new DoseAlgorithm();
            algorithm.UpdateCoeff(df.KV, c.Coeff, c.Intercept);
            // A gray of 2100 traced back: (2100 − 100) / 200 = 10 mAs.
            Assert.Equal(10.0, algorithm.GetDosemAs(70, 2100));
            // No coefficients were given for 80 kV, and the test expects 0 for that case.
            Assert.Equal(0.0, algorithm.GetDosemAs(80, 2100));
        }
    }
}
