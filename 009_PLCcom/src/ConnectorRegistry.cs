using System;
using System.Collections.Generic;
using System.Linq;
using PLCcom.ExternalLogging;
using PLCcom;

/// <summary>
/// Handles serveral ExternalLogging objects.
/// </summary>
internal sealed class ConnectorRegistry: IDisposable
{
	/// <summary>
	/// Delegate for the event, which will rise, if were a new external logging data.
	/// </summary>
	internal delegate void LogHandler( LogEntry logEntry);

	/// <summary>
	/// Handler for the event, which will rise, if were a new external logging data.
	/// </summary>
	private LogHandler m_LoggingDataHandler;
	/// <summary>
	/// Object to synchronization.
	/// </summary>
	private object lockLoggingList = new object();
	/// <summary>
	/// Dictionary with all external logging objects.
	/// </summary>
	private Dictionary<string, LoggingConnector> activeLoggings = new Dictionary<string, LoggingConnector>();

	/// <summary>
	/// Constructor
	/// </summary>
	public ConnectorRegistry()
	{
	}

	/// <summary>
	/// Opens a external logging data object.
	/// </summary>
	/// <param name="projectName">A unique name to use this object after this opening.</param>
	/// <param name="loggingObject">The external logging object to open.</param>
	internal void Register(string projectName, LoggingConnector loggingObject)
	{
		loggingObject.Description = projectName;
		// A connector with a null or empty ConnectorName is never stored, though its Description
		// is still overwritten. Entries are keyed by ConnectorName, not projectName.
		if(string.IsNullOrEmpty(loggingObject.ConnectorName) == false)
		{
			lock(lockLoggingList)
			{
				// Registering under a name already in use replaces the old connector. It is
				// detached and stopped before removal, so the Add below never hits a duplicate
				// key.
				if(activeLoggings.ContainsKey(loggingObject.ConnectorName))
				{
					// Remove all registrations from the handler and close the external logging object.
					InfoReceiver(new LogEntry(DateTime.Now, loggingObject.ConnectorName, PLCcom.Global.Localization.GetText( 14252) + loggingObject.ConnectorName + PLCcom.Global.Localization.GetText( 14324), eLogLevel.Information));
					activeLoggings[loggingObject.ConnectorName].RemoveHandler(new LoggingConnector.LogHandler(InfoReceiver));
					activeLoggings[loggingObject.ConnectorName].StopRunning();
					activeLoggings.Remove(loggingObject.ConnectorName);
					// Inform all registered connectors, that the project is closed and other is opened.
					InfoReceiver(new LogEntry(DateTime.Now, loggingObject.ConnectorName, PLCcom.Global.Localization.GetText( 14252) + loggingObject.ConnectorName + PLCcom.Global.Localization.GetText( 14310), eLogLevel.Information));
				}
				// Inform all registered connectors, that the project is opend.
				loggingObject.AddHandler(new LoggingConnector.LogHandler(InfoReceiver));
				activeLoggings.Add(loggingObject.ConnectorName, loggingObject);
				InfoReceiver(new LogEntry(DateTime.Now, loggingObject.ConnectorName, PLCcom.Global.Localization.GetText( 14320) + loggingObject.ConnectorName, eLogLevel.Information));
				// Open the external logging object.
				loggingObject.Initialize();
			}
		}
	}

	/// <summary>
	/// Closes and unregisters a external logging object.
	/// </summary>
	/// <param name="projectName">The name of the external logging object to close and unregister.</param>
	internal void Unregister(string projectName)
	{
		// The key is the ConnectorName used at registration, so projectName must match it. An
		// unknown or empty name does nothing.
		if(string.IsNullOrEmpty(projectName) == false)
		{
			lock(lockLoggingList)
			{
				if(activeLoggings.ContainsKey(projectName))
				{
					// Remove all registrations from the handler and close the external logging object.
					InfoReceiver(new LogEntry(DateTime.Now, projectName, PLCcom.Global.Localization.GetText( 14252) + projectName + PLCcom.Global.Localization.GetText( 14324), eLogLevel.Information));
					activeLoggings[projectName].RemoveHandler(new LoggingConnector.LogHandler(InfoReceiver));
					activeLoggings[projectName].StopRunning();
					activeLoggings.Remove(projectName);
					// Inform all registered connectors, that the project is closed.
					InfoReceiver(new LogEntry(DateTime.Now, projectName, PLCcom.Global.Localization.GetText( 14252) + projectName + PLCcom.Global.Localization.GetText( 14310), eLogLevel.Information));
				}
			}
		}
	}

	/// <summary>
	/// Gets all registered external logging objects.
	/// </summary>
	/// <returns>Array with the external logging.</returns>
	internal LoggingConnector[] GetConnectors()
	{
		// Returns a copy of the current values, which later registrations do not change.
		return this.activeLoggings.Values.ToArray();
	}

	/// <summary>
	/// Gets a external logging object.
	/// </summary>
	/// <param name="name">The name to find the external logging object.</param>
	/// <returns>The found <see cref="LoggingConnector"/> or null.</returns>
	internal LoggingConnector GetConnector(string name)
	{
		// Returns null for an unknown name. ContainsKey throws ArgumentNullException for a null
		// name.
		if(this.activeLoggings.ContainsKey(name))
		{
			return this.activeLoggings[name];
		}
		return null;
	}

	/// <summary>
	/// Method to create an external logging entry for all external logging files.
	/// </summary>
	/// <param name="valueItem">The external logging item with the log data.</param>
	internal void Broadcast(PLCcom.ExternalLogging.Value valueItem)
	{
		lock(lockLoggingList)
		{
			foreach (var LogObject in this.activeLoggings.Values)
			{
				LogObject.EnqueueValue(valueItem);
			}
		}
	}
	/// <summary>
	/// Method to create an external logging entry for all external logging files.
	/// </summary>
	/// <param name="valueItem">The external logging values list with the log data.</param>
	internal void BroadcastRange(System.Collections.Generic.List<PLCcom.ExternalLogging.Value> valueItem)
	{
		lock(lockLoggingList)
		{
			foreach (var LogObject in this.activeLoggings.Values)
			{
				LogObject.EnqueueValues(valueItem);
			}
		}
	}

	/// <summary>
	/// Close all external logging objects.
	/// </summary>
	internal void CloseAll()
	{
		foreach (var LogObject in this.activeLoggings.Values)
		{
			LogObject.StopRunning();
		}
		this.activeLoggings.Clear();
	}

	/// <summary>
	/// Closes all external logging objects.
	/// </summary>
	public void Dispose()
	{
		this.CloseAll();
	}

	/// <summary>
	/// Stops every connector still held when the registry is finalized. A second CloseAll on the
	/// emptied dictionary does nothing.
	/// </summary>
	~ConnectorRegistry()
	{
		this.Dispose();
	}

	/// <summary>
	/// Register a receiver to the internal info.
	/// </summary>
	/// <param name="Handler">The receiver to call.</param>
	internal void AddLogHandler( LogHandler Handler )
	{
		// Delegates are immutable, so a new combined delegate is built. CompareExchange retries
		// until no other thread swapped the field in between, so concurrent adds are not lost.
		LogHandler ldh = m_LoggingDataHandler;
		LogHandler ldh2;
		do
		{
			ldh2 = ldh;
			LogHandler ld3 = (LogHandler)Delegate.Combine(ldh2, Handler);
			ldh = System.Threading.Interlocked.CompareExchange(ref m_LoggingDataHandler, ld3, ldh2);
		} while(ldh != ldh2);
	}

	/// <summary>
	/// Unregister a receiver to the internal info.
	/// </summary>
	/// <param name="Handler">The receiver to call.</param>
	internal void RemoveLogHandler( LogHandler Handler )
	{
		// Same retry loop as AddLogHandler. Removing a handler that is not attached leaves the
		// list unchanged.
		LogHandler ldh = m_LoggingDataHandler;
		LogHandler ldh2;
		do
		{
			ldh2 = ldh;
			LogHandler ld3 = (LogHandler)Delegate.Remove(ldh2, Handler);
			ldh = System.Threading.Interlocked.CompareExchange(ref m_LoggingDataHandler, ld3, ldh2);
		} while(ldh != ldh2);
	}

	/// <summary>
	/// Calls the external logging receiver to inform it about a new data.
	/// </summary>
	/// <param name="logEntry">The message data to write.</param>
	private void InfoReceiver(LogEntry logEntry)
	{
		if(this.m_LoggingDataHandler != null)
		{
			 m_LoggingDataHandler(logEntry);
		}
	}
}
