using System;

namespace ElteBex
{
    /// <summary>
    /// Values are fixed explicitly because they travel as single bytes.
    /// </summary>
    public enum CmdType : byte
    {
        ComUserCmd = 0x01,
    };

    /// <summary>
    /// Values are explicit and not contiguous; 2 has no member here.
    /// </summary>
    public enum ComType : byte
    {
        ComCanMsg     = 0,
        ComHistoryMsg = 1,
        ComCmdMsg     = 3,
        ComClassMsg   = 4,
    };

    /// <summary>
    /// Members take implicit values from 0 upward in declaration order, so inserting one renumbers
    /// every later code.
    /// </summary>
    public enum ComErrCodes : uint
    {
        ComOk,
        ComReceiverEmpty,   // nothing in receiver
        ComBusLight,        // buschip's light intermittent fault
        ComBusHeavy,        // buschip's heavy intermittent fault
        ComDriverErr,       // failing driver
        ComWrongAnswer,     // the observed bus errors are answers to own telegrams
        ComStatusError,     // some other adapter error
        ComConnectionClosed,// the CAN-connection for after-call
        ComInvalidVersion,  // The workstation DLL and SQL server must have the same version
        ComNoLicense,       // Activator failed for Dlls
        ComNotOpen,         // the CAN-connection is not open
        ComTimeout,         // time-out
        ComOther,           // unspecified exception
    };
}
