// Stand-in for NGUI's tweens (global namespace): UITweener and TweenScale, TweenPosition, TweenAlpha, TweenColor,
// animating linearly over real (unscaled) time as NGUI does by default; Begin(go, duration, target) starts from the
// current value with style Once, which ends on the target and disables the tween.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    /// <summary>
    /// NGUI's Style also has Loop, which this stub lacks.
    /// </summary>
    public enum Style
    {
        Once,
        PingPong
    }

    public Style style = Style.Once;

    public float duration = 1f;

    private float mDuration;
    private float mAmountPerDelta = 1000f;
    private float mFactor;

    /// <summary>Change of the factor per second; negative while a PingPong goes back.</summary>
    private float amountPerDelta
    {
        get
        {
            if (this.mDuration != this.duration)
            {
                this.mDuration = this.duration;
                this.mAmountPerDelta = Mathf.Abs(this.duration > 0f ? 1f / this.duration : 1000f) * Mathf.Sign(this.mAmountPerDelta);
            }

            return this.mAmountPerDelta;
        }
    }

    private void Update()
    {
        // Always advances on unscaled time, linearly and with no delay; NGUI uses unscaled time
        // only while ignoreTimeScale is set, and it can add a start delay and an easing curve.
        this.mFactor += this.amountPerDelta * Time.unscaledDelta;
        if (this.style == Style.PingPong)
        {
            if (this.mFactor > 1f)
            {
                this.mFactor = 1f - (this.mFactor - Mathf.Floor(this.mFactor));
                this.mAmountPerDelta = -this.mAmountPerDelta;
            }
            else if (this.mFactor < 0f)
            {
                this.mFactor = -this.mFactor;
                this.mFactor -= Mathf.Floor(this.mFactor);
                this.mAmountPerDelta = -this.mAmountPerDelta;
            }
        }

        this.OnUpdate(Mathf.Clamp01(this.mFactor));
        // A finished Once tween is only disabled here; NGUI also calls its onFinished delegates at
        // this point, and this stub has none.
        if (this.style == Style.Once && (this.duration == 0f || this.mFactor > 1f || this.mFactor < 0f))
        {
            this.mFactor = Mathf.Clamp01(this.mFactor);
            this.enabled = false;
        }
    }

    protected abstract void OnUpdate(float factor);

    /// <summary>Gets or adds the tween, restarts it from the beginning over the duration, style Once, enabled.</summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        var tween = go.GetComponent<T>();
        if (tween == null)
        {
            tween = go.AddComponent<T>();
        }

        tween.duration = duration;
        tween.mFactor = 0f;
        tween.mAmountPerDelta = Mathf.Abs(tween.amountPerDelta);
        tween.style = Style.Once;
        tween.enabled = true;
        return tween;
    }

    /// <summary>A zero duration ends the tween at once.</summary>
    protected static T Finish<T>(T tween) where T : UITweener
    {
        if (tween.duration <= 0f)
        {
            tween.OnUpdate(1f);
            tween.enabled = false;
        }

        return tween;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;

    public Vector3 to = Vector3.one;

    public Vector3 value
    {
        get => this.transform.localScale;
        set => this.transform.localScale = value;
    }

    protected override void OnUpdate(float factor) => this.value = this.from * (1f - factor) + this.to * factor;

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        var tween = Begin<TweenScale>(go, duration);
        tween.from = tween.value;
        tween.to = scale;
        return Finish(tween);
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;

    public Vector3 to;

    public Vector3 value
    {
        get => this.transform.localPosition;
        set => this.transform.localPosition = value;
    }

    protected override void OnUpdate(float factor) => this.value = this.from * (1f - factor) + this.to * factor;

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        var tween = Begin<TweenPosition>(go, duration);
        tween.from = tween.value;
        tween.to = pos;
        return Finish(tween);
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;

    public float to = 1f;

    /// <summary>The alpha of the object's widget (1 when it has none).</summary>
    public float value
    {
        get
        {
            var widget = this.GetComponent<UIWidget>();
            return widget != null ? widget.alpha : 1f;
        }

        set
        {
            var widget = this.GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.alpha = value;
            }
        }
    }

    protected override void OnUpdate(float factor) => this.value = Mathf.Lerp(this.from, this.to, factor);

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        var tween = Begin<TweenAlpha>(go, duration);
        tween.from = tween.value;
        tween.to = alpha;
        return Finish(tween);
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;

    public Color to = Color.white;

    /// <summary>The colour of the object's widget (white when it has none).</summary>
    public Color value
    {
        get
        {
            var widget = this.GetComponent<UIWidget>();
            return widget != null ? widget.color : Color.white;
        }

        set
        {
            var widget = this.GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.color = value;
            }
        }
    }

    protected override void OnUpdate(float factor) => this.value = Color.Lerp(this.from, this.to, factor);

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        var tween = Begin<TweenColor>(go, duration);
        tween.from = tween.value;
        tween.to = color;
        return Finish(tween);
    }
}
