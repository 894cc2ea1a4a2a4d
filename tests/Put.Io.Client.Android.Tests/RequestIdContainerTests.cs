/*
 * Checks that RequestIdContainer keeps 5 when 3 is set after it, carries the id through a Bundle
 * under a key, and reads back null from a bundle that lacks that key.
 */
using Android.OS;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Xunit;

namespace Put.Io.Client.Android.Tests
{
    public class RequestIdContainerTests
    {
        [Fact]
        public void KeepsTheNewestIdAndRestoresItFromABundle()
        {
            var container = new RequestIdContainer();
            container.SetRequestId(5);
            container.SetRequestId(3);
            // Setting 5 and then 3 leaves 5, so a lower id does not replace a higher one.
            Assert.Equal(5, container.GetRequestId());

            var bundle = new Bundle();
            container.SaveToBundle(bundle, "files");
            var restored = new RequestIdContainer();
            restored.RestoreFromBundle(bundle, "files");
            Assert.Equal(5, restored.GetRequestId());

            restored.RestoreFromBundle(new Bundle(), "files");
            // Restoring from an empty bundle clears the held 5 to null instead of leaving it in
            // place.
            Assert.Null(restored.GetRequestId());
        }
    }
}
