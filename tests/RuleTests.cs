using System.Collections.Generic;
using System.IO;
using glocomSkypePlugin;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Extensibility;
using Xunit;

namespace Tests {
    // The rules and branches the jobs rest on.
    public class RuleTests : ClientTest {
        [Fact]
        public void NoRunningClientGivesFalseAndALogLine() {
            MakeLogFolder();
            // Exiting sets LyncClient.running to null, so the stub's GetClient throws
            // InvalidOperationException, which initLyncClient must log under its own name and
            // report as false.
            Person.ExitClient();
            Assert.False(Main.initLyncClient());
            Assert.Contains("[initLyncClient] System.InvalidOperationException", File.ReadAllText(LogFile));
        }

        [Fact]
        public void WhileSignedOutPresenceReadsEmptyAndNothingIsPublished() {
            Person.SignIn();
            Person.SetPresence(ContactAvailability.Free, "in-a-meeting");
            Person.SignOut();
            Main.initLyncClient();
            // While signed out the readers must give 0, empty and 0, and neither publishing call
            // may change the self contact, which keeps the Free and in-a-meeting set before
            // sign-out.
            Person.AddConversation();
            Main.setLyncClientOnCall();
            Main.setLyncClientDNDoff(6500, "away");
            Assert.Equal(0, Main.getCurrentLyncState());
            Assert.Equal("", Main.getCurrentLyncActivityId());
            Assert.Equal(0, Main.getNumberOfSkypeCalls());
            Contact self = LyncClient.GetClient(false).Self.Contact;
            Assert.Equal(ContactAvailability.Free, self.GetContactInformation(ContactInformationType.Availability));
            Assert.Equal("in-a-meeting", self.GetContactInformation(ContactInformationType.ActivityId));
        }

        [Fact]
        public void PresenceCallbackAfterALaterSignInAndNotForActivityAlone() {
            List<int> availabilities = new List<int>();
            Main.initLyncClient();
            Main.setNotificationFunction(availabilities.Add);
            Person.SignIn();
            // Busy after sign-in gives nothing, since presence changes are only reported once
            // setSkypeStatusChangedEvent is called while signed in.
            Person.SetPresence(ContactAvailability.Busy, null);
            Assert.Empty(availabilities);
            Main.setSkypeStatusChangedEvent();
            // Availability stays Busy here, so the stub reports only ActivityId as changed and no
            // callback is expected; the switch to Free then gives the single 3500.
            Person.SetPresence(ContactAvailability.Busy, "in-a-meeting");
            Person.SetPresence(ContactAvailability.Free, null);
            Assert.Equal(new[] { 3500 }, availabilities);
        }

        [Fact]
        public void LyncLogOutStopsOnlyTheStateCallback() {
            List<int> states = new List<int>();
            List<int> changes = new List<int>();
            Main.initLyncClient();
            Main.skypeClientLoggedIn(states.Add);
            Main.getNumberOfActiveSkypeCalls(changes.Add);
            // lyncLogOut drops the state callback but not the call callback, so sign-in reports
            // nothing while the new conversation still gives 1.
            Main.lyncLogOut();
            Person.SignIn();
            Person.AddConversation();
            Assert.Empty(states);
            Assert.Equal(new[] { 1 }, changes);
        }

        [Fact]
        public void DetachBeforeAnySignInRemovesTheConversationHandlers() {
            List<int> changes = new List<int>();
            Main.initLyncClient();
            Main.getNumberOfActiveSkypeCalls(changes.Add);
            // Detaching without ever signing in must still remove the conversation handlers.
            Main.glocomLogOut();
            Person.AddConversation();
            Assert.Empty(changes);
        }

        [Fact]
        public void ContactNumbersNameTheFourPhoneTypesTrimmedAndLeaveOutTheSipAddress() {
            // A null photo URI gives an empty first line; the sip endpoint must be left out, and
            // the trailing space in the work number trimmed.
            Person.AddContact("bob@example.com", null,
                new ContactEndpoint(ContactEndpointType.Lync, "sip:bob@example.com"),
                new ContactEndpoint(ContactEndpointType.WorkPhone, "tel:+15551234 "),
                new ContactEndpoint(ContactEndpointType.HomePhone, "tel:+15552222"),
                new ContactEndpoint(ContactEndpointType.MobilePhone, "tel:+15553333"),
                new ContactEndpoint(ContactEndpointType.OtherPhone, "tel:+15554444"));
            Main.initLyncClient();
            Assert.Equal("\nWork Phone:+15551234\nHome Phone:+15552222\nMobile Phone:+15553333\nOther Phone:+15554444\n",
                Main.getNumbersOfClickedContact("bob@example.com"));
            // The stub's GetContactByUri throws for an unknown address, and the listing is then
            // expected to be just a newline.
            Assert.Equal("\n", Main.getNumbersOfClickedContact("nobody@example.com"));
        }

        [Fact]
        public void WithoutTheLogFolderNothingIsLogged() {
            // The fresh profile has no gloCOM3 folder, so the message is dropped and the folder
            // must not be created.
            Main.LogMessagesToFile("dropped");
            Assert.False(Directory.Exists(Path.GetDirectoryName(LogFile)));
        }
    }
}
