/*
 * Two-byte command IDs: the high byte is the BGClass value of the message class, and the low byte
 * numbers the command within that class, counting up from 0x00 without gaps. For example,
 * GAPSetMode is 0x0601, which is class 0x06 (GAP) and command 0x01. Every class region below
 * follows this layout, so the class of any value can be read from its high byte.
 */
using System;

namespace BlueGigaDotNet
{
    public enum BGCommandResponse : ushort
    {
        #region Class: System (0x0000)
        /// <summary>
        /// Class byte 0x00 matches BGClass.System; eighteen commands, 0x00 to 0x11.
        /// </summary>
        SystemReset = 0x0000,
        SystemHello = 0x0001,
        SystemAddressGet = 0x0002,
        SystemRegWrite = 0x0003,
        SystemRegRead = 0x0004,
        SystemGetCounters = 0x0005,
        SystemGetConnections = 0x0006,
        SystemReadMemory = 0x0007,
        SystemGetInfo = 0x0008,
        SystemEndpointTx = 0x0009,
        SystemWhitelistAppend = 0x000A,
        SystemWhitelistRemove = 0x000B,
        SystemWhitelistClear = 0x000C,
        SystemEndpointRx = 0x000D,
        SystemEndpointSetWatermarks = 0x000E,
        SystemAESSetKey = 0x000F,
        SystemAESEncrypt = 0x0010,
        SystemAESDecrypt = 0x0011,
        #endregion

        #region Class: Flash (0x0100)

        /// <summary>
        /// Class byte 0x01 matches BGClass.Flash; nine commands, 0x00 to 0x08.
        /// </summary>
        FlashPSDefrag = 0x0100,
        FlashPSDump = 0x0101,
        FlashPSEraseAll = 0x0102,
        FlashPSSave = 0x0103,
        FlashPSLoad = 0x0104,
        FlashPSErase = 0x0105,
        FlashErasePage = 0x0106,
        FlashWriteData = 0x0107,
        FlashReadData = 0x0108,
        #endregion

        #region Class: Attributes (0x0200)
        /// <summary>
        /// Class byte 0x02 matches BGClass.Attributes; six commands, 0x00 to 0x05.
        /// </summary>
        AttributesWrite = 0x0200,
        AttributesRead = 0x0201,
        AttributesReadType = 0x0202,
        AttributesUserReadResponse = 0x0203,
        AttributesUserWriteResponse = 0x0204,
        AttributesSend = 0x0205,
        #endregion

        #region Class: Connection (0x0300)
        /// <summary>
        /// Class byte 0x03 matches BGClass.Connection; ten commands, 0x00 to 0x09.
        /// </summary>
        ConnectionDisconnect = 0x0300,
        ConnectionGetRSSI = 0x0301,
        ConnectionUpdate = 0x0302,
        ConnectionVersionUpdate = 0x0303,
        ConnectionChannelMapGet = 0x0304,
        ConnectionChannelMapSet = 0x0305,
        ConnectionFeaturesGet = 0x0306,
        ConnectionGetStatus = 0x0307,
        ConnectionRawTx = 0x0308,
        ConnectionSlaveLatencyDisable = 0x0309,
        #endregion

        #region Class: ATTClient (Attribute Client) (0x0400)

        /// <summary>
        /// Class byte 0x04 matches BGClass.ATTClient; twelve commands, 0x00 to 0x0B.
        /// </summary>
        ATTClientFindByTypeValue = 0x0400,
        ATTClientReadByGroupType = 0x0401,
        ATTClientReadByType = 0x0402,
        ATTClientFindInformation = 0x0403,
        ATTClientReadByHandle = 0x0404,
        ATTClientAttributeWrite = 0x0405,
        ATTClientWriteCommand = 0x0406,
        ATTClientIndicateConfirm = 0x0407,
        ATTClientReadLong = 0x0408,
        ATTClientPrepareWrite = 0x0409,
        ATTClientExecuteWrite = 0x040A,
        ATTClientReadMultiple = 0x040B,
        #endregion

        #region Class: SM (Security Manager) (0x0500)
        /// <summary>
        /// Class byte 0x05 matches BGClass.SM; nine commands, 0x00 to 0x08.
        /// </summary>
        SMEncryptStart = 0x0500,
        SMSetBondableMode = 0x0501,
        SMDeleteBonding = 0x0502,
        SMSetParameters = 0x0503,
        SMPasskeyEntry = 0x0504,
        SMGetBonds = 0x0505,
        SMSetOobData = 0x0506,
        SMWhitelistBonds = 0x0507,
        SMSetPairingDistributionKeys = 0x0508,
        #endregion

        #region Class: GAP (Generic Access Profile) (0x0600)
        /// <summary>
        /// Class byte 0x06 matches BGClass.GAP; thirteen commands, 0x00 to 0x0C.
        /// </summary>
        GAPSetPrivacyFlags = 0x0600,
        GAPSetMode = 0x0601,
        GAPDiscover = 0x0602,
        GAPConnectDirect = 0x0603,
        GAPEndProcedure = 0x0604,
        GAPConnectSelective = 0x0605,
        GAPSetFiltering = 0x0606,
        GAPSetScanParameters = 0x0607,
        GAPSetAdvParameters = 0x0608,
        GAPSetAdvData = 0x0609,
        GAPSetDirectedConnectableMode = 0x060A,
        GAPSetInitiatingConParameters = 0x060B,
        GAPSetNonresolvableAddress = 0x060C,
        #endregion

        #region Class: Hardware (0x0700)
        /// <summary>
        /// Class byte 0x07 matches BGClass.Hardware; twenty-two commands, 0x00 to 0x15.
        /// </summary>
        HardwareIOPortConfigIRQ = 0x0700,
        HardwareSetSoftTimer = 0x0701,
        HardwareADCRead = 0x0702,
        HardwareIOPortConfigDirection = 0x0703,
        HardwareIOPortConfigFunction = 0x0704,
        HardwareIOPortConfigPull = 0x0705,
        HardwareIOPortWrite = 0x0706,
        HardwareIOPortRead = 0x0707,
        HardwareSPIConfig = 0x0708,
        HardwareSPITransfer = 0x0709,
        HardwareI2CRead = 0x070A,
        HardwareI2CWrite = 0x070B,
        HardwareSetTxpower = 0x070C,
        HardwareTimerComparator = 0x070D,
        HardwareIOPortIRQEnable = 0x070E,
        HardwareIOPortIRQDirection = 0x070F,
        HardwareAnalogComparatorEnable = 0x0710,
        HardwareAnalogComparatorRead = 0x0711,
        HardwareAnalogComparatorConfigIRQ = 0x0712,
        HardwareSetRxGain = 0x0713,
        HardwareUSBEnable = 0x0714,
        HardwareSleepEnable = 0x0715,
        #endregion

        #region Class: Test (0x0800)
        /// <summary>
        /// Class byte 0x08 matches BGClass.Test; seven commands, 0x00 to 0x06.
        /// </summary>
        TestPhyTx = 0x0800,
        TestPhyRx = 0x0801,
        TestPhyEnd = 0x0802,
        TestPhyReset = 0x0803,
        TestGetChannelMap = 0x0804,
        TestDebug = 0x0805,
        TestChannelMode = 0x0806,
        #endregion

        #region Class: DFU (0x0900)
        /// <summary>
        /// Class byte 0x09 matches BGClass.DFU; four commands, 0x00 to 0x03.
        /// </summary>
        DFUReset = 0x0900,
        DFUFlashSetAddress = 0x0901,
        DFUFlashUpload = 0x0902,
        DFUFlashUploadFinish = 0x0903,
        #endregion

        #region Class: Error
        /// <summary>
        /// The high byte 0xFF is no BGClass value, so this cannot clash with any real class and
        /// command pair.
        /// </summary>
        Error = 0xFFFF,
        #endregion
    }
}
