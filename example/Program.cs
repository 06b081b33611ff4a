// Does the host application's part with the plug-in, against the stand-in client, printing each
// result and each callback as it comes.
using System;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Extensibility;
using Plugin = glocomSkypePlugin.Main;

static class Program {
    const string Address = "ann@example.com";

    static void Show(string call, object result) {
        // Convert.ToString turns a null result into an empty string, and each newline is printed
        // as \n so a multi-line result such as a contact's numbers stays on one output line.
        Console.WriteLine(call + ": " + Convert.ToString(result).Replace("\n", "\\n"));
    }

    static void Main() {
        Person.StartClient();
        // The Lync endpoint holds a sip: address, which RuleTests expects the number listing to
        // leave out, so only the two tel: numbers should be listed.
        Person.AddContact(Address, "https://example.com/ann.jpg",
            new ContactEndpoint(ContactEndpointType.Lync, "sip:" + Address),
            new ContactEndpoint(ContactEndpointType.WorkPhone, "tel:+15551230001"),
            new ContactEndpoint(ContactEndpointType.MobilePhone, "tel:+15551230002"));
        Show("initLyncClient", Plugin.initLyncClient());

        // The callbacks are registered while still signed out, so the lambda sees every state
        // change from SignIn on; it turns on presence reporting only once SignedIn arrives, since
        // RuleTests shows presence changes are not reported before that.
        Plugin.skypeClientLoggedIn(state => {
            Show("state callback", state);
            if (state == (int)ClientState.SignedIn)
                Plugin.setSkypeStatusChangedEvent();
        });
        Plugin.setNotificationFunction(availability => Show("presence callback", availability));
        Plugin.getNumberOfActiveSkypeCalls(change => Show("call callback", change));

        // SignIn sets the self contact to Free (3500) and then raises StateChanged, so the state
        // callback prints 3.
        Person.SignIn();
        Show("getCurrentLyncState", Plugin.getCurrentLyncState());
        Show("getCurrentLyncActivityId", Plugin.getCurrentLyncActivityId());

        Plugin.setLyncClientOnCall();
        Show("after setLyncClientOnCall", Plugin.getCurrentLyncState() + " " + Plugin.getCurrentLyncActivityId());
        // JobTests expects an empty activity id to keep the on-the-phone id that
        // setLyncClientOnCall set, while availability becomes 3500.
        Plugin.setLyncClientDNDoff(3500, "");
        Show("after setLyncClientDNDoff(3500, \"\")", Plugin.getCurrentLyncState() + " " + Plugin.getCurrentLyncActivityId());

        // The call callback is expected to print 1 here and -1 on removal, and the count between
        // them to read 1.
        var conversation = Person.AddConversation();
        Show("getNumberOfSkypeCalls", Plugin.getNumberOfSkypeCalls());
        Person.RemoveConversation(conversation);

        Show("getNumbersOfClickedContact(" + Address + ")", Plugin.getNumbersOfClickedContact(Address));
        Show("getNumbersOfClickedContact(nobody@example.com)", Plugin.getNumbersOfClickedContact("nobody@example.com"));

        // lyncLogOut stops the state callback, so neither SignOut nor ExitClient is printed as a
        // state change; glocomLogOut then detaches from the exited client.
        Plugin.lyncLogOut();
        Person.SignOut();
        Person.ExitClient();
        Plugin.glocomLogOut();
    }
}
