// Stand-in for the Unity engine's camera, renderer, sound, animation and UI components, and for
// its Android bridge. Nothing is drawn: a sound played or a clip started prints one line, for
// the speaker and the screen.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The screen looks straight down at the table: screen point (x, y) lies over world point
    /// (x, z = y).
    /// </summary>
    public class Camera : Behaviour
    {
        /// <summary>
        /// The active camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                GameObject o = GameObject.FindGameObjectWithTag("MainCamera");
                return o == null ? null : o.GetComponent<Camera>();
            }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(new Vector3(position.x, 1000f, position.y), Vector3.down);
        }
    }

    public class MeshRenderer : Component
    {
        public Rendering.ShadowCastingMode shadowCastingMode;
        public bool receiveShadows = true;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            Console.WriteLine("[sound] " + clip.name + " at volume " + volumeScale.ToString("0.00") + " on " + name);
        }
    }

    /// <summary>
    /// Plays animation clips by name.
    /// </summary>
    public class Animation : Behaviour
    {
        public void Play(string animation)
        {
            Console.WriteLine("[crowd] " + name + " plays " + animation);
        }

        /// <summary>
        /// Plays the clip once the one playing now has ended.
        /// </summary>
        public void PlayQueued(string animation)
        {
            Console.WriteLine("[crowd] " + name + " queues " + animation);
        }
    }

    /// <summary>
    /// Java objects of an Android device; there is none here, so every call throws.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new NotSupportedException("There is no Android device: " + className);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            throw new NotSupportedException("There is no Android device: " + methodName);
        }

        public T GetStatic<T>(string fieldName)
        {
            throw new NotSupportedException("There is no Android device: " + fieldName);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = string.Empty;
    }

    public class InputField : Behaviour
    {
        public string text = string.Empty;
    }
}
