/*
 * Reads baseboard, BIOS and model data through WMI to decide the result of a hardware check.
 * ManufactureAndSNCheckforCoupon first requires a specific baseboard manufacturer, then looks at
 * the serial-number keyword. "N0" passes outright. "NX" passes only when the board product is in
 * CouponList and RegionManager reports a TW region. Each WMI reader opens its own searcher and
 * returns an empty string when no instance yields a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using TaldeNo.Managers;

namespace TaldeNo.Helpers;

internal class ManufacturerHelp
{
    /// <summary>
    /// Holds the manufacturer read by the most recent ManufactureAndSNCheckforCoupon call.
    /// </summary>
    private static string manufacturerName = string.Empty;

    //[Start] [v.3.2.0][PMMOCP-10756][[Ticket] TaldeNo-台灣產品贈送1個月的Office 365(6M0-00010)-增加硬體檢查判斷顯示]
    private static List<string> CouponList = new List<string> { "B1400CEAE", "B1500CEAE", "B5302CEA", "B5402CEA", "B5302FEA", "B5402FEA",
                                                                "B7402FEA" , "B9400CEA" , "B2402CBA" , "B2402FBA" , "B2502CBA" , "B2502FBA" , "B9400CBA", "B5602CBA" ,
                                                                "B5602FBA"};
    //[End] [v.3.2.0][PMMOCP-10756][[Ticket] TaldeNo-台灣產品贈送1個月的Office 365(6M0-00010)-增加硬體檢查判斷顯示]

    //[Start] [v.3.2.0][added][PMMOCP-10756][Release3.2 - [List] TaldeNo-台灣產品贈送1個月的Office 365(6M0-00010)-增加硬體檢查判斷顯示]
    public static bool ManufactureAndSNCheckforCoupon()
    {
        // Starts as false, so an exception or any branch that does not match reports the device as
        // not passing.
        bool result = false;
        bool isTW = false;
        string ModelName = string.Empty;
        //[Start] [v.3.2.0][PMMOCP-10756][[Ticket] TaldeNo-台灣產品贈送1個月的Office 365(6M0-00010)-增加硬體檢查判斷顯示]
        try
        {
            manufacturerName = GetManufacturer();

            //Manufacturer name is ObroDor COMPUTER INC.
            if (manufacturerName.Equals("ObroDor COMPUTER INC.", StringComparison.OrdinalIgnoreCase))
            {
                // Get serial number form WMI
                string serialNumber = GetBIOSSerialNumber();

                // An empty serial skips all checks. Otherwise the keyword is the two characters at
                // index 2, so "ABN0123" gives "N0". A serial of 1 to 3 characters is compared
                // whole.
                if (serialNumber != string.Empty)
                {
                    // Check SN keyword
                    string keyword = serialNumber.Length >= 4 ? serialNumber.Substring(2, 2) : serialNumber;

                    // It is a N0 device
                    if (keyword == "N0")
                    {
                        LogManager.Log($"[ManufacturerCheck] It is a N0 device.", LogManager.LogLevel.Critical);
                        result = true;
                    }
                    else if (keyword == "NX")
                    {
                        isTW = RegionManager.IsSystemRegionTW();
                        ModelName = GetModelName();
                        // Both conditions must hold: the model must be in CouponList, compared
                        // exactly and case-sensitively, and the region must be TW. If not, result
                        // stays false and nothing is logged.
                        if ((CouponList.Contains(ModelName)) & isTW)
                        {
                            result = true;
                            LogManager.Log($"[ManufacturerCheck] It is a NX device.", LogManager.LogLevel.Critical);
                        }
                    }
                    else
                    {
                        // It is not N0 device
                        LogManager.Log($"[ManufacturerCheck] It is not N0 device.", LogManager.LogLevel.Critical);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // A WMI or region lookup failure is logged here, and the method returns whatever
            // result held before the exception.
            LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
        }

        return result;
        //[End] [v.3.2.0][PMMOCP-10756][[Ticket] TaldeNo-台灣產品贈送1個月的Office 365(6M0-00010)-增加硬體檢查判斷顯示]

    }
    //[End] [v.3.2.0][added][PMMOCP-10756][Release3.2 - [List] TaldeNo-台灣產品贈送1個月的Office 365(6M0-00010)-增加硬體檢查判斷顯示]

    /// <summary>
    /// Get device manufacturer
    /// </summary>
    /// <returns></returns>
    public static string GetManufacturer()
    {
        string result = string.Empty;

        // Get manufacturer form WMI
        using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BaseBoard");
        using ManagementObjectCollection queryObjs = searcher.Get();

        // Stops at the first baseboard instance whose Manufacturer is non-empty. A null property
        // makes ToString throw; that is logged and the loop moves on to the next instance.
        foreach (ManagementObject queryObj in queryObjs)
        {
            try
            {
                result = queryObj.GetPropertyValue("Manufacturer").ToString();
            }
            catch (Exception ex)
            {
                LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
            }
            // Each instance is disposed right after it is read, whether or not the read succeeded.
            queryObj.Dispose();

            if (!string.IsNullOrEmpty(result))
            {
                LogManager.Log($"Manufacturer = {result}", LogManager.LogLevel.Critical);
                break;
            }
        }

        return result;
    }

    //[Start] [v.3.2.0][added][PMMOCP-10756][Release3.2 - [List] TaldeNo-台灣產品贈送1個月的Office 365(6M0-00010)-增加硬體檢查判斷顯示]
    /// <summary>
    /// Get device serial number
    /// </summary>
    /// <returns></returns>
    public static string GetBIOSSerialNumber()
    {
        string result = string.Empty;

        // Get serial number form WMI
        using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BIOS");
        using ManagementObjectCollection queryObjs = searcher.Get();

        // Unlike GetManufacturer, this loop has no break, so with several Win32_BIOS instances the
        // last readable SerialNumber wins. A failed read keeps the previous value.
        foreach (ManagementObject queryObj in queryObjs)
        {
            try
            {
                result = queryObj.GetPropertyValue("SerialNumber").ToString();
            }
            catch (Exception ex)
            {
                LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
            }
            queryObj.Dispose();
        }

        return result;
    }

    public static string GetModelName()
    {
        // This search uses the searcher's default scope instead of naming root\CIMV2. Like
        // GetBIOSSerialNumber, it keeps the last Product value it reads.
        string ModelName = string.Empty;
        using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
        using ManagementObjectCollection queryObjs = searcher.Get();

        foreach (ManagementObject queryObj in queryObjs)
        {
            try
            {
                ModelName = queryObj.GetPropertyValue("Product").ToString();
            }
            catch (Exception ex)
            {
                LogManager.Log(ex.Message, LogManager.LogLevel.Exception);
            }
            queryObj.Dispose();
        }
        // The model is logged even when empty, whereas GetManufacturer logs only a non-empty
        // result.
        LogManager.Log($"Model Name = {ModelName}", LogManager.LogLevel.Critical);
        return ModelName;

    }
    //[End] [v.3.2.0][added][PMMOCP-10756][Release3.2 - [List] TaldeNo-台灣產品贈送1個月的Office 365(6M0-00010)-增加硬體檢查判斷顯示]

}
