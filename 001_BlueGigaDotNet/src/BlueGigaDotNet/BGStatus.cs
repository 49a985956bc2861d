/*
 * Status codes whose high byte gives the group: 0x00 for success, 0x01 for BlueGiga stack errors,
 * 0x02 Bluetooth, 0x03 security and 0x04 attribute errors. Members without an explicit value take
 * the previous value plus one, so each explicit value restarts the count where the codes skip.
 */
namespace BlueGigaDotNet
{

    public enum BGStatus
    {
        Success = 0x0000,

        /// <summary>
        /// Counts up from here: BlueGigaWrongState is 0x0181 and BlueGigaOutOfBonds ends at 0x018B.
        /// </summary>
        BlueGigaInvalidParam = 0x0180,
        BlueGigaWrongState,
        BlueGigaOutOfMemory,
        BlueGigaNotImplemented,
        BlueGigaInvalidCommand,
        BlueGigaTimeout,
        BlueGigaNotConnected,
        BlueGigaFlow,
        BlueGigaUserAttribute,
        BlueGigaInvalidLicenseKey,
        BlueGigaCommandTooLong,
        BlueGigaOutOfBonds,

        BluetoothSuccess = 0x0200,

        /// <summary>
        /// Runs to BluetoothConnectionLimitExceeded at 0x0209, so the next code needs its own
        /// value.
        /// </summary>
        BluetoothAuthenticationFailure = 0x0205,
        BluetoothPinOrKeyMissing,
        BluetoothMemoryCapacityExceeded,
        BluetoothConnectionTimeout,
        BluetoothConnectionLimitExceeded,

        BluetoothErrorCommandDisallowed = 0x020c,

        BluetoothInvalidCommandParameters = 0x0212,
        BluetoothRemoteUserTerminated,

        BluetoothConnectionTerminatedByLocalHost = 0x0216,

        BluetoothLinkLayerResponseTimeout = 0x0222,

        BluetoothLinkInstantPassed = 0x0228,

        BluetoothControllerBusy = 0x023A,

        /// <summary>
        /// Continues to BluetoothConnectionFailedToBeEstablished at 0x023E.
        /// </summary>
        BluetoothUnacceptableConnectionInterval = 0x023B,
        BluetoothDirectedAdvertisingTimeout,
        BluetoothConnectionTerminatedDueToMicFailure,
        BluetoothConnectionFailedToBeEstablished,

        /// <summary>
        /// Implicit values run from here to SecurityInvalidParameters at 0x030A.
        /// </summary>
        SecurityPasskeyEntryFailed = 0x0301,
        SecurityOutOfBandNotAvailable,
        SecurityAuthenticationRequirements,
        SecurityConfirmValueFailed,
        SecurityPairingNotSupported,
        SecurityEncryptionKeySize,
        SecurityCommandNotSupported,
        SecurityUnspecifiedReason,
        SecurityRepeatedAttempts,
        SecurityInvalidParameters,

        /// <summary>
        /// Counts up to AttributeInsufficientResources at 0x0411.
        /// </summary>
        AttributeInvalidHandle = 0x0401,
        AttributeReadNotPermitted,
        AttributeWriteNotPermitted,
        AttributeInvalidPDU,
        AttributeInsufficientAuthentication,
        AttributeRequestNotSupported,
        AttributeInvalidOffset,
        AttributeInsufficientAuthorization,
        AttributePrepareQueueFull,
        AttributeNotFound,
        AttributeNotLong,
        AttributeInsufficientEncryptKeySize,
        AttributeInvalidAttributeLength,
        AttributeUnlikelyError,
        AttributeInsufficientEncryption,
        AttributeUnsupportedGroupType,
        AttributeInsufficientResources,

        AttributeApplication = 0x0480,

        // Marker
        Last = 0x481,
    }

}
