/*
 * Two-byte event IDs. The low nibble of the high byte is the BGClass value, and the high nibble is
 * 0xF minus that value, so no event ID falls in the 0x00xx to 0x09xx range that commands use. The
 * low byte numbers the event within its class. Example: ConnectionStatus 0xC300 is class 3
 * (Connection), event 0x00.
 */
namespace BlueGigaDotNet
{
    public enum BGEvent : ushort
    {
        #region System (0xF000)
        SystemBoot = 0xF000,
        SystemDebug = 0xF001, //seems to be deprecated
        SystemEndpointWatermarkRx = 0xF002,
        SystemEndpointWatermarkTx = 0xF003,
        SystemScriptFailure = 0xF004,
        SystemNoLicenseKey = 0xF005,
        SystemProtocolError = 0xF006, // New for BGScript1.4
        #endregion

        #region Flash (0xE100)
        /// <summary>
        /// The only Flash event, numbered 0x02 within its class.
        /// </summary>
        FlashPSKey = 0xE102,
        #endregion

        #region Attributes (0xD200)
        AttributesValue = 0xD200,
        AttributesUserReadRequest = 0xD201,
        AttributesStatus = 0xD202,
        #endregion

        #region Connection (0xC300)
        ConnectionStatus = 0xC300,
        ConnectionVersionInd = 0xC301,
        ConnectionFeatureInd = 0xC302,
        ConnectionRawRx = 0xC303,
        ConnectionDisconnected = 0xC304,
        #endregion

        #region ATTClient (0xB400)
        ATTClientIndicated = 0xB400,
        ATTClientProcedureCompleted = 0xB401,
        ATTClientGroupFound = 0xB402,
        ATTClientAttributeFound = 0xB403,
        ATTClientFindInformationFound = 0xB404,
        ATTClientAttributeValue = 0xB405,
        ATTClientReadMultipleResponse = 0xB406, // new in BGScript1.5
        #endregion 

        #region SM (0xA500)
        SmSMPData = 0xA500,
        SmBondingFail = 0xA501,
        SmPasskeyDisplay = 0xA502,
        SmPasskeyRequest = 0xA503,
        SmBondStatus = 0xA504,
        #endregion

        #region GAP (0x9600)
        GAPScanResponse = 0x9600,
        GAPModeChanged = 0x9601,
        #endregion

        #region Hardware (0x8700)
        HardwareIOPortStatus = 0x8700,
        HardwareSoftTimer = 0x8701,
        HardwareADCResult = 0x8702,
        HardwareAnalogComparatorStatus = 0x8703,
        #endregion

        #region DFU (0x6900)
        DFUBoot = 0x6900,
        #endregion

        #region Error
        /// <summary>
        /// Same 0xFFFF value as BGCommandResponse.Error, and outside the class pattern above.
        /// </summary>
        Error = 0xFFFF
        #endregion
    }
}
