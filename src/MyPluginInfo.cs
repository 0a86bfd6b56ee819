/*
 * Identity constants used when registering the plugin and naming its Harmony patcher.
 */
namespace Narrator
{
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "Narrator";
        public const string PLUGIN_NAME = "Narrator";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}
