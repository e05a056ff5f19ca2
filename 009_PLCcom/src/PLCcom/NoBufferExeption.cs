using System;
using PLCcom;
using gd = PLCcomForS7.GlobalDefines;

namespace PLCcom
{
    /// <summary>
    /// L'eccezione che verrà generata quando si prova ad eseguire una operazione non consentita con un oggetto PLCCData non allocato.
    /// ---
    /// The exception that is thrown when no buffer is allocated in the PLC comunication object PLCCData.
    /// </summary>
    public class NoBufferExeption : Exception
    {
        /// <summary>L'eccezione che verrà generata quando si prova ad eseguire una operazione non consentita con un oggetto PLCCData non allocato.
        /// ---
        /// The exception that is thrown when no buffer is allocated in the PLC comunication object PLCCData.
        /// </summary>
        internal NoBufferExeption() : 
            base(
                gd.Get_egt("£BUFFER ATTACH ERROR") + Environment.NewLine +
                gd.Get_egt("£ARGUMENT OUT OF RANGE")
                )
        {

        }
        /// <summary>
        /// L'eccezione che verrà generata quando si prova ad eseguire una operazione non consentita con un oggetto PLCCData non allocato.
        /// ---
        /// The exception that is thrown when no buffer is allocated in the PLC comunication object PLCCData.
        /// </summary>
        internal NoBufferExeption(Exception e) :
            base(
                gd.Get_egt("£BUFFER ATTACH ERROR") + Environment.NewLine +
                gd.Get_egt("£ARGUMENT OUT OF RANGE"), e
                )
        {

        }
        /// <summary>
        ///L'eccezione che verrà generata quando si prova ad eseguire una operazione non consentita con un oggetto PLCCData non allocato.
        /// ---
        /// The exception that is thrown when no buffer is allocated in the PLC comunication object PLCCData.
        /// </summary>
        internal NoBufferExeption(string e, Exception s) : base(e, s) { }
        /// <summary>
        ///L'eccezione che verrà generata quando si prova ad eseguire una operazione non consentita con un oggetto PLCCData non allocato.
        /// ---
        /// The exception that is thrown when no buffer is allocated in the PLC comunication object PLCCData.
        /// </summary>
        internal NoBufferExeption(string e) : base(e) { }

    }

}
