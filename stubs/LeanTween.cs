// Stand-in for the LeanTween library: tweens move their value linearly over their time, after their
// delay, then run their completion; play cycles the sprites of an Image at its frame rate.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType { easeOutBack, easeOutCirc, easeInCirc }

public class LTDescr
{
    internal Component target;
    internal Func<Vector3> get;
    internal Action<Vector3> set;
    internal Vector3 from, to;
    internal float time, delay, passed, frameRate;
    internal Sprite[] frames;
    internal Action done;
    bool begun;

    /// <summary>
    /// The ease is ignored, so every tween moves linearly. Real LeanTween shapes the motion with
    /// the named curve.
    /// </summary>
    public LTDescr setEase(LeanTweenType ease) => this;
    public LTDescr setDelay(float seconds) { delay = seconds; return this; }
    public LTDescr setOnComplete(Action action) { done = action; return this; }
    public LTDescr setFrameRate(float rate) { frameRate = rate; return this; }

    /// <summary>Moves the tween on; true when it has ended.</summary>
    internal bool Tick(float dt)
    {
        if (target == null) return true;
        if (delay > 0) { delay -= dt; return false; }
        passed += dt;
        if (frames != null)
        {
            target.GetComponent<Image>().sprite = frames[(int)(passed * frameRate) % frames.Length];
            return false;
        }
        if (!begun) { begun = true; from = get(); }
        set(Vector3.Lerp(from, to, passed / time));
        return passed >= time;
    }
}

public class LeanTween : MonoBehaviour
{
    static LeanTween host;
    readonly List<LTDescr> tweens = new List<LTDescr>();

    void Update()
    {
        foreach (LTDescr tween in tweens.ToList())
        {
            if (!tween.Tick(Time.deltaTime)) continue;
            tweens.Remove(tween);
            if (tween.target != null) tween.done?.Invoke();
        }
    }

    static LTDescr Add(LTDescr tween)
    {
        if (host == null)
        {
            GameObject o = new GameObject("~LeanTween");
            DontDestroyOnLoad(o);
            host = o.AddComponent<LeanTween>();
        }
        host.tweens.Add(tween);
        return tween;
    }

    public static LTDescr play(RectTransform rect, Sprite[] sprites) => Add(new LTDescr { target = rect, frames = sprites });

    public static LTDescr scale(RectTransform rect, Vector3 to, float time) =>
        Add(new LTDescr { target = rect, to = to, time = time, get = () => rect.localScale, set = v => rect.localScale = v });

    public static LTDescr alphaCanvas(CanvasGroup group, float to, float time) =>
        Add(new LTDescr { target = group, to = new Vector3(to, 0, 0), time = time, get = () => new Vector3(group.alpha, 0, 0), set = v => group.alpha = v.x });

    public static LTDescr moveX(RectTransform rect, float to, float time) =>
        Add(new LTDescr { target = rect, to = new Vector3(to, 0, 0), time = time, get = () => new Vector3(rect.localPosition.x, 0, 0),
            set = v => rect.localPosition = new Vector3(v.x, rect.localPosition.y, rect.localPosition.z) });

    public static LTDescr moveY(RectTransform rect, float to, float time) =>
        Add(new LTDescr { target = rect, to = new Vector3(0, to, 0), time = time, get = () => new Vector3(0, rect.localPosition.y, 0),
            set = v => rect.localPosition = new Vector3(rect.localPosition.x, v.y, rect.localPosition.z) });
}
