/*
 * Base for a message that a thread can block on until another thread finds matching data.
 * Subclasses decide what matches in CompareTo, and a caller then raises MessageMatched and calls
 * ReleaseWait to wake whoever is in Wait. Each instance owns an auto-reset event created
 * unsignaled, so a signal sent before Wait is kept and satisfies one later wait.
 */
using System;

namespace TALVONIA
{
    public abstract class WaitableMessage<T>
    {
        public delegate bool ReleaseConditionDelegate(object sender);

        #region Construction & Destruction

        public WaitableMessage(string id)
        {
            this.ID = id;
            this.waitMessageMutex = new System.Threading.AutoResetEvent(false);
        }

        #endregion Construction & Destruction

        #region Public Methods

        public bool Wait(int timeout)
        {
            return this.waitMessageMutex.WaitOne(timeout);
        }

        public void ReleaseWait()
        {
            if (this.waitMessageMutex != null)
            {
                try
                {
                    this.waitMessageMutex.Set();
                }
                catch { }
            }
        }

        #endregion Public Methods

        #region Public Properties

        public string ID { get; private set; }
        public event EventHandler MessageMatched;
        public virtual void OnMessageMatched()
        {
            EventHandler handler = MessageMatched;
            if (handler != null)
            {
                // The handler runs on a thread-pool task, so the caller returns without waiting
                // for subscribers. The handler was copied to a local first, so a concurrent
                // unsubscribe cannot null it between the check and the call.
                System.Threading.Tasks.Task.Run(() =>
                {
                    handler(this, new EventArgs());
                });
            }
        }

        public WaitableMessage<T>.ReleaseConditionDelegate ReleaseCondition { get; set; }
        public bool Subscribe { get; set; }
        public bool IgnoreLength { get; set; }

        public T MessageMatch
        {
            get { return this.messageMatch; }
            set { this.messageMatch = value; }
        }

        #endregion Public Properties

        #region Protected Members

        protected System.Threading.AutoResetEvent waitMessageMutex;
        protected T messageMatch;

        #endregion Protected Members

        #region Public Methods

        public virtual WaitableMessage<T> Copy()
        {
            // The default throws NotSupportedException. WaitableMessageQueue.CompareTo calls Copy
            // on every matched entry with Subscribe set, so such subclasses need an override.
            throw new NotSupportedException();
        }

        #endregion Public Methods

        public abstract bool CompareTo(T data, bool setMessageMatch = true);
    }
}
