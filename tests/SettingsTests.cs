/*
 * Round-trips user settings: it saves known values, overwrites them in memory and reloads, then
 * checks that the saved values return. Settings.Default is shared, so the originals are captured
 * first and restored and saved in finally even when an assertion fails.
 */
using bravelia.ASAP2If.Properties;
using bravelia.Comm.CAN;
using bravelia.Comm.LIN;
using Xunit;

namespace bravelia.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ReloadGivesBackTheSavedValues()
        {
            var settings = Settings.Default;
            bool showCMD = settings.CANLogShowCMD;
            var canFilter = settings.CANIDFilter;
            var linFilter = settings.LINIDFilter;
            try
            {
                settings.CANLogShowCMD = false;
                settings.CANIDFilter = new CANFilterIDs(new uint[] { 0x100, 0x80000200 });
                settings.LINIDFilter = new LINFilterIDs(new byte[] { 0x3C });
                settings.Save();
                // Changing the values after Save, including nulls, shows that Reload replaces them
                // from the store.
                settings.CANLogShowCMD = true;
                settings.CANIDFilter = null;
                settings.LINIDFilter = null;

                settings.Reload();
                Assert.False(settings.CANLogShowCMD);
                // SetEquals ignores order, so only the contents of the filter matter.
                Assert.True(settings.CANIDFilter.SetEquals(new uint[] { 0x100, 0x80000200 }));
                Assert.True(settings.LINIDFilter.SetEquals(new byte[] { 0x3C }));
            }
            finally
            {
                settings.CANLogShowCMD = showCMD;
                settings.CANIDFilter = canFilter;
                settings.LINIDFilter = linFilter;
                settings.Save();
            }
        }
    }
}
