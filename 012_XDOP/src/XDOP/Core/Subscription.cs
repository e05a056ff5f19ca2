/*
 * Identifies one subscription to a device variable by transport, service index, variable index and
 * the handler to call on change. Equals compares all four, with the handlers compared by delegate
 * equality. GetHashCode adds the handler's hash, the service index and the transport id, leaving
 * out the settable VariableIndex, so equal subscriptions always get equal hashes.
 */
using System;
using XDOP.Core.Exception;

namespace XDOP.Core
{
	public class Subscription
	{
		private int MyServiceIndex;
		private int MyVariableIndex;
		private int MyTransportID;
        private EventHandler<XDOP.Level1.VariableChangedEventArgs> MyCallbackPointer;

		public int ServiceIndex
		{
			get { return MyServiceIndex; }
		}

		public int VariableIndex
		{
			get { return MyVariableIndex; }
			set { MyVariableIndex = value; }
		}

		public int TransportID
		{
			get { return MyTransportID; }
		}

		public EventHandler<XDOP.Level1.VariableChangedEventArgs> CallbackPointer
		{
			get { return MyCallbackPointer; }
		}

        public Subscription(int transportID, EventHandler<XDOP.Level1.VariableChangedEventArgs> CallbackPointer, int serviceIndex, int variableIndex)
		{
			MyTransportID = transportID;
			MyCallbackPointer = CallbackPointer;
			MyServiceIndex = serviceIndex;
			MyVariableIndex = variableIndex;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)	return false;
			if (!(obj is Subscription))	return false;

			Subscription tmp = (Subscription) obj;
			if (tmp.CallbackPointer == CallbackPointer &&
				tmp.ServiceIndex == ServiceIndex &&
				TransportID == tmp.TransportID &&
				VariableIndex == tmp.VariableIndex) return true;

			return false;
		}

		public override int GetHashCode()
		{
			return CallbackPointer.GetHashCode() + ServiceIndex + TransportID;
		}
	}
}
