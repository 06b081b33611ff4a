// Stand-in for the client SDK (Microsoft.Lync.Model) and the running client it talks to: the client
// lives in this process, keeps its state and contacts, and raises its events on the caller's thread.
// It holds only the members the plug-in uses; Extensibility.Person plays the person at the client.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Lync.Model {
    public enum ClientState { Invalid = -1, SignedOut = 1, SignedIn = 3 }

    /// <summary>
    /// This stub has only three availability values, while the SDK's ContactAvailability also has
    /// others such as Away and Offline.
    /// </summary>
    public enum ContactAvailability { None = 0, Free = 3500, Busy = 6500 }

    public enum ContactInformationType { Availability, ActivityId, ContactEndpoints, PhotoUri }

    public enum PublishableContactInformationType { Availability, ActivityId }

    public enum ContactEndpointType { Lync, WorkPhone, HomePhone, MobilePhone, OtherPhone }

    public class ContactEndpoint {
        public ContactEndpoint(ContactEndpointType type, string uri) {
            Type = type;
            Uri = uri;
        }

        public ContactEndpointType Type { get; private set; }
        public string Uri { get; private set; }
    }

    public class ClientStateChangedEventArgs : EventArgs {
        public ClientState NewState { get; internal set; }
    }

    public class ContactInformationChangedEventArgs : EventArgs {
        public List<ContactInformationType> ChangedContactInformation { get; internal set; }
    }

    public class Contact {
        readonly Dictionary<ContactInformationType, object> information = new Dictionary<ContactInformationType, object>();

        public event EventHandler<ContactInformationChangedEventArgs> ContactInformationChanged;

        public object GetContactInformation(ContactInformationType type) {
            object value;
            information.TryGetValue(type, out value);
            return value;
        }

        // Stores each value and raises ContactInformationChanged once with the types whose value changed.
        internal void SetContactInformation(Dictionary<ContactInformationType, object> values) {
            List<ContactInformationType> changed = new List<ContactInformationType>();
            foreach (KeyValuePair<ContactInformationType, object> pair in values) {
                if (!Equals(GetContactInformation(pair.Key), pair.Value)) {
                    information[pair.Key] = pair.Value;
                    changed.Add(pair.Key);
                }
            }
            if (changed.Count > 0 && ContactInformationChanged != null)
                ContactInformationChanged(this, new ContactInformationChangedEventArgs { ChangedContactInformation = changed });
        }
    }

    public class Self {
        public Contact Contact { get; internal set; }

        // Publishing completes at once: the values are written to the self contact, then the callback runs.
        public IAsyncResult BeginPublishContactInformation(Dictionary<PublishableContactInformationType, object> values, AsyncCallback callback, object state) {
            Dictionary<ContactInformationType, object> information = new Dictionary<ContactInformationType, object>();
            foreach (KeyValuePair<PublishableContactInformationType, object> pair in values)
                information[(ContactInformationType)Enum.Parse(typeof(ContactInformationType), pair.Key.ToString())] = pair.Value;
            Contact.SetContactInformation(information);
            TaskCompletionSource<object> published = new TaskCompletionSource<object>(state);
            published.SetResult(null);
            if (callback != null)
                callback(published.Task);
            return published.Task;
        }

        /// <summary>
        /// An empty body here; in the SDK, EndPublishContactInformation throws when the publish
        /// failed.
        /// </summary>
        public void EndPublishContactInformation(IAsyncResult result) {
        }
    }

    public class ContactManager {
        internal readonly Dictionary<string, Contact> contacts = new Dictionary<string, Contact>();

        public Contact GetContactByUri(string uri) {
            Contact contact;
            if (!contacts.TryGetValue(uri, out contact))
                throw new ArgumentException("The client knows no contact " + uri + ".");
            return contact;
        }
    }

    public class LyncClient {
        internal static LyncClient running;

        /// <summary>
        /// The sideBySide argument is ignored here, and with no running client this stub throws
        /// InvalidOperationException where the SDK throws ClientNotFoundException.
        /// </summary>
        public static LyncClient GetClient(bool sideBySide) {
            if (running == null)
                throw new InvalidOperationException("The client is not running.");
            return running;
        }

        public ClientState State { get; private set; }
        public Self Self { get; private set; }
        public ContactManager ContactManager { get; private set; }
        public Conversation.ConversationManager ConversationManager { get; private set; }

        public event EventHandler<ClientStateChangedEventArgs> StateChanged;
        public event EventHandler ClientDisconnected;

        internal LyncClient() {
            State = ClientState.SignedOut;
            Self = new Self();
            ContactManager = new ContactManager();
            ConversationManager = new Conversation.ConversationManager();
        }

        internal void ChangeState(ClientState state) {
            State = state;
            if (StateChanged != null)
                StateChanged(this, new ClientStateChangedEventArgs { NewState = state });
        }

        internal void Exit() {
            State = ClientState.Invalid;
            running = null;
            if (ClientDisconnected != null)
                ClientDisconnected(this, EventArgs.Empty);
        }
    }
}
