using System;
using System.IO;
using glocomSkypePlugin;
using Microsoft.Lync.Model.Extensibility;
using Xunit;

// Main keeps static state, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    // Each test starts a fresh stand-in client, with USERPROFILE at a new folder that has no log
    // folder, and ends detached.
    public abstract class ClientTest : IDisposable {
        protected readonly string profile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        protected ClientTest() {
            Directory.CreateDirectory(profile);
            Environment.SetEnvironmentVariable("USERPROFILE", profile);
            Person.StartClient();
        }

        protected string LogFile { get { return Path.Combine(profile, "gloCOM3", "skypeLog.txt"); } }

        protected void MakeLogFolder() {
            Directory.CreateDirectory(Path.Combine(profile, "gloCOM3"));
        }

        public void Dispose() {
            Main.glocomLogOut();
            Directory.Delete(profile, true);
        }
    }
}
