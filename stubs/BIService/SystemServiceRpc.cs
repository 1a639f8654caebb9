// Stand-in for the maker's system-service channel: the RPC object handed to plugins, and the
// loopback manager through which the service writes registry values for the app.
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace BIService
{
    public class SystemServiceRpc
    {
        public LoopbackManager CreateLoopbackManager()
        {
            return new LoopbackManager();
        }
    }

    public class LoopbackManager
    {
        /// <summary>
        /// path is a key under HKEY_LOCAL_MACHINE followed by the value name, e.g.
        /// "SOFTWARE\Vendor\App\isHello". Returns false when the write fails (e.g. without rights).
        /// </summary>
        public Task<bool> WriteRegistry_Generic(string path, object value, RegistryValueKind kind)
        {
            return Task.Run(() =>
            {
                try
                {
                    int split = path.LastIndexOf('\\');
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path.Substring(0, split)))
                    {
                        key.SetValue(path.Substring(split + 1), value, kind);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("BIService: write " + path + " failed: " + ex.Message);
                    return false;
                }
            });
        }
    }
}
