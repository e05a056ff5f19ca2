/*
 * Defines the EventArgs classes raised for state and measurement changes in the control layer,
 * each a thin holder of public fields set by its constructor. No constructor validates or converts
 * its input; subscribers read the fields directly. Because the fields are public and writable, any
 * handler can change what later handlers of the same event see. PowerStateEventArgs nests its own
 * state enum, and KeyboardKeyChangedEventArgs nests a key and pressed-flag struct.
 */
using MCU_VI.Logic.BaseUnits;
using System;

namespace MCU_VI.Logic.Control
{
    #region Events
    /// <summary>
    /// Event for ElevationSystemState property changed
    /// </summary>
    public class ElevationSystemStateChangedEventArgs : EventArgs
    {
        public ElevationSystemState NewState;

        public ElevationSystemStateChangedEventArgs(ElevationSystemState newState)
        {
            NewState = newState;
        }
    }

    /// <summary>
    /// Event for SystemState property changed
    /// </summary>
    public class SystemStateChangedEventArgs : EventArgs
    {
        public SystemState NewState;

        public SystemStateChangedEventArgs(SystemState newState)
        {
            NewState = newState;
        }
    }

    /// <summary>
    /// Event for connecion state changed
    /// </summary>
    public class ConnectionChangedEventArgs : EventArgs
    {
        public bool IsConnected;

        /// <summary>
        /// True if connected, else - false
        /// </summary>
        /// <param name="isConnected">bool, state of connection, True if connected, else False</param>
        public ConnectionChangedEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }
    }

    public class SpeedValueEventArgs : EventArgs
    {
        public SpeedValue NewValue;

        public SpeedValueEventArgs(SpeedValue newValue)
        {
            NewValue = newValue;
        }
    }

    public class MotorBrakeEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the MotorBrakeState reference itself, so later SetState calls on that object show
        /// through this event data.
        /// </summary>
        public MotorBrakeState State;

        public MotorBrakeEventArgs(MotorBrakeState state)
        {
            State = state;
        }
    }

    public class DisplayBrightnessEventArgs : EventArgs
    {
        /// <summary>
        /// Both are bytes, so each holds 0 to 255; nothing here limits them to 0 to 100.
        /// </summary>
        public byte newPercent;
        public byte oldPercent;

        /// <summary>
        /// Parameters come old-then-new while the fields are declared new-then-old, so callers must
        /// pass the previous percentage first.
        /// </summary>
        public DisplayBrightnessEventArgs(byte old, byte newPercent)
        {
            this.newPercent = newPercent;
            this.oldPercent = old;
        }
    }

    public class PowerStateEventArgs : EventArgs
    {
        /// <summary>
        /// Values are set explicitly. Casting any other number gives an unnamed StateEnum value
        /// rather than an error.
        /// </summary>
        public enum StateEnum
        {
            /// <summary>
            /// ALL_OFF is 0, so a default-initialized StateEnum field reads as ALL_OFF.
            /// </summary>
            ALL_OFF = 0,
            ShutDownElevator = 1,
            Booting = 2,
            AllOn = 3,
            Standby = 4,
            ShuttingDownNUC = 5
        };
        /// <summary>
        /// Stored exactly as passed; no range check happens here.
        /// </summary>
        public StateEnum newState;
        public PowerStateEventArgs(StateEnum state)
        {
            newState = state;
        }
    }

    public class RRIntervalEventArgs : EventArgs
    {
        /// <summary>
        /// Unsigned, so a negative interval cannot be represented.
        /// </summary>
        public uint newInterval;

        public RRIntervalEventArgs(uint interval)
        {
            newInterval = interval;
        }
    }

    public class ElevatorStateEventArgs : EventArgs
    {
        public ElevatorStateEnum NewState;

        public ElevatorStateEventArgs(ElevatorStateEnum newState)
        {
            NewState = newState;
        }
    }

    public class StepEventArgs :EventArgs
    {
        /// <summary>
        /// Step is unsigned while StepLength is signed, so a length may be negative but a step
        /// number may not.
        /// </summary>
        public uint Step;
        public int StepLength;

        public StepEventArgs(uint step, int steplength)
        {
            Step = step;
            StepLength = steplength;
        }
    }

    public class SpeedLogEventArgs : EventArgs
    {
        public bool log;
        public SpeedLogEventArgs(bool log)
        {
            this.log = log;
        }
    }

    public class LogStringEventArgs : EventArgs
    {
        public string LogString;

        public LogStringEventArgs(string logString)
        {
            LogString = logString;
        }
    }

    public class AccelerationEventArgs : EventArgs
    {
        public AccelerationValue NewValue;

        public AccelerationEventArgs(AccelerationValue newValue)
        {
            NewValue = newValue;
        }
    }

    public class HydraulicErrorsEventArgs : EventArgs
    {
        /// <summary>
        /// Количество ошибок в валидации пакетов
        /// </summary>
        public int CountErros;

        public HydraulicErrorsEventArgs(int countErros)
        {
            CountErros = countErros;
        }
    }

    public class KeyboardKeyChangedEventArgs : EventArgs
    {
        public struct KeyEvent
        {
            public KeyboardKey Key;
            public bool IsDown;

            public KeyEvent(KeyboardKey key, bool isDown)
            {
                this.Key = key;
                this.IsDown = isDown;
            }
        }

        /// <summary>
        /// Keeps the caller's list reference rather than a copy, so changes to that list after
        /// raising the event are visible to handlers; one event may report several keys.
        /// </summary>
        public System.Collections.Generic.List<KeyEvent> ChangedKeys;

        public KeyboardKeyChangedEventArgs(System.Collections.Generic.List<KeyEvent> changedKeys)
        {
            ChangedKeys = changedKeys;
        }
    }

    public class ElevationValueEventArgs : EventArgs
    {
        public ElevationValue NewValue;

        public ElevationValueEventArgs(ElevationValue newValue)
        {
            NewValue = newValue;
        }
    }

    public class ShutdownEventArgs : EventArgs
    {
        public bool Restart;
        public bool Emergency;

        /// <summary>
        /// Emergency defaults to false, so ShutdownEventArgs(true) builds a restart event with
        /// Emergency false.
        /// </summary>
        public ShutdownEventArgs(bool restart, bool emergency = false)
        {
            Restart = restart;
            Emergency = emergency;
        }
    }
    #endregion
}
