/*
 * Shows narration captions as UI text on a screen-space overlay canvas parented under a camera.
 * SpawnText builds the text hidden, and Update rebuilds it whenever the attached camera is missing
 * or inactive and the game controller offers a UI camera. The narrator calls SetText with each
 * line and then DisableText with a delay; hides are timed with Invoke, and SetText cancels pending
 * ones so an old timer cannot cut a new line short.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Narrator;

public class Transcriber : MonoBehaviour
{
    private Text _text;
    public Text Text => _text;

    /// <summary>
    /// Fraction of screen height the caption sits below centre; 0.1 on a 1080-pixel screen puts it
    /// 108 pixels down.
    /// </summary>
    private float _offset = 0.1f;
    private Camera _attachedCamera;

    private GameObject _textHolderObject;
    
    private void Awake()
    {
        _attachedCamera = Camera.main;
        // Update respawns the text only for a missing or inactive camera, so a main camera (always
        // an active one) that is there now gets it here.
        if (_attachedCamera != null)
            SpawnText();
    }
    
    
    private void Update()
    {
        if (_attachedCamera == null || _attachedCamera.isActiveAndEnabled == false)
        {
            // With no lobby manager there is no game camera to attach to yet, so the check repeats
            // next frame.
            if (LobbyManager.instance == null)
                return;

            Camera targetCamera = LobbyManager.instance.CurrentGameController?.UICamera;
            if (targetCamera != null)
            {
                // The old canvas is destroyed first, so only one caption holder exists.
                if (_textHolderObject)
                {
                    Destroy(_textHolderObject);
                }
                _attachedCamera = targetCamera;
                SpawnText();
            }
        }
    }

    private void SpawnText()
    {
        _textHolderObject = new GameObject("_TranscriberTextHolder");
        var canvas = _textHolderObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 999;

        var canvasScaler = _textHolderObject.AddComponent<CanvasScaler>();
        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // Scales the UI from a 2560x1440 layout, so the full-size text box and size 72 keep their
        // proportion at other resolutions.
        canvasScaler.referenceResolution = new Vector2(2560, 1440);

        GameObject textObject = new GameObject("_TranscriberText");
        textObject.transform.parent = _textHolderObject.transform;

        _text = textObject.AddComponent<Text>();

        _text.text = "Yo wtf this actually worked";

        _text.alignment = TextAnchor.UpperCenter;

        var rectTransform = textObject.GetComponent<RectTransform>();

        rectTransform.sizeDelta = new Vector2(2560, 1440);
        rectTransform.position = new Vector3(Screen.width/2, Screen.height/2, 0);
        Logger.Log("Loading font");
        Font customFont = null;
        // Searches all loaded fonts, including ones not in the scene, for the game's named font;
        // if several match, the last one found is used.
        var fonts = Resources.FindObjectsOfTypeAll(typeof(Font));
        foreach (var font in fonts)
        {
            Logger.Log(font.name);
            var foundfont = (Font)font;
            if (foundfont.name == "KGBlankSpaceSolid_EditedOne")
            {
                Logger.Log($"Applied font {foundfont.name}");
                customFont = foundfont;
                _text.font = foundfont;
            }
        }

        if (customFont == null)
        {
            Logger.Log("Falling back to Arial font");
            _text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        }

        _text.fontSize = 72;
        _text.color = Color.white;

        Shadow shadow = textObject.AddComponent<Shadow>();
        shadow.effectDistance = new Vector2(5f, -5f);


        // Hidden until SetText shows it.
        _text.gameObject.SetActive(false);

        // As a child of the camera, the holder is destroyed along with the camera's object.
        _textHolderObject.transform.parent = _attachedCamera.transform;
        _text.transform.localPosition = new Vector3(0, -Screen.height * _offset, 0f);
    }

    public void SetText(string text, float timeUntilDisable = 0)
    {
        if (text == "" || text == null)
            return;
        
        if (_text)
        {
            _text.gameObject.SetActive(true);
            _text.text = text;
        }

        // An earlier timed hide would otherwise hide this new text.
        CancelInvoke();

        if (timeUntilDisable > 0)
        {
            Invoke("DisableText", timeUntilDisable);
        }
    }

    /// <summary>
    /// Schedules a hide without cancelling earlier ones, so the first timer to fire hides the text.
    /// </summary>
    public void DisableText(float timeUntilDisable)
    {
        Invoke("DisableText", timeUntilDisable);
    }

    public void DisableText()
    {
        if (_text)
            _text.gameObject.SetActive(false);
    }
}
