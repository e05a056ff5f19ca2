/*
 * The three states of an external control request: allowed, still pending, or not allowed.
 */
using MCU_VI.Logic.Communication.Protocols;

using System.Windows;
using XDOP.Core;
using MCU_VI.Logic.Communication.NFC;

namespace MCU_VI.Logic.Communication
{
    public enum RequestControlState
    {
        Allowed,
        RequestPending,
        NotAllowed
    }
}
