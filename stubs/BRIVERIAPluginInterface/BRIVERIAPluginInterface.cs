// Stand-in for the maker's plugin SDK (BRIVERIAPluginInterface.dll), which cannot be had: the
// delegates, constants and the plugin interface that SellaTra and its stand-in plugin use.
using System;
using Newtonsoft.Json.Linq;

namespace BRIVERIAPluginInterface
{
    /// <summary>
    /// Answers a data request: the id of the one that answers, and its JSON reply.
    /// </summary>
    public delegate void EventHandlerReceivePluginData(int senderID, JObject jsonObject);

    /// <summary>
    /// Answers a UI request: the id of the one that answers, and the UI it made.
    /// </summary>
    public delegate void EventHandlerReceivePluginUI(int senderID, object ui);

    /// <summary>
    /// What a UI that one plugin shows for another reports back when it is done.
    /// </summary>
    public delegate void EventHandlerReceivePluginUIResult(int senderID, JObject jsonResult);

    public delegate void EventHandlerUIThemeChange(int style, int theme);

    /// <summary>
    /// The host's ways in for a plugin: a data request, a UI request and the loading page.
    /// </summary>
    public delegate void EventHandlerRequestPluginData(int senderID, string receiverPath, JObject jsonRequest, EventHandlerReceivePluginData receiveEvent);

    public delegate void EventHandlerRequestPluginUI(int senderID, string receiverPath, JObject jsonRequest, EventHandlerReceivePluginUI receiveUIEvent, EventHandlerReceivePluginUIResult receiveUIResultEvent);

    public delegate void EventHandlerShowLoadingPage(int style, string loadingText);

    /// <summary>
    /// Sender ids that are not a plugin's.
    /// </summary>
    public static class EntryPointType
    {
        public const int None = 0;
    }

    public class BRIVERIAPluginInterface
    {
        public enum PluginUIStyle
        {
            GeneralUI
        }

        public enum PluginIconType
        {
            HamburgerMenu
        }
    }

    /// <summary>
    /// A plugin as the host sees it.
    /// </summary>
    public interface IASUSPlugin
    {
        /// <summary>
        /// The host gives each plugin its id, its communication path (made from GetPluginName) and
        /// its ways to the host before anything else is asked of it.
        /// </summary>
        void SetPluginHost(int pluginID, string communicationPath, EventHandlerRequestPluginData requestPluginData, EventHandlerRequestPluginUI requestPluginUI, EventHandlerShowLoadingPage showLoadingPage);

        int GetPluginID();

        /// <summary>
        /// The name the host puts in the plugin's communication path.
        /// </summary>
        string GetPluginName();

        string GetPluginDisplayName();

        JObject GetPluginIcon(int senderID, int theme);

        object GetPluginUI(int senderID, JObject jsonRequest, EventHandlerReceivePluginUIResult receiveUIResultEvent);

        JObject GetPluginData(int senderID, JObject jsonRequest);

        void SetPluginData(int senderID, JObject jsonRequest, object data = null);

        void Initial();

        void ReceivePluginDataCallback(int senderID, JObject jsonObject);

        void ReceiveLanguageChange(object sender, string languageCode);

        void ReceiveUIThemeChange(int style, int theme);
    }
}
