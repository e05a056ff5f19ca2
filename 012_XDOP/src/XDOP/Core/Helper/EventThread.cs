/*
 * Background consumer for one connection's event queue. It takes EventMessage objects from the
 * shared Connection.EventMessages queue and records each updated value in
 * CurrentEventedVariableValues, keyed by service index and then by variable index. It then fires
 * each change through Core.GetInstance.FireEvent and invokes the subscriptions that match that
 * service and variable. Start runs the loop as a long-running task, Abort asks it to stop, Join
 * waits a bounded time, and Dispose releases the task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using XDOP.Core;
using XDOP.Core.Messages;
using XDOP.Core.Helper;

namespace XDOP.Core.Helper
{
  public class EventThread: IDisposable
  {
    internal int myTransportIdentifier;
    private Connection transportParameter;
    
    /// <summary>
    /// Set by Abort and cleared by Start; the loop reads it at the top of each pass, between idle
    /// waits and before each variable is forwarded.
    /// </summary>
    private bool AbortRequested=false;

    private Queue myEvents=null;


    private System.Threading.Tasks.Task t =null;

    internal EventThread(int transportId, Connection transportparams)
    {
      myTransportIdentifier = transportId;
      transportParameter = transportparams;
      myEvents = transportParameter.EventMessages;
    }
		
    public void EventThreadMethod()
    {
      try
      {
        EventMessage myEventMessage=null;
        Message QueueMessage=null;

        // Collects subscriptions whose callback threw TargetInvocationException; they are removed
        // after each variable's callbacks have run, then the list is cleared.
        List<Subscription> l = new List<Subscription>();

        // Snapshot of the subscriptions, so callbacks run without holding the Subscriptions lock
        // and removals cannot disturb the enumeration.
        List<Subscription> CopyList = new List<Subscription>();

        while (true)
        {
          if(AbortRequested==true){
						break;		
          }

					lock (myEvents)
					{
						if (myEvents.Count > 0) {
							QueueMessage=(Message)myEvents.Dequeue();
						}else{
							// Wait releases the queue lock and returns false on each 500 ms
							// timeout; the loop only moves on after a Pulse on the queue, so
							// producers must pulse after enqueueing.
							while(Monitor.Wait(myEvents,500)==false){
								if(AbortRequested==true)
								{
									return;
								}
							}

							//Copy Message from Queue						
							if (myEvents.Count > 0)
								QueueMessage = (Message)myEvents.Dequeue();		
							else
								continue;        
						}
					}

					//Cast Message
					myEventMessage = QueueMessage as EventMessage;
					// Messages of any other type are dropped.
					if (myEventMessage == null) continue;
					
          //UpdateVariableValues
          foreach(UpdatedVariable u in myEventMessage.UpdatedVariables)
          {
            // Replaces any stored value: the old entry is removed first because Add throws on a
            // duplicate key, and an unseen service first gets a new inner dictionary. For example,
            // values A then B for service 2, variable 5 leave [2][5] = B.
            lock (transportParameter.CurrentEventedVariableValues)
            {
              if(transportParameter.CurrentEventedVariableValues.ContainsKey(myEventMessage.ServiceIndex))
              {
                if(transportParameter.CurrentEventedVariableValues[myEventMessage.ServiceIndex].ContainsKey(u.NewValue.Index))
                {
                  transportParameter.CurrentEventedVariableValues[myEventMessage.ServiceIndex].Remove(u.NewValue.Index);
                }

              }
              else transportParameter.CurrentEventedVariableValues.Add(myEventMessage.ServiceIndex,new Dictionary<int,Level1.XDOPValue>());
              transportParameter.CurrentEventedVariableValues[myEventMessage.ServiceIndex].Add(u.NewValue.Index,u.NewValue.Value);

            }
          }				


          // forward to all events

          foreach(UpdatedVariable u in myEventMessage.UpdatedVariables){
						if (AbortRequested == true) return;
            try{
              Core.GetInstance.FireEvent(myTransportIdentifier,myEventMessage.ServiceIndex,u.NewValue.Index,u.NewValue.Value);
            }catch (System.Exception e){
              // A TaskCanceledException ends the thread; other exceptions are ignored, so the
              // subscribers still receive the change.
              if(e is System.Threading.Tasks.TaskCanceledException) return;
            }
          
          

            //forward to all method subscribers
            CopyList.Clear();
            lock(transportParameter.Subscriptions){
              IEnumerator i=(IEnumerator)transportParameter.Subscriptions.GetEnumerator();

              while(i.MoveNext()){
                CopyList.Add((Subscription)i.Current);
              }
            }

            // check ifany subscription is for this variable
            foreach(Subscription s in CopyList)
            {
              if(s.ServiceIndex!=myEventMessage.ServiceIndex) continue;
              if(s.VariableIndex!=u.NewValue.Index) continue;

							try{
								// TargetInvocationException marks the subscription for removal.
								// Any other exception is ignored so the remaining subscribers and
								// later events are still delivered.
								s.CallbackPointer(this,new XDOP.Level1.VariableChangedEventArgs(myTransportIdentifier,s.ServiceIndex,u.NewValue.Index,u.NewValue.Value));
							}catch(System.Reflection.TargetInvocationException) {
								l.Add(s);
							}catch(System.Exception) {
							}
            }

            if(l.Count>0){
              IEnumerator i=(IEnumerator)l.GetEnumerator();
              while(i.MoveNext())
              {
                Subscription AbortedSubscription=(Subscription)i.Current;
                lock (transportParameter.Subscriptions)
                {
                  transportParameter.Subscriptions.Remove(AbortedSubscription);
                }
              }
              l.Clear();
            }
          }
        }
      }
      catch (System.Threading.Tasks.TaskCanceledException e){ }
      catch (System.Exception e){ }
    }

    public void Abort()
    {
      AbortRequested = true;
    }

    public void Start()
    {
			// Because Start clears the flag, an Abort call made before Start has no effect.
			AbortRequested=false;
      // Runs for the life of the connection, so it gets a thread of its own.
      t = new System.Threading.Tasks.Task(EventThreadMethod, System.Threading.Tasks.TaskCreationOptions.LongRunning);
      t.Start();
    }

		/// <summary>Wait for the EventThread to join</summary>
		public void Join(int milliseconds)
		{
			if(t!=null)
				t.Wait(milliseconds);
		}
    #region IDisposable Members

    protected virtual void Dispose(bool disposing)
    {
      if (t != null)
      {
        try
        {
          // Task.Dispose throws if the task has not finished, and that is swallowed here, so Abort
          // and Join should come first.
          t.Dispose();
        }
        catch(System.Exception e){}
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
