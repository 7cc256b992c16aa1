// Stand-in for iTween: a tween sets its end value once its delay and time have passed in game time.
using System;
using System.Collections;
using UnityEngine;

public class iTween
{
    public enum EaseType
    {
        easeInOutQuad, spring
    }

    public enum LoopType
    {
        none, loop, pingPong
    }

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Finish(target, args, () => target.transform.position = (Vector3)args["position"]);
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Finish(target, args, () => target.transform.localScale = (Vector3)args["scale"]);
    }

    public static void RotateTo(GameObject target, Hashtable args)
    {
        Vector3 angles = target.transform.eulerAngles;
        Finish(target, args, () => target.transform.eulerAngles = new Vector3(angles.x, angles.y, Convert.ToSingle(args["z"])));
    }

    // There is no renderer to colour.
    public static void ColorTo(GameObject target, Hashtable args)
    {
    }

    /// <summary>
    /// This sets the end value in one jump after delay plus time and ignores easing and looping,
    /// unlike iTween, which animates the value along the way.
    /// </summary>
    static void Finish(GameObject target, Hashtable args, Action setEndValue)
    {
        float delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0;
        float time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1;
        Host.After(delay + time, () => { if (target) setEndValue(); });
    }
}
