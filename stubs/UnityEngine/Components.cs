// Stand-in for the Unity engine's built-in components. Nothing is drawn or played: what a TextMesh
// or a UI Text shows is written to standard output, "[object] text", whenever it changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    /// <summary>What is written to standard output when its object comes into view.</summary>
    internal interface IShown
    {
        void Show();
    }

    public class Material
    {
        public Color color;
        /// <summary>
        /// The property name is ignored, so any property sets color; in Unity only the main color
        /// property is read back through color.
        /// </summary>
        public void SetColor(string property, Color value) { color = value; }
    }

    public class Renderer : Behaviour
    {
        private Material shared;
        public Material material { get { return shared ?? (shared = new Material()); } }
    }

    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public class Camera : Behaviour { }
    public class AudioListener : Behaviour { }
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    /// <summary>The text of a TextMesh or a UI Text: written out when it changes while in view.</summary>
    internal class ShownText
    {
        private string value;
        public string Get() { return value; }

        public void Set(Component owner, string text)
        {
            if (text == value) return;
            value = text;
            if (owner.gameObject.activeInHierarchy) Show(owner);
        }

        public void Show(Component owner) { if (!string.IsNullOrEmpty(value)) Console.WriteLine("[" + owner.name + "] " + value); }
    }

    public class TextMesh : Component, IShown
    {
        private readonly ShownText shown = new ShownText();
        public string text { get { return shown.Get(); } set { shown.Set(this, value); } }
        public void Show() { shown.Show(this); }
    }

    public class AnimationClip : Object
    {
        public float length = 1;
        public Vector3 averageSpeed;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal string clip;
        public float normalizedTime;
        public bool IsName(string name) { return clip == name; }
    }

    /// <summary>Plays one clip at a time; a clip's normalized time advances with game time.</summary>
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController = new RuntimeAnimatorController();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private string clip;
        private float startTime;

        /// <summary>
        /// The state name is matched against clip names further down, while Unity keeps state names
        /// and clip names apart.
        /// </summary>
        public void Play(string stateName) { clip = stateName; startTime = Time.time; }
        public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0; }
        public void SetFloat(string name, float value) { floats[name] = value; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimationClip played = runtimeAnimatorController.animationClips.FirstOrDefault(c => c.name == clip);
            float length = played != null ? played.length : 1;
            return new AnimatorStateInfo { clip = clip, normalizedTime = (Time.time - startTime) / length };
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public byte[] data;
    }

    /// <summary>Reads a file address, a plain path, or an http address on this machine's loopback.</summary>
    public class WWW : IDisposable
    {
        public readonly string url;
        public readonly string error;
        private readonly byte[] data;

        /// <summary>
        /// The read finishes inside the constructor, while Unity's WWW loads in the background and
        /// is polled through isDone; only files and loopback addresses can be read here.
        /// </summary>
        public WWW(string url)
        {
            this.url = url;
            try
            {
                Uri uri = new Uri(url, UriKind.RelativeOrAbsolute);
                if (!uri.IsAbsoluteUri || uri.IsFile) data = File.ReadAllBytes(uri.IsAbsoluteUri ? uri.LocalPath : url);
                else if (uri.IsLoopback) using (WebClient client = new WebClient()) data = client.DownloadData(uri);
                else error = "only files and loopback addresses can be read here: " + url;
            }
            catch (Exception e) { error = e.Message; }
            if (error != null) Debug.Log("WWW " + url + ": " + error);
        }

        public Texture2D texture { get { return new Texture2D { name = url, data = data ?? new byte[0] }; } }

        /// <summary>The bytes here are managed memory, so there is nothing to release.</summary>
        public void Dispose() { }
    }

    public static class Social
    {
        public static ISocialPlatform Active { get; set; }
        public static ILocalUser localUser { get { return Active.localUser; } }
    }

    namespace SocialPlatforms
    {
        public interface ILocalUser
        {
            void Authenticate(Action<bool> callback);
        }

        public interface ISocialPlatform
        {
            ILocalUser localUser { get; }
        }
    }

    namespace UI
    {
        public class Text : Behaviour, IShown
        {
            private readonly ShownText shown = new ShownText();
            public string text { get { return shown.Get(); } set { shown.Set(this, value); } }
            public void Show() { shown.Show(this); }
        }

        public class RawImage : Behaviour
        {
            private Texture shown;
            public Texture texture
            {
                get { return shown; }
                set
                {
                    shown = value;
                    Texture2D image = value as Texture2D;
                    // A null texture throws here on value.name, while Unity's RawImage accepts
                    // null.
                    Console.WriteLine("[" + name + "] image " + value.name + (image != null ? " (" + image.data.Length + " bytes)" : ""));
                }
            }
        }
    }
}
