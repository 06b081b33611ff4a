using glocomSkypePlugin;
using Microsoft.Lync.Model.Extensibility;
using Xunit;

namespace Tests {
    public class AttachTests {
        [Fact]
        public void InitLyncClientIsTrueOnlyWhileTheClientRuns() {
            Person.StartClient();
            Assert.True(Main.initLyncClient());
            Main.glocomLogOut();

            Person.ExitClient();
            Assert.False(Main.initLyncClient());
            Main.glocomLogOut();
        }
    }
}
