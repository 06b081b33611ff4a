/*
 * Connects to the running Lync client through the Lync client SDK and bridges it to a host that
 * registers callbacks in static delegate fields. initLyncClient must run first: it stores the
 * client in the shared static lyncClient and attaches handlers for state changes, disconnection,
 * self availability changes and conversations being added or removed. Those handlers forward plain
 * integers to the delegates the host supplies through setNotificationFunction, skypeClientLoggedIn
 * and getNumberOfActiveSkypeCalls. Query and publish methods check for a signed-in client before
 * touching it, and each method catches its exceptions and logs them instead of throwing.
 * glocomLogOut detaches the handlers and clears the client and two of the callbacks.
 */
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Extensibility;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace glocomSkypePlugin {
    public class Main {
        /// <summary>
        /// Receives the self availability as an int from selfContactInformationChanged; the host
        /// sets it through setNotificationFunction.
        /// </summary>
        public delegate void testFunc(int n);
        public static testFunc notifygloCOM;

        /// <summary>
        /// Receives the new client state cast to int from Client_StateChanged, or the fixed value
        /// 5555 from m_lyncClient_ClientDisconnected.
        /// </summary>
        public delegate void notifyFunc2(int n);
        public static notifyFunc2 lyncClientLoggedIn;

        /// <summary>
        /// Receives +1 when a conversation is added and -1 when one is removed, so the host can
        /// keep a running count.
        /// </summary>
        public delegate void callNum(int type);
        public static callNum callNotification;

        /// <summary>
        /// Shared by every method here; null before initLyncClient succeeds, when the client
        /// reports Invalid, and after glocomLogOut.
        /// </summary>
        static LyncClient lyncClient = null;
        /// <summary>
        /// Reset and waited on in changeSkypeAvailability.
        /// </summary>
        static ManualResetEvent lyncStatusChanged = new ManualResetEvent(false);
        static int eventTimeout = 2;

        public static bool initLyncClient() {
            try {
                LogMessagesToFile("[initLyncClient] before call getClient()");
                lyncClient = LyncClient.GetClient(false);
                LogMessagesToFile("[initLyncClient] after call getClient()");

                // state stays Invalid when GetClient returns null or a client whose State is
                // Invalid; in the second case lyncClient is also cleared, so later null checks
                // treat the client as absent.
                ClientState state = ClientState.Invalid;
                if (lyncClient != null) {
                    if (lyncClient.State == ClientState.Invalid)
                        lyncClient = null;
                    else
                        state = lyncClient.State;
                }

                if (state != ClientState.Invalid) {
                    LogMessagesToFile("[initLyncClient] before set event handler for StateChanged.");
                    lyncClient.StateChanged += new EventHandler<ClientStateChangedEventArgs>(Client_StateChanged);
                    LogMessagesToFile("[initLyncClient] after set event handler for StateChanged.");
                }
                else {
                    LogMessagesToFile("[initLyncClient] Program not running.");
                }

                if (lyncClient != null) {
                    LogMessagesToFile("[initLyncClient] Before contactInformationChangedHandler.");
                    // The availability handler is attached only if the client is already signed
                    // in; otherwise setSkypeStatusChangedEvent has to be called after sign-in to
                    // attach it.
                    if (lyncClient.State == ClientState.SignedIn)
                        lyncClient.Self.Contact.ContactInformationChanged += new EventHandler<ContactInformationChangedEventArgs>(selfContactInformationChanged);
                    LogMessagesToFile("[initLyncClient] After contactInformationChangedHandler.");

                    // Unlike the availability handler, the disconnect and conversation handlers
                    // are attached whatever the sign-in state.
                    lyncClient.ClientDisconnected += new EventHandler(m_lyncClient_ClientDisconnected);
                    LogMessagesToFile("[initLyncClient] Added handler for client disconnected event.");

                    lyncClient.ConversationManager.ConversationAdded += new EventHandler<ConversationManagerEventArgs>(ConversationManager_ConversationAdded);
                    lyncClient.ConversationManager.ConversationRemoved += new EventHandler<ConversationManagerEventArgs>(ConversationManager_ConversationRemoved);
                    LogMessagesToFile("[initLyncClient] Added handlers for tracking calls.");

                }
            }
            catch (Exception exception) {
                // If attaching a handler throws, lyncClient stays set, so the method still returns
                // true with only some handlers attached.
                LogMessagesToFile("[initLyncClient] " + exception.ToString());
            }

            // The result only tells whether a usable client was obtained, not whether every
            // handler was attached.
            if (lyncClient != null) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the availability enum cast to int; ContactAvailability.None is returned when the
        /// client is absent, not signed in, or the query throws.
        /// </summary>
        public static int getCurrentAvailability() {
            ContactAvailability availability = ContactAvailability.None;
            try {
                if (lyncClient != null && lyncClient.State == ClientState.SignedIn) {
                    availability = (ContactAvailability)lyncClient.Self.Contact.GetContactInformation(ContactInformationType.Availability);
                }
            }
            catch (Exception exception) {
                LogMessagesToFile("[getCurrentAvailability func] " + exception.ToString());
            }
            return (int)availability;
        }

        /// <summary>
        /// Returns an empty string when the client is absent, not signed in, or the query throws.
        /// </summary>
        public static string GetCurrentLyncActivityId() {
            string activityId = string.Empty;
            try {
                if (lyncClient != null && lyncClient.State == ClientState.SignedIn) {
                    activityId = (string)lyncClient.Self.Contact.GetContactInformation(ContactInformationType.ActivityId);
                }
            }
            catch (Exception exception) {
                LogMessagesToFile("[GetCurrentLyncActivityId func] " + exception.ToString());
            }
            return activityId;
        }

        /// <summary>
        /// Delegates to GetCurrentLyncActivityId, which catches its own exceptions, so this returns
        /// the same value that method returns.
        /// </summary>
        public static string getCurrentLyncActivityId() {
            string activityId = string.Empty;
            try {
                activityId = GetCurrentLyncActivityId();
            }
            catch (Exception exception) {
                LogMessagesToFile("[getCurrentLyncActivityId func] " + exception.ToString());
            }
            return activityId;
        }

        /// <summary>
        /// getCurrentAvailability already catches its own exceptions, so the default of 0 applies
        /// only if that call itself throws.
        /// </summary>
        public static int getCurrentLyncState() {
            int state = 0;
            try {
                state = getCurrentAvailability();
            }
            catch (Exception exception) {
                LogMessagesToFile("[getCurrentLyncState func] " + exception.ToString());
            }
            return state;
        }

        public static void setSkypeStatusChangedEvent() {
            try {
                if (lyncClient != null && lyncClient.State == ClientState.SignedIn) {
                    // The handler is removed before it is added, so a handler already attached by
                    // initLyncClient or an earlier call is not attached twice.
                    lyncClient.Self.Contact.ContactInformationChanged -= new EventHandler<ContactInformationChangedEventArgs>(selfContactInformationChanged);
                    lyncClient.Self.Contact.ContactInformationChanged += new EventHandler<ContactInformationChangedEventArgs>(selfContactInformationChanged);
                }
            }
            catch (Exception exception) {
                LogMessagesToFile("[setSkypeStatusChangedEvent func] " + exception.ToString());
            }
        }

        /// <summary>
        /// Forwards only when Availability is among the changed types, so changes to other contact
        /// information produce no callback. If notifygloCOM has not been set, the call throws and
        /// the exception is logged.
        /// </summary>
        public static void selfContactInformationChanged(object sender, ContactInformationChangedEventArgs e) {
            try {
                if (lyncClient != null && lyncClient.State == ClientState.SignedIn &&
                    e.ChangedContactInformation.Contains(ContactInformationType.Availability)) {
                    notifygloCOM(getCurrentAvailability());
                }
            }
            catch (Exception exception) {
                LogMessagesToFile("[selfContactInformationChanged func] " + exception.ToString());
            }
        }

        public static void setNotificationFunction(testFunc qtFunc) {
            try {
                // Wraps the host's delegate in a new testFunc instance, replacing any callback
                // stored earlier.
                notifygloCOM = new testFunc(qtFunc);
            }
            catch (Exception exception) {
                LogMessagesToFile("[setNotificationFunction func] " + exception.ToString());
            }
        }

        public static void skypeClientLoggedIn(notifyFunc2 qtFunc) {
            try {
                // Replaces any earlier login callback; the disconnect and state-change handlers
                // read this field each time they fire.
                lyncClientLoggedIn = new notifyFunc2(qtFunc);
            }
            catch (Exception exception) {
                LogMessagesToFile("[skypeClientLoggedIn func] " + exception.ToString());
            }
        }

        public static void m_lyncClient_ClientDisconnected(object sender, EventArgs e) {
            // Sends the fixed value 5555 through the same callback that state changes use.
            int state = 5555;
            try {
                if (lyncClientLoggedIn != null)
                    lyncClientLoggedIn(state);
            }
            catch (Exception exception) {
                LogMessagesToFile("[m_lyncClient_ClientDisconnected] " + exception.ToString());
            }
        }

        public static void Client_StateChanged(object sender, ClientStateChangedEventArgs e) {
            try {
                // The new ClientState is passed as its underlying int value.
                if (lyncClientLoggedIn != null)
                    lyncClientLoggedIn((int)e.NewState);
            }
            catch (Exception exception) {
                LogMessagesToFile("[Client_StateChanged func] " + exception.ToString());
            }
        }

        /// <summary>
        /// Completes the asynchronous publish started in changeSkypeAvailability; a failed publish
        /// shows up here as an exception and is only logged.
        /// </summary>
        public static void PublishContactInformationCallback(IAsyncResult result) {
            try {
                lyncClient.Self.EndPublishContactInformation(result);
            }
            catch (Exception exception) {
                LogMessagesToFile("[PublishContactInformationCallback func] " + exception.ToString());
            }
        }

        /// <summary>
        /// presence goes in as the Availability value; with the default empty activityId only
        /// availability is published. When the client is absent or not signed in, the dictionary is
        /// built and nothing is published.
        /// </summary>
        public static void changeSkypeAvailability(object presence, string activityId = "") {
            try {
                Dictionary<PublishableContactInformationType, object> publishLyncInformation = new Dictionary<PublishableContactInformationType, object>();
                publishLyncInformation.Add(PublishableContactInformationType.Availability, presence);
                if (activityId != "")
                    publishLyncInformation.Add(PublishableContactInformationType.ActivityId, activityId);

                if (lyncClient != null && lyncClient.State == ClientState.SignedIn) {
                    lyncStatusChanged.Reset(); // Set this to Reset before calling BeginPublishContactInformation
                    lyncClient.Self.BeginPublishContactInformation(publishLyncInformation, PublishContactInformationCallback, null);
                    // WaitOne takes milliseconds, so this call blocks for at most eventTimeout (2
                    // ms) and then returns whether or not the publish has finished; the result of
                    // the publish is handled in PublishContactInformationCallback.
                    lyncStatusChanged.WaitOne(eventTimeout);
                }
            }
            catch (Exception exception) {
                LogMessagesToFile("[changeSkypeAvailability func] " + exception.ToString());
            }
        }

        /// <summary>
        /// state is cast straight to ContactAvailability, so the caller must pass a value of that
        /// enum; the string is marshalled from a platform-width native string.
        /// </summary>
        public static void setLyncClientDNDoff(int state, [MarshalAs(UnmanagedType.LPTStr)]string activityId) {
            try {
                changeSkypeAvailability((ContactAvailability)state, activityId);
            }
            catch (Exception exception) {
                LogMessagesToFile("[setLyncClientDNDoff func] " + exception.ToString());
            }
        }

        public static void setLyncClientOnCall() {
            try {
                // Publishes Busy together with the activity id "on-the-phone".
                changeSkypeAvailability(ContactAvailability.Busy, "on-the-phone");
            }
            catch (Exception exception) {
                LogMessagesToFile("[setLyncClientOnCall] " + exception.ToString());
            }
        }

        /// <summary>
        /// Each -= removes the matching handler because delegates built from the same static method
        /// compare equal. The fields are cleared after the catch, so the client and callbacks are
        /// dropped even if unsubscribing throws.
        /// </summary>
        public static void glocomLogOut() {
            try {
                if (lyncClient != null) {
                    if (lyncClient.Self.Contact != null)
                        lyncClient.Self.Contact.ContactInformationChanged -= new EventHandler<ContactInformationChangedEventArgs>(selfContactInformationChanged);

                    lyncClient.StateChanged -= new EventHandler<ClientStateChangedEventArgs>(Client_StateChanged);
                    lyncClient.ClientDisconnected -= new EventHandler(m_lyncClient_ClientDisconnected);
                    lyncClient.ConversationManager.ConversationAdded -= new EventHandler<ConversationManagerEventArgs>(ConversationManager_ConversationAdded);
                    lyncClient.ConversationManager.ConversationRemoved -= new EventHandler<ConversationManagerEventArgs>(ConversationManager_ConversationRemoved);
                }
            }
            catch (Exception exception) {
                LogMessagesToFile("[glocomLogOut func] " + exception.ToString());
            }

            lyncClient = null;
            lyncClientLoggedIn = null;
            notifygloCOM = null;
        }

        public static void lyncLogOut() {
            try {
                // Detaches only the StateChanged handler; if lyncClient is null the resulting
                // exception is caught and logged.
                lyncClient.StateChanged -= new EventHandler<ClientStateChangedEventArgs>(Client_StateChanged);
            }
            catch (Exception exception) {
                LogMessagesToFile("[lyncLogout] " + exception.ToString());
            }
        }

        /// <summary>
        /// Counts every conversation the manager holds by enumerating them; returns 0 when the
        /// client is absent, not signed in, or enumeration throws.
        /// </summary>
        public static int getNumberOfSkypeCalls() {
            int numOfCalls = 0;
            try {
                if (lyncClient != null && lyncClient.State == ClientState.SignedIn) {
                    foreach (Conversation conv in lyncClient.ConversationManager.Conversations) {
                        numOfCalls += 1;
                    }
                }
            }
            catch (Exception exception) {
                LogMessagesToFile("[getNumberOfSkypeCalls func] " + exception.ToString());
            }
            return numOfCalls;
        }

        public static void getNumberOfActiveSkypeCalls(callNum callFunc) {
            try {
                // Only stores the callback; the counting happens in the host from the +1 and -1
                // values sent by the conversation handlers.
                callNotification = new callNum(callFunc);
            }
            catch (Exception exception) {
                LogMessagesToFile("[getNumberOfSkypeCalls func] " + exception.ToString());
            }
        }

        public static void ConversationManager_ConversationAdded(object sender, ConversationManagerEventArgs e) {
            try {
                // If callNotification has not been set, the call throws and the exception is
                // logged.
                callNotification(1);
            }
            catch (Exception exception) {
                LogMessagesToFile("[ConversationAdded] " + exception.ToString());
            }
        }

        public static void ConversationManager_ConversationRemoved(object sender, ConversationManagerEventArgs e) {
            try {
                callNotification(-1);
            }
            catch (Exception exception) {
                LogMessagesToFile("[ConversationRemoved] " + exception.ToString());
            }
        }

        /// <summary>
        /// Builds the photo URI, a newline, then one "Type:number\n" line per phone endpoint. For
        /// example, a WorkPhone endpoint "tel:100" with no photo gives "\nWork Phone:100\n". If
        /// anything throws, including a null lyncClient, whatever was gathered so far is returned.
        /// </summary>
        public static string getContactNumbers(string email) {
            string sipAddress = "";
            string pstnNumbers = "";
            string photoUri = "";
            try {
                Contact lyncContact = lyncClient.ContactManager.GetContactByUri(email);
                // The cast requires the contact endpoints to come back as a List<object>; any
                // other type throws and is logged.
                List<object> contactEndpoints = (List<object>)lyncContact.GetContactInformation(ContactInformationType.ContactEndpoints);
                photoUri = (string)lyncContact.GetContactInformation(ContactInformationType.PhotoUri);

                // Fetch SIP & PSTN numbers
                if (contactEndpoints != null) {
                    foreach (ContactEndpoint endpoint in contactEndpoints) {
                        // Endpoint types other than Lync and the four phone types are skipped.
                        if (endpoint.Type == ContactEndpointType.Lync) {
                            sipAddress = endpoint.Uri;
                            sipAddress = sipAddress.Replace("sip:", "");
                            sipAddress = sipAddress.Trim();
                        }
                        else if (endpoint.Type == ContactEndpointType.WorkPhone || endpoint.Type == ContactEndpointType.HomePhone || endpoint.Type == ContactEndpointType.MobilePhone || endpoint.Type == ContactEndpointType.OtherPhone) {
                            string pstnNumber = endpoint.Uri;
                            // Only the "tel:" prefix and surrounding whitespace are removed; the
                            // rest of the URI is kept as is.
                            pstnNumber = pstnNumber.Replace("tel:", "");
                            pstnNumber = pstnNumber.Trim();
                            string phoneType = "";
                            if (endpoint.Type == ContactEndpointType.WorkPhone)
                                phoneType = "Work Phone";
                            else if (endpoint.Type == ContactEndpointType.HomePhone)
                                phoneType = "Home Phone";
                            else if (endpoint.Type == ContactEndpointType.MobilePhone)
                                phoneType = "Mobile Phone";
                            else
                                phoneType = "Other Phone";
                            pstnNumbers = pstnNumbers + phoneType + ":" + pstnNumber + "\n";
                        }
                    }
                }
            }
            catch (Exception exception) {
                LogMessagesToFile("[getContactNumbers func] " + exception.ToString());
            }
            // Even when the lookup fails at the start, the result is at least "\n".
            return photoUri + "\n" + pstnNumbers;
        }

        /// <summary>
        /// The returned string is marshalled to the native caller as a platform-width string.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPTStr)]
        public static string getNumbersOfClickedContact([MarshalAs(UnmanagedType.LPTStr)]string email) {

            string properties = string.Empty;
            try {
                // getContactNumbers catches its own exceptions, so this catch is reached only if
                // that call itself throws.
                properties = getContactNumbers(email);
            }
            catch (Exception exception) {
                LogMessagesToFile("[getNumbersOfClickedContact func] " + exception.ToString());
            }
            return properties;
        }

        /// <summary>
        /// Appends one line per call to a log file in a folder under the user profile, creating the
        /// file but not the folder.
        /// </summary>
        public static void LogMessagesToFile(string str) {
            try {
                String userProfile = System.Environment.ExpandEnvironmentVariables("%USERPROFILE%");
                using (System.IO.StreamWriter w = new System.IO.StreamWriter(userProfile + "\\gloCOM3\\skypeLog.txt", true)) {
                    // Each line is the current local time in general date/time format, a colon,
                    // the message and a trailing period.
                    string logLine = System.String.Format("{0:G}: {1}.", System.DateTime.Now, str);
                    w.WriteLine(logLine);
                }
            }
            catch (Exception) {
                // Any failure, such as a missing folder, is swallowed so logging never throws into
                // the callers' catch blocks.
                return;
            }
        }
    }
}
