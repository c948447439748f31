// Stand-in for 2D Toolkit (Unikron's sprite plug-in, global namespace): a sprite is its name and colour, a text mesh
// its text and anchor, a sprite animator the clip it plays. Nothing is drawn.
using System;
using UnityEngine;

public class tk2dSpriteDefinition
{
    public string name;
}

public class tk2dBaseSprite : MonoBehaviour
{
    [SerializeField]
    private Color _color = Color.white;

    [SerializeField]
    private string _spriteName = "";

    private tk2dSpriteDefinition definition;

    public Color color
    {
        get => this._color;
        set => this._color = value;
    }

    public tk2dSpriteDefinition CurrentSprite
    {
        get
        {
            if (this.definition == null || this.definition.name != this._spriteName)
            {
                this.definition = new tk2dSpriteDefinition { name = this._spriteName };
            }

            return this.definition;
        }
    }

    public bool SetSprite(string spriteName)
    {
        this._spriteName = spriteName ?? "";
        return true;
    }
}

public class tk2dSprite : tk2dBaseSprite
{
}

[Serializable]
public class tk2dSpriteAnimationFrame
{
}

[Serializable]
public class tk2dSpriteAnimationClip
{
    public string name;

    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];

    public float fps = 30f;
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    public tk2dSpriteAnimationClip DefaultClip;

    private tk2dSpriteAnimationClip currentClip;

    public tk2dSpriteAnimationClip CurrentClip => this.currentClip;

    public bool Playing { get; private set; }

    public tk2dBaseSprite Sprite => this.GetComponent<tk2dBaseSprite>();

    /// <summary>Plays the last played clip again, or the default clip when none was played.</summary>
    public void Play()
    {
        this.currentClip = this.currentClip ?? this.DefaultClip;
        this.Playing = this.currentClip != null;
    }

    public void Stop() => this.Playing = false;
}

public class tk2dTextMesh : MonoBehaviour
{
    [SerializeField]
    private string _text = "";

    public TextAnchor anchor = TextAnchor.LowerLeft;

    public string text
    {
        get => this._text;
        set => this._text = value ?? "";
    }
}
