// Stand-in for Unity's UI components; the frame loop shows every active Text on the screen.
namespace UnityEngine.UI;

public class Text : Behaviour
{
    public string text { get; set; } = "";
    public Font font { get; set; }
    public int fontSize { get; set; }
    public Color color { get; set; }
    public TextAnchor alignment { get; set; }
}

public class CanvasScaler : Behaviour
{
    public enum ScaleMode { ScaleWithScreenSize }

    public ScaleMode uiScaleMode { get; set; }
    public Vector2 referenceResolution { get; set; }
}

public class Shadow : Behaviour
{
    public Vector2 effectDistance { get; set; }
}
