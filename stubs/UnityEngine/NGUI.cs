// Stand-in for NGUI (Tasharen's UI plug-in, global namespace): widgets as data (colour, depth, pivot, size, text,
// sprite, texture), UIToggle, UIRoot, UICamera's current touch, UIEventListener and NGUITools (SetActive as NGUI does
// it, AddChild, PlaySound reported through Host.Report). Nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    [SerializeField]
    private Color mColor = Color.white;

    [SerializeField]
    private Pivot mPivot = Pivot.Center;

    [SerializeField]
    private int mWidth = 100;

    [SerializeField]
    private int mHeight = 100;

    [SerializeField]
    private int mDepth;

    public Color color
    {
        get => this.mColor;
        set => this.mColor = value;
    }

    public float alpha
    {
        get => this.mColor.a;
        set => this.mColor.a = value;
    }

    public Pivot pivot
    {
        get => this.mPivot;
        set => this.mPivot = value;
    }

    public int depth
    {
        get => this.mDepth;
        set => this.mDepth = value;
    }

    public int width
    {
        get => this.mWidth;
        set => this.mWidth = value;
    }

    public int height
    {
        get => this.mHeight;
        set => this.mHeight = value;
    }

    public void SetDimensions(int w, int h)
    {
        this.mWidth = w;
        this.mHeight = h;
    }
}

public class UILabel : UIWidget
{
    [SerializeField]
    private string mText = "";

    public Color effectColor = Color.black;

    public string text
    {
        get => this.mText;
        set => this.mText = value ?? "";
    }
}

public class UIBasicSprite : UIWidget
{
    public enum Type
    {
        Simple,
        Sliced,
        Tiled,
        Filled,
        Advanced
    }

    [SerializeField]
    private Type mType = Type.Simple;

    [SerializeField]
    private float mFillAmount = 1f;

    public Type type
    {
        get => this.mType;
        set => this.mType = value;
    }

    public float fillAmount
    {
        get => this.mFillAmount;
        set => this.mFillAmount = Mathf.Clamp01(value);
    }
}

public class UISprite : UIBasicSprite
{
    public string spriteName;
}

public class UITexture : UIBasicSprite
{
    [SerializeField]
    private Texture mTexture;

    public Material material;

    public Rect uvRect = new Rect(0f, 0f, 1f, 1f);

    /// <summary>The texture set, else the material's.</summary>
    public Texture mainTexture
    {
        get => this.mTexture != null ? this.mTexture : this.material?.mainTexture;
        set => this.mTexture = value;
    }
}

public class UIToggle : MonoBehaviour
{
    [SerializeField]
    private bool mValue;

    public bool value
    {
        get => this.mValue;
        set => this.mValue = value;
    }

    private void OnClick()
    {
        if (this.enabled)
        {
            this.mValue = !this.mValue;
        }
    }
}

public class UIRoot : MonoBehaviour
{
    /// <summary>Height of the screen in UI units (the player sets it).</summary>
    public int activeHeight = 720;
}

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
    }

    /// <summary>Set by the player while it dispatches a touch.</summary>
    public static Camera currentCamera;

    /// <summary>Set by the player while it dispatches a touch.</summary>
    public static MouseOrTouch currentTouch = new MouseOrTouch();
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    public static UIEventListener Get(GameObject go)
    {
        var listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }

    private void OnClick() => this.onClick?.Invoke(this.gameObject);
}

public static class NGUITools
{
    public static float soundVolume { get; set; } = 1f;

    public static void PlaySound(AudioClip clip) => PlaySound(clip, 1f, 1f);

    public static void PlaySound(AudioClip clip, float volume) => PlaySound(clip, volume, 1f);

    /// <summary>Reports "sound &lt;clip&gt;" unless the clip is missing or the volume (times soundVolume) is 0.01 or less.</summary>
    public static void PlaySound(AudioClip clip, float volume, float pitch)
    {
        volume *= soundVolume;
        if (clip != null && volume > 0.01f)
        {
            Host.Report("sound " + clip.name);
        }
    }

    /// <summary>
    /// Activates the object and, when none of its children is active, its children too (recursively: NGUI's bridge
    /// between Unity 3.5 and 4 active states); deactivates the object alone.
    /// </summary>
    public static void SetActive(GameObject go, bool state)
    {
        if (!go)
        {
            return;
        }

        if (state)
        {
            Activate(go.transform);
        }
        else
        {
            go.SetActive(false);
        }
    }

    private static void Activate(Transform t)
    {
        t.gameObject.SetActive(true);

        for (int i = 0, count = t.childCount; i < count; i++)
        {
            if (t.GetChild(i).gameObject.activeSelf)
            {
                return;
            }
        }

        for (int i = 0, count = t.childCount; i < count; i++)
        {
            Activate(t.GetChild(i));
        }
    }

    /// <summary>Instantiates the prefab under the parent: local position zero, no rotation, scale one, the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        var go = (GameObject)Object.Instantiate(prefab);
        if (go != null && parent != null)
        {
            var t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }

        return go;
    }
}
