/*
 * Declares the numeric error codes the application reports, as a nested enum grouped under the
 * Main area. Each group of codes shares a middle byte, and the class holds nothing but the enum.
 */
using System.Windows;
using System.Windows.Threading;

namespace TaldeNo.Helpers
{
    public class ErrorHandler
    {
        /// <remarks>
        /// ErrorCode 格式為 0xFFFFRRRR，其中：
        /// F = 區域名稱 (Area)
        /// R = 特定錯誤代碼 (Reason)
        /// </remarks>
        public enum ErrorCode
        {
            //--------------------------------- [Area: Main, 0x0010____] ---------------------------------//

            //----- [DllLoading, 0x001001__] -----//
            Main_DllLoading_01 = 0x00100101,
            /// <summary>
            /// Within a group the last byte counts up in hex, so the tenth and eleventh DllLoading
            /// codes end in 0A and 0B rather than 10 and 11.
            /// </summary>
            Main_DllLoading_02 = 0x00100102,
            Main_DllLoading_03 = 0x00100103,
            Main_DllLoading_04 = 0x00100104,
            Main_DllLoading_05 = 0x00100105,
            Main_DllLoading_06 = 0x00100106,
            Main_DllLoading_07 = 0x00100107,
            Main_DllLoading_08 = 0x00100108,
            Main_DllLoading_09 = 0x00100109,
            Main_DllLoading_0A = 0x0010010A,
            Main_DllLoading_0B = 0x0010010B,
            //----- [PluginPackage, 0x001002__] -----//
            Main_PluginPackage_01 = 0x00100201,
            Main_PluginPackage_02 = 0x00100202,
            Main_PluginPackage_03 = 0x00100203,
            //----- [UwpUpdate, 0x001003__] -----//
            Main_UwpUpdate_01 = 0x00100301,
            //----- [InfUpdate, 0x001004__] -----//
            Main_InfUpdate_01 = 0x00100401,
            Main_InfUpdate_02 = 0x00100402,
            Main_InfUpdate_03 = 0x00100403,
            Main_InfUpdate_04 = 0x00100404,
            Main_InfUpdate_05 = 0x00100405,
            //----- [RegionInfo, 0x001005__] -----//
            Main_RegionInfo_01 = 0x00100501,
            Main_RegionInfo_02 = 0x00100502,
            //----- [UnhandledException, 0x001006__] -----//
            Main_UnhandledException_01 = 0x00100601,
            /// <summary>
            /// Every member has an explicit value, so adding or reordering members never shifts
            /// existing codes. A new Main group would take the next middle byte after 06.
            /// </summary>
            Main_UnhandledException_02 = 0x00100602,
        }
    }
}
