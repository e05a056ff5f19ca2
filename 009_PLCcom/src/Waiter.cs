using System;
using System.Security.Cryptography;
using PLCcom;
using System.Xml.Serialization;
using System.Diagnostics;
using PLCcom.ExternalLogging;

/// <summary>
/// Generell class for functions.
/// </summary>
internal sealed class Waiter
{
	/// <summary>
	/// Generel function, which waits for a spezific timeout.
	/// </summary>
	/// <param name="timeout">The milliseconds to wait.</param>
	/// <param name="fastPermoance">Flag to decide, whether to sleep or to use high performance.</param>
	internal void Wait( int timeout, bool fastPermoance )
	{
		var timer = new Stopwatch();
		timer.Start();

		// Busy-spins when fastPermoance is true or timeout is 1 ms or less. Otherwise it sleeps 1
		// ms per pass, so the wait can end later than timeout.
		while( timer.Elapsed <= new TimeSpan(0, 0, 0, 0, timeout ) )
		{
			// Inform the CPU, that this task does not need a high priority.
			if ( fastPermoance == false && timeout > 1)
			{
				// Wait 1 ms, if no other thread overtake this one.
				System.Threading.Thread.Sleep( 1 );
			}
		}

		timer.Stop();
	}
}
