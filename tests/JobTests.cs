using System.Collections.Generic;
using System.IO;
using glocomSkypePlugin;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Extensibility;
using Xunit;

namespace Tests {
    // One test for each thing the plug-in does.
    public class JobTests : ClientTest {
        [Fact]
        public void AttachesToTheRunningClient() {
            Assert.True(Main.initLyncClient());
        }

        [Fact]
        public void StateChangesReachTheStateCallback() {
            List<int> states = new List<int>();
            Main.initLyncClient();
            Main.skypeClientLoggedIn(states.Add);
            Person.SignIn();
            Person.SignOut();
            Person.ExitClient();
            // 3 and 1 are SignedIn and SignedOut as the stub numbers ClientState; on exit the
            // callback is expected to get 5555, a value not in that enum.
            Assert.Equal(new[] { 3, 1, 5555 }, states);
        }

        [Fact]
        public void ReadsOwnPresence() {
            Person.SignIn();
            Main.initLyncClient();
            Person.SetPresence(ContactAvailability.Busy, "in-a-meeting");
            // Busy is 6500 in the stub; both availability getters must return it, and both
            // activity-id getters, whose names differ only in case, the same id.
            Assert.Equal(6500, Main.getCurrentLyncState());
            Assert.Equal(6500, Main.getCurrentAvailability());
            Assert.Equal("in-a-meeting", Main.getCurrentLyncActivityId());
            Assert.Equal("in-a-meeting", Main.GetCurrentLyncActivityId());
        }

        [Fact]
        public void AvailabilityChangesReachThePresenceCallback() {
            List<int> availabilities = new List<int>();
            Person.SignIn();
            Main.initLyncClient();
            Main.setNotificationFunction(availabilities.Add);
            // The presence callback is hooked here, after sign-in, and then each availability
            // change is expected to arrive as its int value.
            Main.setSkypeStatusChangedEvent();
            Person.SetPresence(ContactAvailability.Busy, null);
            Person.SetPresence(ContactAvailability.Free, null);
            Assert.Equal(new[] { 6500, 3500 }, availabilities);
        }

        [Fact]
        public void SetsOwnPresenceAndAnEmptyActivityIdKeepsTheActivity() {
            Person.SignIn();
            Main.initLyncClient();
            Main.setLyncClientOnCall();
            Assert.Equal(6500, Main.getCurrentLyncState());
            Assert.Equal("on-the-phone", Main.getCurrentLyncActivityId());
            // An empty activity id changes the availability but keeps on-the-phone; a non-empty
            // one replaces the activity too.
            Main.setLyncClientDNDoff(3500, "");
            Assert.Equal(3500, Main.getCurrentLyncState());
            Assert.Equal("on-the-phone", Main.getCurrentLyncActivityId());
            Main.setLyncClientDNDoff(6500, "in-a-meeting");
            Assert.Equal(6500, Main.getCurrentLyncState());
            Assert.Equal("in-a-meeting", Main.getCurrentLyncActivityId());
        }

        [Fact]
        public void CountsAndReportsConversations() {
            List<int> changes = new List<int>();
            Person.SignIn();
            Main.initLyncClient();
            // The call callback should get 1 for each added conversation and -1 for each removed
            // one, while getNumberOfSkypeCalls reads the current count, here 2 and then 1.
            Main.getNumberOfActiveSkypeCalls(changes.Add);
            var first = Person.AddConversation();
            Person.AddConversation();
            Assert.Equal(2, Main.getNumberOfSkypeCalls());
            Person.RemoveConversation(first);
            Assert.Equal(1, Main.getNumberOfSkypeCalls());
            Assert.Equal(new[] { 1, 1, -1 }, changes);
        }

        [Fact]
        public void ListsTheNumbersOfAContact() {
            Person.AddContact("ann@example.com", "https://example.com/ann.jpg",
                new ContactEndpoint(ContactEndpointType.WorkPhone, "tel:+15551230001"),
                new ContactEndpoint(ContactEndpointType.MobilePhone, "tel:+15551230002"));
            Main.initLyncClient();
            // Expected shape: the photo URI, then one "label:number" line per phone endpoint with
            // the tel: prefix dropped, every line ended by \n.
            Assert.Equal("https://example.com/ann.jpg\nWork Phone:+15551230001\nMobile Phone:+15551230002\n",
                Main.getNumbersOfClickedContact("ann@example.com"));
            // A contact with no endpoints gives only its photo line, and the {1} in its URI must
            // come through as written.
            Person.AddContact("bob@example.com", "https://example.com/photo?id={1}");
            Assert.Equal("https://example.com/photo?id={1}\n", Main.getNumbersOfClickedContact("bob@example.com"));
        }

        [Fact]
        public void DetachForgetsTheClientAndTheCallbacks() {
            List<int> calls = new List<int>();
            Person.SignIn();
            Main.initLyncClient();
            Main.skypeClientLoggedIn(calls.Add);
            Main.setNotificationFunction(calls.Add);
            Main.getNumberOfActiveSkypeCalls(calls.Add);
            // After glocomLogOut no callback may fire, and the readers must give 0, empty and 0
            // even though the client stays signed in with a conversation open.
            Main.glocomLogOut();
            Person.SetPresence(ContactAvailability.Busy, "in-a-meeting");
            Person.AddConversation();
            Assert.Equal(0, Main.getCurrentLyncState());
            Assert.Equal("", Main.getCurrentLyncActivityId());
            Assert.Equal(0, Main.getNumberOfSkypeCalls());
            Person.SignOut();
            Assert.Empty(calls);
            // Attaching again must work after a detach, with the new state callback getting 5555
            // when the client exits.
            Main.initLyncClient();
            Main.skypeClientLoggedIn(calls.Add);
            Person.ExitClient();
            Assert.Equal(new[] { 5555 }, calls);
        }

        [Fact]
        public void LogsToTheLogFolder() {
            // LogFile is skypeLog.txt under gloCOM3 in the test profile; each call must add one
            // line, and the message must end the line followed by a period.
            MakeLogFolder();
            Main.LogMessagesToFile("first");
            Main.LogMessagesToFile("second");
            string[] lines = File.ReadAllLines(LogFile);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(": second.", lines[1]);
        }
    }
}
