/*
 * Keeps a lock-guarded list of pending waitable messages and a list of received ones. Callers
 * register expectations with AddToMessageQueue. A receiver feeds each incoming item to CompareTo,
 * which signals and records every matching entry and drops the one-shot ones. Waiters block in
 * Wait(timeout, id) and then take the match out with DequeueReceivedMessage. A separate
 * queue-level event is offered through Wait(timeout) and ReleaseWait, and both lists are created
 * lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TALVONIA
{
    public abstract class WaitableMessageQueue<T> : IEnumerable<TALVONIA.WaitableMessage<T>>
    {
        #region Construction & Destruction

        public WaitableMessageQueue()
        {
            waitMessageQueueMutex = new System.Threading.AutoResetEvent(false);
        }

        #endregion Construction & Destruction

        #region Public Methods

        public void AddToMessageQueue(WaitableMessage<T> message, bool messageOverride = false)
        {

            lock (messageQueueHandle)
            {
                if (messageQueue == null)
                {
                    messageQueue = new List<WaitableMessage<T>>();
                }
                // Without messageOverride, an entry with the same ID stays and the new one is
                // added beside it. With it, all earlier entries with that ID are removed first.
                if (messageQueue.Any(i => i.ID.Equals(message.ID)))
                {
                    if (messageOverride)
                    {
                        messageQueue.RemoveAll(i => i.ID.Equals(message.ID));
                    }
                }
            }
            lock (messageQueueHandle)
            {
                this.messageQueue.Add(message);
            }
        }

        public void ClearMessageQueue()
        {
            lock (messageQueueHandle)
            {
                if (messageQueue != null) messageQueue.Clear();
                this.ReceivedMessages.Clear();
            }
        }

        public virtual bool CompareTo(T incomingMessage)
        {
            lock (messageQueueHandle)
            {
                if (messageQueue != null)
                {
                    // The query is lazy and runs in the foreach below, so each entry's CompareTo
                    // is called with setMessageMatch true, storing the matched data.
                    var matched = from i in messageQueue where i.CompareTo(incomingMessage) select i;

                    bool release = false;
                    foreach (WaitableMessage<T> i in matched)
                    {
                        i.OnMessageMatched();
                        i.ReleaseWait();

                        // Subscribed entries stay in the queue for later matches, so a copy is
                        // recorded rather than the live entry.
                        ReceivedMessages.Add(i.Subscribe ? i.Copy() : i);

                        if (i.ReleaseCondition != null)
                        {
                            // Each matched entry with a condition overwrites release, so only the
                            // last such entry's result counts.
                            release = i.ReleaseCondition(i);
                        }
                    }

                    // Matching is re-run with setMessageMatch false, so the removal pass does not
                    // overwrite the match already stored.
                    this.messageQueue.RemoveAll(i => !i.Subscribe && i.CompareTo(incomingMessage, false));

                    // Walks the received messages in order. When one without Subscribe directly
                    // follows one with Subscribe, every subscribed queue entry whose ID appears
                    // anywhere in ReceivedMessages is removed; for example, received [S, N]
                    // removes the queued subscription S.
                    bool subscribe = false;
                    foreach (WaitableMessage<T> i in this.ReceivedMessages)
                    {
                        if (!i.Subscribe && subscribe)
                        {
                            var ids = from j in this.ReceivedMessages select j.ID;
                            foreach (string id in ids)
                            {
                                this.messageQueue.RemoveAll(j => j.Subscribe && j.ID == id);
                            }
                        }

                        subscribe = i.Subscribe;
                    }

                    // True when nothing is left pending or a release condition said so. For
                    // example, a single one-shot entry that matched and was removed leaves Count 0
                    // and yields true.
                    return ((messageQueue.Count == 0) | release);
                }

                // With no queue nothing is pending, which counts as complete.
                return true;
            }
        }

        public bool Wait(int timeout, string id)
        {

            // Read under the lock; CompareTo may still remove the entry before the wait starts.
            WaitableMessage<T> message;
            lock (messageQueueHandle)
            {
                message = this.messageQueue == null ? null : this.messageQueue.FirstOrDefault(i => i.ID.Equals(id));
            }
            // An ID that is no longer pending returns true at once if it was already received, and
            // false if it was never known. Waiting only happens on a still-pending entry.
            if (message == null)
            {
                bool received;
                lock (messageQueueHandle)
                {
                    received = this.ReceivedMessages.Any(i => i.ID.Equals(id));
                }
                if (!received)
                {
                    return false;
                }
                return true;// message does not exist anymore - may already be received
            }

            return message.Wait(timeout);
        }

        public WaitableMessage<T> DequeueReceivedMessage(string id)
        {
            // The lookup runs inside the lock. If the ID is absent, Remove(null) does nothing and
            // null is returned.
            WaitableMessage<T> message;
            lock (messageQueueHandle)
            {
                message = this.ReceivedMessages.FirstOrDefault(i => i.ID.Equals(id));
                this.ReceivedMessages.Remove(message);
            }
            return message;
        }

        /// <summary>
        /// Waits on the queue-level event, which this class sets only in ReleaseWait.
        /// </summary>
        public bool Wait(int timeout)
        {
            return this.waitMessageQueueMutex.WaitOne(timeout);
        }

        public void ReleaseWait()
        {
            if (this.waitMessageQueueMutex != null)
            {
                try
                {
                    this.waitMessageQueueMutex.Set();
                }
                catch { }
            }
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Created on first read; callers get the live list itself.
        /// </summary>
        public List<WaitableMessage<T>> ReceivedMessages
        {
            get
            {
                if (receivedMessages == null)
                {
                    this.receivedMessages = new List<WaitableMessage<T>>();
                }

                return this.receivedMessages;
            }
        }

        /// <summary>
        /// IDs of entries still pending, or null when nothing was ever queued.
        /// </summary>
        public List<string> MissedMessagesIDs
        {
            get
            {
                if (messageQueue != null)
                {
                    return
                        (from i in this.messageQueue
                         select i.ID).ToList();
                }
                return null;
            }
        }

        #endregion Public Properties

        #region Protected Members

        protected System.Threading.AutoResetEvent waitMessageQueueMutex;
        protected List<WaitableMessage<T>> messageQueue;
        private List<WaitableMessage<T>> receivedMessages;
        private object messageQueueHandle = new object();
        #endregion Protected Members

        #region IEnumerable methods

        /// <summary>
        /// Creates the pending list if needed and returns its live enumerator, not a snapshot.
        /// </summary>
        public IEnumerator<WaitableMessage<T>> GetEnumerator()
        {
            if (this.messageQueue == null)
            {
                this.messageQueue = new List<WaitableMessage<T>>();
            }
            return this.messageQueue.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            if (this.messageQueue == null)
            {
                this.messageQueue = new List<WaitableMessage<T>>();
            }
            return this.messageQueue.GetEnumerator();
        }

        #endregion IEnumerable methods

        public override string ToString()
        {
            // Received messages are copied into a new list, and each appears as its own ToString
            // text.
            return
                "MissedIds: " + string.Join(";", MissedMessagesIDs ?? new List<string>())
                + ", ReceivedMessages: " + string.Join(";", new List<WaitableMessage<T>>(this.ReceivedMessages));
        }
    }//eof class
}//eof namespace
