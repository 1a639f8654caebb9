/* Stand-in for the maker's native SellaTraETWLib.dll, which cannot be had: the trace output
   LogManager writes to and the board checks DeviceManager asks. */
#include <windows.h>
#include <stdbool.h>
#include <string.h>

__declspec(dllexport) void __stdcall TraceLoggerWriteA(const char *message)
{
    OutputDebugStringA(message);
}

/* Windows keeps the firmware's product strings here; an empty string if it has none. */
static void GetSystemProductName(char *name, DWORD size)
{
    if (RegGetValueA(HKEY_LOCAL_MACHINE, "HARDWARE\\DESCRIPTION\\System\\BIOS", "SystemProductName",
                     RRF_RT_REG_SZ, NULL, name, &size) != ERROR_SUCCESS)
    {
        name[0] = '\0';
    }
}

/* A desktop on a retail board keeps the board maker's unset placeholder as its product name. */
__declspec(dllexport) bool __cdecl IsMotherboardProduct(void)
{
    char name[256];
    GetSystemProductName(name, sizeof(name));
    return strcmp(name, "System Product Name") == 0;
}

__declspec(dllexport) bool __cdecl IsNUCProduct(void)
{
    char name[256];
    GetSystemProductName(name, sizeof(name));
    return strstr(name, "NUC") != NULL;
}
