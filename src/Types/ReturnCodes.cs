/*
 * Names the integer status codes that the native entry points return and that the service contract
 * carries as fault details. Success is 0, and every failure is negative, grouped in separate bands
 * rather than one continuous range.
 */
namespace BrukerService.Interface.Types
{
    public enum ReturnCodes
    {
        /// <summary>
        /// Casting any native result to this enum succeeds; a code with no name here simply formats
        /// as its number.
        /// </summary>
        Success = 0,
        ErrorInExecution = -1,
        ErrorWrongParameter = -2,
        ErrorSpectrumBufferEmpty = -3,
        ErrorParameterMissed = -4,
        ErrorTooManyParameters = -5,
        ErrorUserTerminated = -6,
        ErrorTimeout = -7,
        ErrorUnknownValueName = -8,
        ErrorWrongValueType = -9,
        ErrorNoLicense = -10,
        IFC_ERROR_RESULT_BUFFER_INSUFFICIENT = -11,
        IFC_ERROR_HARDWARE_LOCKED = -12,
        IFC_ERROR_PARAMETER_MISSED_1 = -51,
        IFC_ERROR_FUNCTION_NOT_IMPLEMENTED = -52,
        /// <summary>
        /// These are declared after -51 and -52, but member order has no effect; only the assigned
        /// values matter.
        /// </summary>
        ConnErrorUnknown = -21,
        ConnErrorInterfaceNotConnected = -22,
        ConnErrorParameterMissed = -23,
        ConnErrorAnswerTimeout = -24,
        ConnErrorServerNotResponding = -25,
        ConnErrorResultMissed = -26,
        ConnErrorNoInterface = -27,
        ConnErrorInvalidLogin = -28,
        ConnErrorNoConnectionToServer = -29,
        ConnErrorServer = -30,
        ConnErrorActionAborted = -31,
        ErrorWrongParameter2 = -101,
        ErrorFileNotExist = -102,
        ErrorNoConnection = -103,
        ErrorNoAnswer = -104,
        ErrorCanNotStartProcess = -105,
        ErrorInvalidResultData = -106,
        ERROR_SETTINGS_NOT_FOUND = -107,
        ERROR_NO_SERVER_CONNECTION = -108,
        ERROR_IN_EXECUTION = -109,
        ERROR_IFC_BUSY = -110,

        // These start at -200 to avoid any ambiguity with Gemini or QuantaX error codes
        ConnErrorAlreadyOpen = -201
    }
}
