using System;
using System.Collections.Generic;

namespace XDOP.Core
{
	/// <summary>
	/// this class is used to hold the list of connections (established or configured).
	/// used to call an event on a changing list.
	/// </summary>
	internal class TransportObjectsList
	{
		/// <summary>
		/// Plain Dictionary with no locking, so callers must serialize access themselves.
		/// </summary>
		Dictionary<Int32, Connection> MyItems = new Dictionary<Int32,Connection>();

		/// <summary>
		/// changed the list
		/// </summary>
		public event Common.VoidDelegate ListChanged;

		public IEnumerable<Int32> Keys
		{
			get { return MyItems.Keys; }
		}

		/// <summary>
		/// get connection by id.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		internal Connection this[Int32 index]
		{
			get { return MyItems[index]; }
		}

		internal IEnumerable<Connection> Values
		{
			get { return MyItems.Values; }
		}

		public bool ContainsKey(Int32 i)
		{
			return MyItems.ContainsKey(i);
		}

		internal void Add(Int32 i, Connection c)
		{
			// Add throws on a duplicate id, and in that case ListChanged is not raised. Remove
			// raises ListChanged even when the id was absent.
			MyItems.Add(i, c);
			if (ListChanged != null) ListChanged();
		}

        public void Remove(Int32 i)
		{
			MyItems.Remove(i);
			if (ListChanged != null) ListChanged();
        }
    }
}
