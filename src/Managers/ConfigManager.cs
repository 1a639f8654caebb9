/*
 * Supplies the module table as literal data built in code. It has six groups of plugin entries,
 * and each entry gives a module name, the relative path of its DLL and a "1" or "0" for each
 * device category. GetConfigJsonObject returns a new object on every call, so a caller can change
 * its copy without affecting later calls. GetCurrentFolderPath returns the folder of the running
 * executable.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;

namespace TaldeNo.Managers
{
	public class ConfigManager
	{
		/// <summary>
		/// Nothing is read from disk, so changing a module's name, path or support means editing
		/// the literals below.
		/// </summary>
		public static ConfigJsonObject GetConfigJsonObject()
		{
			ConfigJsonObject configJsonObject = new ConfigJsonObject();
			// Group 0 is the only group with mixed flags. HWSettings and SystemDiagnosis are "0"
			// for supportNoService and supportNonBRIVERIA, LiveUpdate is "0" for
			// supportNonBRIVERIA, and SystemDiagnosis and LiveUpdate are "0" for supportS.
			configJsonObject.HamburgerMenuIndex0Item = new BriveriaPluginItem[]
			{
				new BriveriaPluginItem
				{
					// BriveriaHome is the only entry in group 0 with every flag set to "1".
					moduleName = "BriveriaHome",
					dllPath = "..\\ModuleDll\\Home\\BriveriaHome.dll",
					supportNoService = "1",
					supportNonBRIVERIA = "1",
					supportBRIVERIA1000 = "1",
					supportBRIVERIA2018 = "1",
					supportMB = "1",
					supportS = "1",
					supportNUC = "1"
				},
				new BriveriaPluginItem
				{
					moduleName = "HWSettings",
					dllPath = "..\\ModuleDll\\HWSettings\\BriveriaCustomization.dll",
					supportNoService = "0",
					supportNonBRIVERIA = "0",
					supportBRIVERIA1000 = "1",
					supportBRIVERIA2018 = "1",
					supportMB = "1",
					supportS = "1",
					supportNUC = "1"
				},
				new BriveriaPluginItem
				{
					moduleName = "SystemDiagnosis",
					dllPath = "..\\ModuleDll\\SystemDiagnosis\\BriveriaSystemDiagnosis.dll",
					supportNoService = "0",
					supportNonBRIVERIA = "0",
					supportBRIVERIA1000 = "1",
					supportBRIVERIA2018 = "1",
					supportMB = "1",
					supportS = "0",
					supportNUC = "1"
				},
				new BriveriaPluginItem
				{
					moduleName = "BriveriaLiveUpdate",
					dllPath = "..\\ModuleDll\\LiveUpdate\\BriveriaLiveUpdate.dll",
					supportNoService = "1",
					supportNonBRIVERIA = "0",
					supportBRIVERIA1000 = "1",
					supportBRIVERIA2018 = "1",
					supportMB = "1",
					supportS = "0",
					supportNUC = "1"
				}
			};
			// All three entries in group 1 have every flag set to "1", so they apply to every
			// category.
			configJsonObject.HamburgerMenuIndex1Item = new BriveriaPluginItem[]
			{
				new BriveriaPluginItem
				{
					moduleName = "BRIVERIAOne",
					dllPath = "..\\ModuleDll\\BRIVERIAOne\\BriveriaOne.dll",
					supportNoService = "1",
					supportNonBRIVERIA = "1",
					supportBRIVERIA1000 = "1",
					supportBRIVERIA2018 = "1",
					supportMB = "1",
					supportS = "1",
					supportNUC = "1"
				},
				new BriveriaPluginItem
				{
					moduleName = "Applications",
					dllPath = "..\\ModuleDll\\Applications\\BriveriaApplications.dll",
					supportNoService = "1",
					supportNonBRIVERIA = "1",
					supportBRIVERIA1000 = "1",
					supportBRIVERIA2018 = "1",
					supportMB = "1",
					supportS = "1",
					supportNUC = "1"
				},
				new BriveriaPluginItem
				{
					moduleName = "MessageCenter",
					dllPath = "..\\ModuleDll\\MessageCenter\\BriveriaMessageCenter.dll",
					supportNoService = "1",
					supportNonBRIVERIA = "1",
					supportBRIVERIA1000 = "1",
					supportBRIVERIA2018 = "1",
					supportMB = "1",
					supportS = "1",
					supportNUC = "1"
				}
			};
			// Group 2 likewise has every flag set to "1" on all three entries.
			configJsonObject.HamburgerMenuIndex2Item = new BriveriaPluginItem[]
			{
				new BriveriaPluginItem
				{
					moduleName = "CustomerSupport",
					dllPath = "..\\ModuleDll\\CustomerSupport\\BriveriaCustomerSupport.dll",
					supportNoService = "1",
					supportNonBRIVERIA = "1",
					supportBRIVERIA1000 = "1",
					supportBRIVERIA2018 = "1",
					supportMB = "1",
					supportS = "1",
					supportNUC = "1"
				},
				new BriveriaPluginItem
				{
					moduleName = "BriveriaUserCenter",
					dllPath = "..\\ModuleDll\\UserCenter\\BriveriaUserCenter.dll",
					supportNoService = "1",
					supportNonBRIVERIA = "1",
					supportBRIVERIA1000 = "1",
					supportBRIVERIA2018 = "1",
					supportMB = "1",
					supportS = "1",
					supportNUC = "1"
				},
				new BriveriaPluginItem
				{
					moduleName = "BriveriaSettings",
					dllPath = "..\\ModuleDll\\Settings\\BriveriaSettings.dll",
					supportNoService = "1",
					supportNonBRIVERIA = "1",
					supportBRIVERIA1000 = "1",
					supportBRIVERIA2018 = "1",
					supportMB = "1",
					supportS = "1",
					supportNUC = "1"
				}
			};
			// The preload, common and tutorial groups each hold a single entry with every flag set
			// to "1".
			configJsonObject.BriveriaPreloadItem = new BriveriaPluginItem[]
			{
				new BriveriaPluginItem
				{
					moduleName = "BriveriaPreload",
					dllPath = "..\\ModuleDll\\Preload\\BriveriaPreload.dll",
					supportNoService = "1",
					supportNonBRIVERIA = "1",
					supportBRIVERIA1000 = "1",
					supportBRIVERIA2018 = "1",
					supportMB = "1",
					supportS = "1",
					supportNUC = "1"
				}
			};
			configJsonObject.BriveriaCommonItem = new BriveriaPluginItem[]
			{
				new BriveriaPluginItem
				{
					moduleName = "BriveriaNoLogin",
					dllPath = "..\\ModuleDll\\NoLogin\\BriveriaNoLogin.dll",
					supportNoService = "1",
					supportNonBRIVERIA = "1",
					supportBRIVERIA1000 = "1",
					supportBRIVERIA2018 = "1",
					supportMB = "1",
					supportS = "1",
					supportNUC = "1"
				}
			};
			configJsonObject.BriveriaTutorialItem = new BriveriaPluginItem[]
			{
				new BriveriaPluginItem
				{
					moduleName = "BriveriaTutorial",
					dllPath = "..\\ModuleDll\\Tutorial\\BriveriaTutorial.dll",
					supportNoService = "1",
					supportNonBRIVERIA = "1",
					supportBRIVERIA1000 = "1",
					supportBRIVERIA2018 = "1",
					supportMB = "1",
					supportS = "1",
					supportNUC = "1"
				}
			};
			// All six arrays are assigned, so none of the fields is null on return.
			return configJsonObject;
		}

		public static string GetCurrentFolderPath()
		{
			// MainModule.FileName is the full path of the process's executable.
			string fileName = Process.GetCurrentProcess().MainModule.FileName;
			// Cuts at the last backslash and drops it, so "C:\App\bin\TaldeNo.exe" gives
			// "C:\App\bin".
			return fileName.Substring(0, fileName.LastIndexOf("\\"));
		}
	}

	/// <summary>
	/// The module table: the plugins of the three menu sections, then the preload, common and
	/// tutorial plugins.
	/// </summary>
	public class ConfigJsonObject
	{
		public BriveriaPluginItem[] HamburgerMenuIndex0Item;
		public BriveriaPluginItem[] HamburgerMenuIndex1Item;
		public BriveriaPluginItem[] HamburgerMenuIndex2Item;
		public BriveriaPluginItem[] BriveriaPreloadItem;
		public BriveriaPluginItem[] BriveriaCommonItem;
		public BriveriaPluginItem[] BriveriaTutorialItem;
	}

	/// <summary>
	/// One plugin DLL and, per device category, "1" where it is supported.
	/// </summary>
	public class BriveriaPluginItem
	{
		/// <summary>
		/// Module names are unique across the six groups and need not match the DLL file names;
		/// HWSettings, for example, points to BriveriaCustomization.dll.
		/// </summary>
		public string moduleName;
		/// <summary>
		/// Every path in the table is relative and starts with "..\ModuleDll\". Taken from
		/// "C:\App\bin", "..\ModuleDll\Home\BriveriaHome.dll" names
		/// "C:\App\ModuleDll\Home\BriveriaHome.dll".
		/// </summary>
		public string dllPath;
		/// <summary>
		/// The support flags are strings, not booleans, and the table fills each one with "1" or
		/// "0".
		/// </summary>
		public string supportNoService;
		public string supportNonBRIVERIA;
		public string supportBRIVERIA1000;
		public string supportBRIVERIA2018;
		public string supportMB;
		public string supportS;
		public string supportNUC;
	}
}
