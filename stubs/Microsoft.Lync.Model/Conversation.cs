// Stand-in for the client SDK's conversations (Microsoft.Lync.Model.Conversation): the running
// client's open conversations, with their events raised on the caller's thread.
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Conversation {
    public class Conversation {
    }

    public class ConversationManagerEventArgs : EventArgs {
        public Conversation Conversation { get; internal set; }
    }

    public class ConversationManager {
        readonly List<Conversation> conversations = new List<Conversation>();

        public IList<Conversation> Conversations { get { return conversations.AsReadOnly(); } }

        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;
        public event EventHandler<ConversationManagerEventArgs> ConversationRemoved;

        internal Conversation Add() {
            Conversation conversation = new Conversation();
            conversations.Add(conversation);
            if (ConversationAdded != null)
                ConversationAdded(this, new ConversationManagerEventArgs { Conversation = conversation });
            return conversation;
        }

        internal void Remove(Conversation conversation) {
            if (conversations.Remove(conversation) && ConversationRemoved != null)
                ConversationRemoved(this, new ConversationManagerEventArgs { Conversation = conversation });
        }
    }
}
