/*
 * Drives the narration: it asks the OpenAI chat completions service for text, optionally voices it
 * through ElevenLabs text-to-speech, and queues text with its clip for timed playback and
 * captions. One instance lives on a persistent object, and a duplicate destroys itself in Awake.
 * Text comes from GenerateRandomTask (a round task) or DescribeRoundEvents (the historian's
 * records); with voice on, DoRequest fetches or reuses an MP3 under the game's data folder and
 * LoadAudioClip queues it, otherwise the text is queued with no clip. Update takes one queue entry
 * whenever the delay left by the previous one runs out and hands its text to the Transcriber.
 */
#pragma warning disable CS1998
#pragma warning disable CS4014

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Narrator;

public class Narrator : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake only; later instances destroy themselves, so Instance stays the first
    /// one.
    /// </summary>
    private static Narrator _instance;

    /// <summary>
    /// Instance of the narrator
    /// </summary>
    public static Narrator Instance => _instance;


    private AudioSource _audioSource = null;
    /// <summary>
    /// Used as the system message whenever AskChatGPT gets an empty system prompt; LoadConfigs may
    /// replace it.
    /// </summary>
    private string _defaultSystemPrompt =
        "You are a narrator for a game of Ultimate Chicken Horse." +
        "You give the players a task each round, which they must strive to complete." +
        "This task should be simple, short, straightforward and achievable. But most importantly, it must be funny and spark joy." +
        "When creating a task, keep these rules in mind:" +
        "1. Be short and concise." +
        "2. Keep it achievable." +
        "3. Avoid requiring specific blocks or items." +
        "4. Encourage player interaction and collaboration." +
        "5. Use nonsensical tasks rarely." +
        "6. Do not wish the players good luck." +
        "7. Do not mention high fives or dancing floors." +
        "Always address the players as 'you', as if you're speaking to them directly." +
        "Most importantly, keep your responses extremely short and to the point, within 20 words.";
    
    /// <summary>
    /// System message for DescribeRoundEvents, whose user message is the historian's records.
    /// </summary>
    private string _defaultRoundEventsNarrationPrompt =
        "In a game of Ultimate Chicken Horse, a round just ended." +
        "We need you to creatively describe the events of the previous rounds. You will be given the records of what happened, and are free to interpret why and how they did." +
        "Be dramatic and creative, but most extremely short and to the point." +
        "Your sentences should be short and funny. Make sure to mention what happened and who was involved" +
        "When multiple people are involved" +
        "in the same event, mention them all in the same sentence." +
        "Do not mention 'Ultimate Chicken Horse'";

    private string _apiUrl = "https://api.elevenlabs.io";
    private string _voiceId = "pNInz6obpgDQGcFmaJgB";
    /// <summary>
    /// Sent as the optimize_streaming_latency query value on each speech request.
    /// </summary>
    public int LatencyOptimization = 0;

    /// <summary>
    /// First-in, first-out queue: producers append at the end and PlayNextClipAndSetText takes
    /// index 0.
    /// </summary>
    private List<NarratedText> _narratedTextList = new();

    /// <summary>
    /// Field names match the JSON keys of the speech request body, since Json.NET serializes them
    /// as written.
    /// </summary>
    [Serializable]
    public class TextToSpeechRequest
    {
        public string text;

        public string model_id;
        // Optional
        public VoiceSettings voice_settings;
    }

    [Serializable]
    public class VoiceSettings
    {
        public int stability;
        public int similarity_boost;
        public float style;
        public bool use_speaker_boost;
    }


    /// <summary>
    /// Seconds left before the next queue entry may play; starting at 10 holds off the first
    /// narration for ten seconds after load.
    /// </summary>
    private float _clipDelay = 10f;
    /// <summary>
    /// Gap in seconds added after each clip's length before the next entry plays.
    /// </summary>
    private float _defaultDelay = 3f;

    private string _audioFolder = "GeneratedAudio";
    /// <summary>
    /// Fallback file name that LoadAudioClip uses when it is given an empty name.
    /// </summary>
    private string _fileName = "GeneratedAudio.mp3";

    private bool _keepGeneratedFiles = true;

    private string _openAIApiKey;
    private string _openAIBaseUrl = "https://api.openai.com/v1/chat/completions";

    private string _elevenLabsApiKey;

    /// <summary>
    /// Overwritten by LoadConfigs in Awake; when false, narrations are queued as text with no clip.
    /// </summary>
    public bool _isVoiceOn = true;

    private Historian _deathTracker = new();
    private Transcriber _transcriber;

    /// <summary>
    /// Shapes just enough of the completion JSON to reach choices[0].message.content; Json.NET
    /// matches these property names case-insensitively when reading.
    /// </summary>
    private class ChatGPTResponse
    {
        public Choice[] Choices { get; set; }
    }

    private class Choice
    {
        public Message Message { get; set; }
    }

    private class Message
    {
        public string Content { get; set; }
    }

    /// <summary>
    /// One queue entry; clip is null for text-only narration.
    /// </summary>
    private struct NarratedText
    {
        public string text;
        public AudioClip clip;
    }

    public void AddNarratedText(string text, AudioClip clip)
    {
        NarratedText narratedText;
        narratedText.text = text;
        narratedText.clip = clip;
        _narratedTextList.Add(narratedText);
    }

    private void Awake()
    {
        // A second copy destroys its own object and returns before touching the shared instance.
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        // To hold generated narrations
        string generationFolder = Path.Combine(Application.dataPath, _audioFolder);
        // CreateDirectory does nothing when the folder already exists.
        var directory = Directory.CreateDirectory(generationFolder);
        if (!directory.Exists)
            Logger.Log("Created a folder to hold generated audio");
        else
            Logger.Log("Audio folder exists");
        
        _instance = this;
        _audioSource = gameObject.AddComponent<AudioSource>();
        gameObject.AddComponent<AudioListener>();
        _transcriber = gameObject.AddComponent<Transcriber>();

        // Reads Plugin.Instance, which Plugin.Awake sets before it adds this component.
        LoadConfigs();
        
        Logger.Log("Narrator created");
    }

    private void GetAllResources()
    {
        var objs = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
        foreach (var obj in objs)
        {
            Logger.Log(obj.name);
        }
    }
    
    /// <summary>
    /// Deletes the whole audio folder on quit unless the config keeps files; a failure is logged,
    /// not thrown.
    /// </summary>
    private void Application_quitting()
    {
        if (!_keepGeneratedFiles)
        {
            try
            {
                Logger.Log("Removing generated files");
                Directory.Delete(Path.Combine( Application.dataPath, _audioFolder), true);
            }
            catch (Exception ex)
            {
                Logger.Log($"Failed to delete generated files: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Subscribed here and removed in OnDisable, so a disabled or destroyed narrator no longer
    /// deletes files on quit.
    /// </summary>
    private void OnEnable()
    {
        // If the game is closed or exited, we need to remove our generated audio files
        Application.quitting += Application_quitting;
    }

    void OnDisable()
    {
        Application.quitting -= Application_quitting;
    }

    /// <summary>
    /// Copies the plugin settings over the field defaults; a non-empty custom prompt is prefixed
    /// with a fixed narrator preamble, and an empty one keeps the built-in prompt.
    /// </summary>
    private void LoadConfigs()
    {
        Plugin plugin = Plugin.Instance;
        _elevenLabsApiKey = plugin.ElevenLabsAPIKey;
        _voiceId = plugin.VoiceID;
        _isVoiceOn = plugin.UseTTS;
        _openAIApiKey = plugin.OpenAIAPIKey;
        _openAIBaseUrl = plugin.OpenAIURL;
        _apiUrl = plugin.ElevenLabsURL;

        _keepGeneratedFiles = plugin.KeepGeneratedFiles;
        if (plugin.TaskPrompt != "")
            _defaultSystemPrompt =
                "In a game of Ultimate Chicken Horse, you are a narrator. Remember to keep your responses extremely short. " +
                plugin.TaskPrompt;

        if (plugin.RoundNarrationPrompt != "")
            _defaultRoundEventsNarrationPrompt =
                "In a game of Ultimate Chicken Horse, you are a narrator. Remember to keep your responses extremely short. " +
                plugin.RoundNarrationPrompt;
    }

    void Update()
    {
        // One entry plays per spent delay; with an empty queue and a spent delay nothing changes,
        // so a newly queued entry plays on the next frame.
        if (_narratedTextList.Count != 0 && _clipDelay <= 0f)
        {
            PlayNextClipAndSetText();
        }
        else if (_clipDelay > 0f)
        {
            _clipDelay -= Time.deltaTime;
        }

        if (Input.GetKeyDown(KeyCode.I))
        {
            GenerateRandomTask();
        }

        if (Input.GetKeyDown(KeyCode.L))
        {
            Logger.Log("Generating audio");
            GenerateAudio("Testing testing");
        }

        if (Input.GetKeyDown(KeyCode.P))
        {
            Logger.Log("Removing generated files");
            string generationFolder = Path.Combine(Application.dataPath, _audioFolder);
            if (Directory.Exists(generationFolder))
                Directory.Delete(generationFolder, true);
        }
    }

    private void PlayNextClipAndSetText()
    {
        Logger.Log("Playing clip");
        
        NarratedText narratedText = _narratedTextList[0];
        // Text-only entries get 7 seconds; a clip's own length replaces that, so a 4 s clip delays
        // the next entry 7 s and hides its caption after 6 s.
        float clipLength = 7f;
        if (narratedText.clip != null)
        {
            clipLength = narratedText.clip.length;
            _audioSource.PlayOneShot(narratedText.clip);
        }
        
        _clipDelay = clipLength + _defaultDelay;
        if (narratedText.text != null && narratedText.text != "" && _transcriber)
        {
            _transcriber.SetText(narratedText.text);
            _transcriber.DisableText(clipLength + 2);
        }

        _narratedTextList.RemoveAt(0);
    }

    /// <summary>
    /// An empty systemPrompt makes AskChatGPT fall back to the task prompt.
    /// </summary>
    private async Task<string> PromptToText(string prompt, string systemPrompt = "")
    {
        return await AskChatGPT(prompt, systemPrompt);
    }

    /// <summary>
    /// async void, so callers continue at once and cannot observe completion; an empty prompt sends
    /// a fixed task question.
    /// </summary>
    public async void GenerateRandomTask(string prompt = "")
    {
        string task = await PromptToText(prompt == "" ? "What is our task?" : prompt);
        if (_isVoiceOn)
            await GenerateAudio(task);
        else
            AddNarratedText(task, null);
    }

    /// <summary>
    /// Draws 0 to 99, so 50 assigns a task half the time, 0 never and 100 or more always; true only
    /// means a request was started.
    /// </summary>
    public async Task<bool> GenerateRandomTask(int chancePercentage, string prompt = "")
    {
        Logger.Log("Checking if a task will be assigned");
        if (UnityEngine.Random.Range(0, 100) < chancePercentage)
        {
            Logger.Log("Task generating");
            GenerateRandomTask(prompt);
            return true;
        }

        Logger.Log("No task generated");
        return false;
    }

    public async void DescribeRoundEvents(string prompt = "")
    {
        // Reading the events also clears them, so a second call narrates nothing new; an empty
        // result, as when both lists were empty, skips the request.
        string events = Historian.GetAndResetEvents();
        if (Util_String.NullOrEmpty(events))
            return;
        string narration = await PromptToText(events, prompt == "" ? _defaultRoundEventsNarrationPrompt : prompt);
        if (_isVoiceOn)
            await GenerateAudio(narration);
        else
            AddNarratedText(narration, null);
    }

    private void PlayAudioOneShot(AudioClip clip)
    {
        _audioSource.PlayOneShot(clip);
    }

    /// <summary>
    /// Starts DoRequest as a coroutine and returns true at once, before any audio exists; false
    /// comes only without an audio source, and with useElevenLabs false nothing is produced.
    /// </summary>
    public async Task<bool> GenerateAudio(string text, bool useElevenLabs = true)
    {
        if (!_audioSource)
            return false;

        if (useElevenLabs)
        {
            Logger.Log("Generating via ElevenLabs");
            StartCoroutine(DoRequest(text));
        }

        return true;
    }

    /// <summary>
    /// Caches by file name: a file already on disk skips the web request and goes straight to
    /// loading, so a repeated line costs one request; otherwise the MP3 is fetched, saved and then
    /// loaded back from disk.
    /// </summary>
    private IEnumerator DoRequest(string message)
    {
        if (_audioSource != null)
        {
            var fileName = SetupFileName(message);
            string filePath = Path.Combine(_audioFolder, fileName);
            filePath = Path.Combine(Application.dataPath, filePath);
            
            if (!File.Exists(filePath))
            {
                Logger.Log("Requesting voice");
                TextToSpeechRequest postData = new TextToSpeechRequest()
                {
                    text = message,
                    model_id = "eleven_monolingual_v1"
                };
                VoiceSettings voiceSetting = new VoiceSettings()
                {
                    stability = 0,
                    similarity_boost = 0,
                    style = 0.5f,
                    use_speaker_boost = true
                };
                postData.voice_settings = voiceSetting;
                string json = JsonConvert.SerializeObject(postData);
                UploadHandlerRaw uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));

                // Gives "{base}/v1/text-to-speech/{voice}?optimize_streaming_latency=0" with the
                // default latency setting.
                string url = $"{_apiUrl}/v1/text-to-speech/{_voiceId}?optimize_streaming_latency={LatencyOptimization}";

                UnityWebRequest request = UnityWebRequest.Post(url, json);
                DownloadHandlerAudioClip downloadHandler = new DownloadHandlerAudioClip(url, AudioType.MPEG);

                // The raw UTF-8 handler replaces whatever Post set up, so the body goes out as the
                // JSON bytes.
                request.uploadHandler = uploadHandler;
                request.downloadHandler = downloadHandler;

                request.SetRequestHeader("Content-Type", "application/json");
                request.SetRequestHeader("xi-api-key", _elevenLabsApiKey);
                request.SetRequestHeader("Accept", "audio/mpeg");

                yield return request.SendWebRequest();

                Logger.Log("Web request received", null, ConsoleColor.DarkRed);

                // On failure the coroutine ends without queuing anything, so that narration is
                // dropped.
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Error downloading audio: " + request.error);
                    request.Dispose();
                    yield break;
                }

                AudioClip audioClip = downloadHandler.audioClip;
                byte[] audioData = downloadHandler.data;

                SaveAudioToFile(audioData, fileName);
                request.Dispose();
            }

            StartCoroutine(LoadAudioClip(fileName, message));
        }
    }
    
    /// <summary>
    /// Errors are logged, not thrown; the load that follows then logs the missing file.
    /// </summary>
    void SaveAudioToFile(byte[] audioData, string fileName)
    {
        try
        {
            string filePathAndFolder = Path.Combine(_audioFolder, fileName);
            string filePath = Path.Combine(Application.dataPath, filePathAndFolder);

            // The folder is gone after the delete key, until the next start.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllBytes(filePath, audioData);
            Debug.Log("Audio saved to: " + filePath);
        }
        catch (Exception e)
        {
            Debug.LogError("Error saving audio: " + e.Message);
        }
    }

    /// <summary>
    /// Loads the MP3 from disk through a web request on the file path and queues it with its text;
    /// a failure only logs, so nothing is queued.
    /// </summary>
    IEnumerator LoadAudioClip(string name = "", string text = "")
    {
        if (name == "")
            name = _fileName;
        string folderAndFile = Path.Combine(_audioFolder, name);
        string filePath = Path.Combine(Application.dataPath, folderAndFile);
        
        Logger.Log("Getting file at path " + filePath);
        using (var web = UnityWebRequestMultimedia.GetAudioClip(filePath, AudioType.MPEG))
        {
            yield return web.SendWebRequest();

            if (web.result == UnityWebRequest.Result.Success)
            {
                AudioClip clip = DownloadHandlerAudioClip.GetContent(web);
                if (clip != null)
                {
                    Logger.Log("Loaded audio clip");
                    clip.name = name;
                    AddNarratedText(text, clip);
                }
                else
                {
                    Logger.Log("Audio clip is null");
                }
            }
            else
            {
                Logger.Log("Could not find file: " + web.error);
            }
        }
    }

    public static string RemoveWhiteSpace(string message)
    {
        // For example "Hi there" becomes "Hithere".
        return new string(message.Where(c => !Char.IsWhiteSpace(c)).ToArray());
    }

    public static string ShortenSentence(string message, int maxCharacters = 50)
    {
        // Returns at most maxCharacters from the start; shorter input comes back whole.
        return message.Substring(0, Math.Min(message.Length, maxCharacters));
    }

    /// <summary>
    /// The name uses up to 50 non-whitespace characters that a file name may hold, so different
    /// lines that share the same first 50 such characters map to the same cached file.
    /// </summary>
    public static string SetupFileName(string message)
    {
        // Splitting on invalid characters and joining the pieces drops them: "Jump a/b now"
        // becomes "Jumpa/bnow", then "Jumpabnow.mp3".
        string name = string.Concat(RemoveWhiteSpace(message).Split(Path.GetInvalidFileNameChars()));
        return $"{ShortenSentence(name, 50)}.mp3";
    }

    /// <summary>
    /// Posts the model, system and user messages and returns the first choice's content; a
    /// non-success status returns "Error: " plus the status code as the text, and a null parse
    /// result gives "No response".
    /// </summary>
    public async Task<string> AskChatGPT(string prompt, string systemPrompt = "")
    {
        using (HttpClient httpClient = new HttpClient())
        {
            httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {_openAIApiKey}");

            var requestBody = new
            {
                model = "gpt-3.5-turbo",
                messages = new[]
                {
                    new { role = "system", content = systemPrompt == "" ? _defaultSystemPrompt : systemPrompt },
                    new { role = "user", content = prompt }
                }
            };

            string json = JsonConvert.SerializeObject(requestBody);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await httpClient.PostAsync(_openAIBaseUrl, content);

            if (response.IsSuccessStatusCode)
            {
                string responseString = await response.Content.ReadAsStringAsync();
                ChatGPTResponse result = JsonConvert.DeserializeObject<ChatGPTResponse>(responseString);
                Logger.Log(result?.Choices[0].Message.Content ?? "No response");
                return result?.Choices[0].Message.Content ?? "No response";
            }
            else
            {
                return $"Error: {response.StatusCode}";
            }
        }
    }
}
