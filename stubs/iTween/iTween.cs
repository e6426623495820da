// Stand-in for iTween (the game's modified copy, with PreparePath and Interp public): moves an object along a Catmull-Rom path over time, then sends oncomplete.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    Vector3[] points;
    float time, lookTime, elapsed;
    string onComplete;

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        for (var i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Stop(target);
        var path = args["path"];
        var tween = target.AddComponent<iTween>();
        tween.points = path is Transform[] ? PreparePath((Transform[])path)
            : PreparePath(path as Vector3[] ?? new[] { target.transform.position, (Vector3)args["position"] });
        tween.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween.lookTime = args.ContainsKey("looktime") ? Convert.ToSingle(args["looktime"]) : 0f;
        // Reads only path, position, time, looktime and oncomplete; iTween also honours keys such
        // as delay, easetype and orienttopath, which are ignored here.
        tween.onComplete = args["oncomplete"] as string;
    }

    public static void Stop(GameObject target)
    {
        foreach (var tween in target.GetComponents<iTween>())
        {
            tween.enabled = false;
            Destroy(tween);
        }
    }

    public static Vector3[] PreparePath(Transform[] path)
    {
        var points = new Vector3[path.Length];
        for (var i = 0; i < path.Length; i++) points[i] = path[i].position;
        return PreparePath(points);
    }

    public static Vector3[] PreparePath(Vector3[] path)
    {
        var pts = new Vector3[path.Length + 2];
        Array.Copy(path, 0, pts, 1, path.Length);
        var n = pts.Length;
        pts[0] = pts[1] + (pts[1] - pts[2]);
        pts[n - 1] = pts[n - 2] + (pts[n - 2] - pts[n - 3]);
        return pts;
    }

    public static Vector3 Interp(Vector3[] pts, float t)
    {
        var sections = pts.Length - 3;
        var cur = Mathf.Clamp(Mathf.FloorToInt(t * sections), 0, sections - 1);
        var u = t * sections - cur;
        Vector3 a = pts[cur], b = pts[cur + 1], c = pts[cur + 2], d = pts[cur + 3];
        return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (c - a) * u + 2f * b);
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        // Progress is linear in time; iTween shapes it by the ease type, easeOutExpo by default.
        var t = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
        var pos = Interp(points, t);
        var ahead = Interp(points, Mathf.Min(1f, t + 0.05f)) - pos;
        transform.position = pos;
        if (lookTime > 0f && ahead.sqrMagnitude > 1e-8f)
            transform.rotation = Quaternion.SlerpUnclamped(transform.rotation, Quaternion.LookRotation(ahead), Mathf.Clamp01(Time.deltaTime / lookTime));
        if (t < 1f) return;
        enabled = false;
        Destroy(this);
        if (!string.IsNullOrEmpty(onComplete)) gameObject.SendMessage(onComplete, SendMessageOptions.DontRequireReceiver);
    }
}
