// Stand-in for Unity's assets and components that the plug-in builds its seal from (UnityEngine.CoreModule,
// AudioModule, PhysicsModule, ImageConversionModule): meshes, materials, textures, sounds and colliders.
// Nothing is drawn; the speaker prints what it plays.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        public void RecalculateBounds()
        {
            Vector3 min = vertices.Length > 0 ? vertices[0] : Vector3.zero, max = min;
            foreach (Vector3 v in vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) / 2f, max - min);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Component
    {
        public Material sharedMaterial;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Unity gives null for a shader name it cannot find, but this always makes a new Shader.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            properties = new Dictionary<string, object>(source.properties);
        }

        public void SetColor(string property, Color value) => properties[property] = value;
        public void SetFloat(string property, float value) => properties[property] = value;
        public void SetTexture(string property, Texture2D value) => properties[property] = value;
        public Color GetColor(string property) => properties.TryGetValue(property, out object v) ? (Color)v : Color.black;
    }

    public enum TextureFormat { RGBA32 = 4 }

    public enum TextureWrapMode { Repeat }

    public class Texture2D : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;

        /// <summary>
        /// The format and the mip flag are ignored here, while Unity uses them to lay out the
        /// texture.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Takes the size from the PNG's header; false for data that is not a PNG.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            // Unity also loads JPG data and decodes the pixels, but this only reads the size from
            // a PNG header.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite : Object { }

    public class AudioClip : Object
    {
        private float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool SetData(float[] values, int offsetSamples)
        {
            Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public enum AudioRolloffMode { Logarithmic, Linear }

    public class AudioSource : Behaviour
    {
        public bool playOnAwake = true;
        public float spatialBlend, dopplerLevel = 1f, minDistance = 1f, maxDistance = 500f, volume = 1f, pitch = 1f;
        public AudioRolloffMode rolloffMode;
        public AudioMixerGroup outputAudioMixerGroup;

        private string Path => transform.parent == null ? name : transform.parent.name + "/" + name;

        // The speaker: one line a sound played.
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) =>
            Console.WriteLine($"[sound] {Path}: {clip?.name} volume {volume * volumeScale:0.00} pitch {pitch:0.00}");

        public void Stop() => Console.WriteLine($"[sound] {Path}: stopped");
    }

    public class Camera : Behaviour { }

    public class AnimationCurve
    {
        private readonly float value;
        private AnimationCurve(float value) { this.value = value; }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => new AnimationCurve(value);

        public float Evaluate(float time) => value;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>
        /// Collider types other than BoxCollider get an empty box at the object's position here, so
        /// they only overlap a trigger box that contains that point.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        // The world box around the turned and scaled box.
        public override Bounds bounds
        {
            get
            {
                Quaternion turn = transform.rotation;
                Vector3 half = Vector3.Scale(transform.lossyScale, size) / 2f;
                Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
                Vector3 extents = Abs(turn * Vector3.right) * Math.Abs(half.x) + Abs(turn * Vector3.up) * Math.Abs(half.y)
                    + Abs(turn * Vector3.forward) * Math.Abs(half.z);
                Vector3 middle = transform.position + turn * Vector3.Scale(transform.lossyScale, center);
                return new Bounds(middle, extents * 2f);
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
        }
    }
}
