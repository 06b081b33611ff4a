// Stand-in's own (Microsoft.Lync.Model.Extensibility): plays the person at the running client, for
// the example and the tests. Each call acts on the client that StartClient started.
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Extensibility {
    public static class Person {
        static LyncClient Client { get { return LyncClient.GetClient(false); } }

        // A new client, signed out, with no contacts or conversations.
        public static void StartClient() {
            LyncClient.running = new LyncClient();
        }

        // The self contact is made on the first sign-in and kept for the client's life.
        public static void SignIn() {
            if (Client.Self.Contact == null)
                Client.Self.Contact = new Contact();
            SetPresence(ContactAvailability.Free, null);
            Client.ChangeState(ClientState.SignedIn);
        }

        public static void SignOut() {
            Client.ChangeState(ClientState.SignedOut);
        }

        // A null activity id leaves the activity as it is.
        public static void SetPresence(ContactAvailability availability, string activityId) {
            Dictionary<ContactInformationType, object> presence = new Dictionary<ContactInformationType, object>();
            presence[ContactInformationType.Availability] = availability;
            if (activityId != null)
                presence[ContactInformationType.ActivityId] = activityId;
            Client.Self.Contact.SetContactInformation(presence);
        }

        public static void AddContact(string address, string photoUri, params ContactEndpoint[] endpoints) {
            Contact contact = new Contact();
            contact.SetContactInformation(new Dictionary<ContactInformationType, object> {
                { ContactInformationType.PhotoUri, photoUri },
                { ContactInformationType.ContactEndpoints, new List<object>(endpoints) }
            });
            Client.ContactManager.contacts[address] = contact;
        }

        public static Conversation.Conversation AddConversation() {
            return Client.ConversationManager.Add();
        }

        public static void RemoveConversation(Conversation.Conversation conversation) {
            Client.ConversationManager.Remove(conversation);
        }

        public static void ExitClient() {
            Client.Exit();
        }
    }
}
