/*
 * Loads the plugin: binds its settings to the BepInEx config file, applies every Harmony patch in
 * this assembly, and creates the narrator on an object that survives scene loads. The narrator
 * reads its settings through the static Instance and the read-only properties here, so Instance
 * and the config entries must be set before the narrator component is added, as Awake does. Each
 * property reads the current config value on every access.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Narrator;

[BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Set in Awake; null until BepInEx loads the plugin.
    /// </summary>
    private static Plugin _instance;
    public static Plugin Instance => _instance;

    ConfigEntry<bool> _cfgUseTTS;
    public bool UseTTS => _cfgUseTTS.Value;

    ConfigEntry<bool> _cfgKeepGeneratedFiles;
    
    public bool KeepGeneratedFiles => _cfgKeepGeneratedFiles.Value;

    ConfigEntry<string> _cfgTaskPrompt;
    public string TaskPrompt => _cfgTaskPrompt.Value;
    
    ConfigEntry<string> _cfgRoundNarrationPrompt;
    public string RoundNarrationPrompt => _cfgRoundNarrationPrompt.Value;

    ConfigEntry<string> _cfgElevenLabsAPIKey;
    public string ElevenLabsAPIKey => _cfgElevenLabsAPIKey.Value;
    
    ConfigEntry<string> _cfgElevenLabsVoiceID;
    public string VoiceID => _cfgElevenLabsVoiceID.Value;
    
    ConfigEntry<string> _cfgOpenAIAPIKey;
    public string OpenAIAPIKey => _cfgOpenAIAPIKey.Value;

    ConfigEntry<string> _cfgOpenAIURL;
    public string OpenAIURL => _cfgOpenAIURL.Value;

    ConfigEntry<string> _cfgElevenLabsURL;
    public string ElevenLabsURL => _cfgElevenLabsURL.Value;

    void Awake()
    {
        // Set first, because AddComponent below runs the narrator's Awake at once, and that reads
        // Instance and the config.
        _instance = this;
        
        SetupConfig();

        Logger.LogInfo($"Plugin {MyPluginInfo.PLUGIN_GUID} is loaded!");

        // Patches every class with Harmony attributes in this assembly: the death, point,
        // place-mode and winner hooks.
        new Harmony(MyPluginInfo.PLUGIN_GUID).PatchAll(Assembly.GetExecutingAssembly());
        
        Logger.LogInfo("Creating Narrator");
        GameObject obj = new GameObject();
        obj.AddComponent<Narrator>();
        obj.name = "_Narrator";
        // Keeps the narrator and its audio and caption components across scene changes.
        DontDestroyOnLoad(obj);

        if (obj)
        {
            Logger.LogMessage("Narrator created");
        }
    }

    private void SetupConfig()
    {
        // Bind creates the entry with its default when absent and otherwise reads the stored
        // value.
        _cfgUseTTS = Config.Bind("General",
            "UseTTS",
            false,
            "Allows you to enable TTS for the narrator.");
        
        _cfgKeepGeneratedFiles = Config.Bind("General",
            "KeepGeneratedFiles",
            false,
            "Keeps the generated files and reuses them when applicable.");
        
        _cfgTaskPrompt = Config.Bind("General",
            "TaskPrompt",
            "",
            "The prompt used to request tasks at the start of a round. Leave empty to use the built-in standard.");
        // Stored under the key DeathPrompt; an empty value keeps the built-in round narration
        // prompt.
        _cfgRoundNarrationPrompt = Config.Bind("General",
            "DeathPrompt",
            "",
            "The prompt used to request narration when a round ends. Leave empty to use the built-in standard.");
        // The placeholder default is sent unchanged as the key until the user edits it.
        _cfgElevenLabsAPIKey = Config.Bind("API",
            "ElevenLabsAPIKey",
            "change_this_to_your_key",
            "Your API key to access TTS, without this, no voices will be generated.\nCan be found at https://elevenlabs.io/, under Profile Settings.");
        _cfgElevenLabsVoiceID = Config.Bind("API",
            "ElevenLabsVoiceID",
            "pNInz6obpgDQGcFmaJgB",
            "The ID of the voice you want to use for narration.\nCan be found at https://elevenlabs.io/docs/voicelab/pre-made-voices or any custom voices you add to your account.\nIf changed, make sure the voice is actually available for your API key.");
        _cfgOpenAIAPIKey= Config.Bind("API",
            "OpenAIAPIKey",
            "change_this_to_your_key",
            "Your API key to access ChatGPT, without this, there will be no narration.\nCan be found at https://platform.openai.com/api-keys.");
        // The chat default is the full endpoint, while the speech default is only the host, to
        // which the narrator adds the path.
        _cfgOpenAIURL = Config.Bind("API",
            "OpenAIURL",
            "https://api.openai.com/v1/chat/completions",
            "The address of the chat completions service that writes the narration.");
        _cfgElevenLabsURL = Config.Bind("API",
            "ElevenLabsURL",
            "https://api.elevenlabs.io",
            "The address of the text-to-speech service that voices the narration.");
    }
}
