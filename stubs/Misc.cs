// Stand-in for the rest of the engine (UnityEngine) the project calls: time, screen, log, touch
// input, device info, quitting, and blank audio, material, collider and text components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float timeSinceLevelLoad;
        public static int frameCount;
    }

    public static class Screen
    {
        public static int width = 1024;
        public static int height = 768;
    }

    // The engine's log goes to standard error, apart from what a program prints.
    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }

    public enum TouchPhase
    {
        Began, Moved, Stationary, Ended, Canceled
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    // The host sets the frame's touches, in pixels from the lower left corner.
    public static class Input
    {
        public static Touch[] touches = new Touch[0];
    }

    public static class SystemInfo
    {
        public static string deviceName = Environment.MachineName;
    }

    public static class Application
    {
        public static void Quit() { Host.Quit(); }
    }

    public class Material : Object
    {
    }

    // A blank placeholder for a sound.
    public class AudioClip : Object
    {
    }

    // Plays nothing: it keeps the volume and the clips it was asked to play.
    public class AudioSource : Component
    {
        public float volume = 1;
        public List<AudioClip> played = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip) { played.Add(clip); }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }
}
