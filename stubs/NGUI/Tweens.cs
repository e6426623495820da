// Stand-in for NGUI tweens: TweenScale drives localScale; TweenColor and TweenAlpha drive the uGUI Graphic, CanvasGroup or SpriteRenderer on the object.
using UnityEngine;
using UnityEngine.UI;

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = from + (to - from) * factor; }

    /// <summary>
    /// A zero or negative duration does not apply the end scale at once as NGUI's Begin does; here
    /// the first Update jumps to it instead.
    /// </summary>
    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        var comp = Begin<TweenScale>(go, duration);
        comp.from = comp.value;
        comp.to = scale;
        return comp;
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;
    Color held = Color.white;

    public Color value
    {
        get
        {
            var g = GetComponent<Graphic>();
            var s = GetComponent<SpriteRenderer>();
            return g ? g.color : s ? s.color : held;
        }
        set
        {
            var g = GetComponent<Graphic>();
            var s = GetComponent<SpriteRenderer>();
            if (g) g.color = value;
            else if (s) s.color = value;
            held = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        var comp = Begin<TweenColor>(go, duration);
        comp.from = comp.value;
        comp.to = color;
        return comp;
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;
    float held = 1f;

    public float value
    {
        get
        {
            var c = GetComponent<CanvasGroup>();
            var g = GetComponent<Graphic>();
            var s = GetComponent<SpriteRenderer>();
            return c ? c.alpha : g ? g.color.a : s ? s.color.a : held;
        }
        set
        {
            var c = GetComponent<CanvasGroup>();
            var g = GetComponent<Graphic>();
            var s = GetComponent<SpriteRenderer>();
            if (c) c.alpha = value;
            else if (g) g.color = WithAlpha(g.color, value);
            else if (s) s.color = WithAlpha(s.color, value);
            held = value;
        }
    }

    static Color WithAlpha(Color c, float a)
    {
        c.a = a;
        return c;
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = from + (to - from) * factor; }
}
