/*
 * Contract for a training-server session: open and logged-in flags, each with a change event, plus
 * a login timestamp, the current ID, and LogIn, Logout and Dispose calls.
 */
using MCU_VI.Logic.Communication.Protocols;
using MCU_VI.Logic.Communication.Protocols.TrainingsServer;
using System;

namespace MCU_VI.Logic.Communication.Protocols.TrainingsServer
{
    public interface ITrainingsServer
    {
        event System.EventHandler LoggInChanged;
        event System.EventHandler IsOpenChanged;
        void SetNewExternalID(string newID);
        DateTime LoginTimeStamp { get; }
        bool IsOpen { get;  }
        bool IsLoggedIn { get;  }
        void Dispose();
        void LogIn(string id);
        void Logout();
        string ID { get;  }
    }

}
