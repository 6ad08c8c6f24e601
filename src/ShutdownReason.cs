/*
 * Encodes a shutdown reason as one 32-bit value. Minor codes sit in the low 16 bits, major codes
 * in bits 16 to 23, and the flags in the top two bits. A reason is built by OR-ing one major, one
 * minor and any flags. For example, MajorHardware | MinorDisk | FlagPlanned gives 0x80010007.
 */
using System;

namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    /// <summary>
    /// Minor and major codes are sequential numbers, not single bits. Each value therefore holds
    /// one minor and one major code.
    /// </summary>
    [Flags]
    public enum ShutdownReason : uint
    {
        // Minor reasons

        MinorOther = 0x00000000,
        MinorMaintenance = 0x00000001,
        MinorInstallation = 0x00000002,
        MinorUpgrade = 0x00000003,
        MinorReconfig = 0x00000004,
        MinorHung = 0x00000005,
        MinorUnstable = 0x00000006,
        MinorDisk = 0x00000007,
        MinorProcessor = 0x00000008,
        MinorNetworkCard = 0x00000009,
        MinorPowerSupply = 0x0000000a,
        MinorCordUnplugged = 0x0000000b,
        MinorEnvironment = 0x0000000c,
        MinorHardwareDriver = 0x0000000d,
        MinorOtherDriver = 0x0000000e,
        MinorBlueScreen = 0x0000000F,
        MinorServicePack = 0x00000010,
        MinorHotfix = 0x00000011,
        MinorSecurityFix = 0x00000012,
        MinorSecurity = 0x00000013,
        MinorNetworkConnectivity = 0x00000014,
        MinorWMI = 0x00000015,
        MinorServicePackUninstall = 0x00000016,
        MinorSecurityFixUninstall = 0x00000017,
        MinorMMC = 0x00000019,
        MinorTermSrv = 0x00000020,

        // Major reasons
        MajorOther = 0x00000000,
        /// <summary>
        /// Major codes step by 0x10000, so they never overlap the minor range.
        /// </summary>
        MajorHardware = 0x00010000,
        MajorOperatingSystem = 0x00020000,
        MajorSoftware = 0x00030000,
        MajorApplication = 0x00040000,
        MajorSystem = 0x00050000,
        MajorPower = 0x00060000,
        MajorLegacyApi = 0x00070000,

        // Flags
        FlagUserDefined = 0x40000000,
        /// <summary>
        /// 0x80000000 exceeds int's range, which is why the enum is based on uint.
        /// </summary>
        FlagPlanned = 0x80000000,
    }
}
