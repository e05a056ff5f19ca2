using System;
using System.Collections;
using System.Collections.Generic;

namespace XDOP.Core.Helper
{
    /// <summary>
    /// Subject is the implementation of publisher part of publisher-subscriber (observer) pattern
    /// </summary>
    public class Subject
    {
        /// <summary>
        /// Default Constructor for subject publisher class; not deriving from base class
        /// </summary>
        public Subject()
        {
            // The lock object is the static observer table itself, so every Subject guards the
            // shared table under the same lock.
            this.syncob = ObserverArrayLists;
        }

        // function Subjects - Attach()

        /// <summary>
        /// attaches specific observer (subscriber) to publisher
        /// </summary>
        /// <param name="observer">specific observer (subscriber)</param>
        /// <param name="transportIdentifier">transport identifier of the publisher</param>
        public void Attach(IObserver observer, int transportIdentifier)
        {
            // Creating the per-identifier list on first use means detaching and notifying must
            // both tolerate an identifier that was never attached.
            lock (syncob)
            {
                if (!ObserverArrayLists.Contains(transportIdentifier))
                    ObserverArrayLists.Add(transportIdentifier, new ArrayList());

                ArrayList arr = (ArrayList)ObserverArrayLists[transportIdentifier];
                // Attaching the same observer twice is a no-op, so one Detach is always enough to
                // remove it.
                if (!arr.Contains(observer)) 
                   arr.Add(observer);
            }
        }

        /// <summary>
        /// attaches specific observer (subscriber) to publisher
        /// </summary>
        /// <param name="observer">specific observer (subscriber)</param>
        public void Attach(IObserver observer)
        {
            // Observers without an identifier go under the string key "all"; the table mixes boxed
            // int keys with that string key.
            lock (syncob)
            {
                if (!ObserverArrayLists.Contains("all"))
                    ObserverArrayLists.Add("all", new ArrayList());

                ArrayList arr = (ArrayList)ObserverArrayLists["all"];
                if (!arr.Contains(observer))
                    arr.Add(observer);
            }
        }

        // ------------------------------------------------------------------
        // function Subjects - Detach()

        /// <summary>
        /// detaches specific observer (subscriber) from publisher
        /// </summary>
        /// <param name="observer">specific observer</param>
        /// <param name="transportIdentifier">the transport identifier of the publisher</param>
        public void Detach(IObserver observer, int transportIdentifier)
        {
            lock (syncob)
            {
                // Detaching from an unknown identifier or an observer that is not attached does
                // nothing and does not throw.
                if (ObserverArrayLists.Contains(transportIdentifier))
                {
                    ArrayList arr = (ArrayList)ObserverArrayLists[transportIdentifier];
                    if (arr.Contains(observer))
                        arr.Remove(observer);
                }
            }
        }

        /// <summary>
        /// detaches specific observer (subscriber) from publisher
        /// </summary>
        /// <param name="observer">specific observer</param>
        public void Detach(IObserver observer)
        {
            lock (syncob)
            {
                if (ObserverArrayLists.Contains("all"))
                {
                    ArrayList arr = (ArrayList)ObserverArrayLists["all"];
                    if (arr.Contains(observer))
                        arr.Remove(observer);
                }
            }
        }

        // ------------------------------------------------------------------
        // function for Subjects: Notify()

        /// <summary>
        /// Notifies all observers (subscribers) about the arrived events or events error
        /// </summary>
        /// <param name="args">string array of strings, containing the event and the added content (XML)</param>
        /// <param name="bytes">an array of bytes that contains the ascii-converted XML delivered with the arrived event</param>
        /// <param name="transportIdentifier">the transport identifier of the publisher</param>
        public void Notify(string[] args, byte[] bytes, int transportIdentifier)
        {
            lock (syncob)
            {
                ArrayList toRemove = null;
                // With no list for this identifier and none under "all", nobody is notified and
                // nothing is allocated.
                if (!ObserverArrayLists.Contains(transportIdentifier) && !ObserverArrayLists.Contains("all"))
                    return;

                // Observers of the identifier are notified first, then the observers under "all".
                if (ObserverArrayLists.Contains(transportIdentifier))
                {
                    //sends the new event (or event error) to all listeners
                    foreach (IObserver observer in ((ArrayList)ObserverArrayLists[transportIdentifier]))
                    {
                        try
                        {
                            // Update runs while the lock is held, so an observer that calls Attach
                            // or Detach on a Subject sharing this lock from another thread would
                            // block until Notify returns.
                            observer.Update(args, bytes);
                        }
                        catch (System.Reflection.TargetInvocationException) // as it is not known, if an observer should be notified in future, the exception will be handled and stored in toRemove ArrayList for removing later
                        {
                            // Only TargetInvocationException marks an observer for removal; any
                            // other exception leaves the loop and skips the removals.
                            if (toRemove == null) toRemove = new ArrayList();
                            toRemove.Add(observer);
                        }
                    }
                    #region Removing non-responsive observers
                    // Removal is deferred until after the loop because changing the ArrayList
                    // during foreach makes the enumerator throw.
                    if (toRemove != null) // already non responsive observers will be removed - it should not occur, when the right observers where detached, or the observers are destroying the publishers just after the publishers delete himself from the list
                    {
                        foreach (IObserver removedObserver in toRemove)
                        {
                            ((ArrayList)ObserverArrayLists[transportIdentifier]).Remove(removedObserver);
                        }
                    }
                    #endregion
                }
                if (ObserverArrayLists.Contains("all"))
                {   //it is the case for all publisher
                    // Same delivery and removal rules as above, applied to the shared "all" list.
                    foreach (IObserver observer in ((ArrayList)ObserverArrayLists["all"]))
                    {
                        try
                        {
                            observer.Update(args, bytes);
                        }
                        catch (System.Reflection.TargetInvocationException) // as it is not known, if an observer should be notified in future, the exception will be handled and stored in toRemove ArrayList for removing later
                        {
                            if (toRemove == null) toRemove = new ArrayList();
                            toRemove.Add(observer);
                        }
                    }
                    #region Removing non-responsive observers
                    if (toRemove != null) // already non responsive observers will be removed - it should not occur, when the right observers where detached, or the observers are destroying the publishers just after the publishers delete himself from the list
                    {
                        foreach (IObserver removedObserver in toRemove)
                        {
                            ((ArrayList)ObserverArrayLists["all"]).Remove(removedObserver);
                        }
                    }
                    #endregion
                }
                
            }
        }
        #region private members
        private object syncob;
        /// <summary>
        /// Static, so every Subject shares one set of observer lists keyed by transport identifier.
        /// </summary>
        private static Hashtable ObserverArrayLists = new Hashtable();

        #endregion
    }
}
