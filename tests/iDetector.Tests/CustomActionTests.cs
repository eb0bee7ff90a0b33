/*
 * Checks that the installer's custom action rejects a drive-root target directory by throwing an
 * InstallException whose message mentions the root directory, before it runs any install step.
 */
using System.Collections;
using System.Configuration.Install;
using Xunit;

namespace iDetector.Tests
{
    public class CustomActionTests
    {
        [Fact]
        public void InstallToADriveRootIsRefusedBeforeAnyStep()
        {
            // The installer passes "[TARGETDIR]\", so a drive root arrives as "D:\\".
            var action = new CCustomAction.CustomAction();
            action.Context = new InstallContext();
            // The doubled backslash matches the separator the installer appends, so the root check
            // has to see through the trailing separators.
            action.Context.Parameters["targetdir"] = @"D:\\";

            var ex = Assert.Throws<InstallException>(() => action.Install(new Hashtable()));
            Assert.Contains("root directory", ex.Message);
        }
    }
}
