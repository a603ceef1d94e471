/*
 * Checks that DeviceInfo reports no name or resolution when built with no scanner present, and the
 * scanner's name and 640 x 480 resolution when built inside an EyePicture scope.
 */
using Xunit;

namespace LanmeVio.Tests
{
    public class DeviceInfoTests
    {
        [Fact]
        public void DescribesTheScannerOnlyWhenItIsAttached()
        {
            DeviceInfo none = new DeviceInfo();
            Assert.Null(none.getName());
            Assert.Null(none.Resolution());
            using (new EyePicture(EyePicture.Eye))
            {
                DeviceInfo info = new DeviceInfo();
                Assert.Equal("brameRix Iris Scanner (Model: EPI-1000)", info.getName());
                Assert.Equal("640 X 480", info.Resolution());
            }
        }
    }
}
