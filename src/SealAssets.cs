/*
 * Loads everything the seal needs from resources embedded in the assembly and keeps it in static
 * collections for the prefab builder: a part list parsed from a custom binary model, one skin
 * texture, and audio clips keyed by file name. Load must run once before anything reads Parts,
 * SkinTexture or Clip. It sends each resource, by its name suffix, to the model parser, the
 * texture loader or the WAV decoder. Materials are not made at load time; GetMaterial creates them
 * lazily, one per part type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace EvilSealMF
{
    static class SealAssets
    {
        /// <summary>
        /// These ids index the materials cache and are the cases matched by the switch in
        /// GetMaterial.
        /// </summary>
        internal const int MatSkin = 0, MatEye = 1, MatWhite = 2, MatNose = 3,
                           MatCheek = 4, MatMouth = 5, MatTongue = 6;

        /// <summary>
        /// One node of the model. Parent is an index into Parts and is negative for a root part.
        /// Mesh stays null when the part has no vertices.
        /// </summary>
        internal class Part
        {
            public string Name = "";
            public int Parent;
            public int Material;
            public Vector3 Position;
            public Mesh Mesh;
        }

        /// <summary>
        /// LoadModel appends to this list and nothing clears it, so a second call to Load would
        /// duplicate every part.
        /// </summary>
        internal static readonly List<Part> Parts = new List<Part>();
        internal static Texture2D SkinTexture = null;
        internal static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();

        private static Material[] materials = new Material[7];

        internal static readonly string[] Phrases =
        {
            "Play Trickal Now",
            "Say Hi to Larry",
            "Don't forget Geno Pulsating Rod",
            "Time for Runey",
            "ESL moment? English Seal Language?",
            "Lemme see ya!",
            "I ate Speaki, she is my tummy",
            "BITCH IM GAMING RUNEY!!!",
            "GiggaDiddyFreak",
            "MYYYYYYY",
            "evilJoySeal",
            "I use Ubuntu",
            "Got some Vape, bitch?",
            "I feel freaky"
        };

        /// <summary>
        /// The dictionary is indexed directly, so a name with no matching .wav resource throws
        /// KeyNotFoundException.
        /// </summary>
        internal static AudioClip Clip(string name) => Clips[name];

        internal static void Load()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            foreach (string resource in assembly.GetManifestResourceNames())
            {
                byte[] data;
                // Reads the whole resource into memory, looping because Stream.Read may return
                // fewer bytes than requested.
                using (Stream stream = assembly.GetManifestResourceStream(resource))
                {
                    data = new byte[stream.Length];
                    int read = 0;
                    while (read < data.Length)
                        read += stream.Read(data, read, data.Length - read);
                }

                // Names are matched by ordinal suffix. A resource that matches none of the three
                // suffixes is read and then ignored.
                if (resource.EndsWith("seal.bin", StringComparison.Ordinal))
                    LoadModel(data);
                else if (resource.EndsWith("seal_skin.png", StringComparison.Ordinal))
                {
                    // LoadImage resizes the texture to the PNG's own dimensions, so the 2 by 2
                    // size lasts only until then.
                    Texture2D skin = new Texture2D(2, 2, TextureFormat.RGBA32, true)
                    {
                        name = "EvilSealSkin",
                        wrapMode = TextureWrapMode.Repeat
                    };
                    SkinTexture = skin;
                    skin.LoadImage(data);
                    UnityEngine.Object.DontDestroyOnLoad(skin);
                }
                else if (resource.EndsWith(".wav", StringComparison.Ordinal))
                {
                    // Manifest names use dots as separators, so the piece before the extension is
                    // the file name. For example, a resource named Assets.Sounds.squeak3.wav is
                    // stored under squeak3, and a later resource with the same file name replaces
                    // the earlier clip.
                    string[] pieces = resource.Split('.');
                    string name = pieces[pieces.Length - 2];
                    AudioClip clip = WavToClip(name, data);
                    UnityEngine.Object.DontDestroyOnLoad(clip);
                    Clips[name] = clip;
                }
            }

            // Only the model and texture are checked here. A missing sound shows up later as a
            // KeyNotFoundException from Clip.
            if (Parts.Count == 0 || SkinTexture == null)
                throw new InvalidOperationException("Embedded seal model or texture is missing.");
        }

        /// <summary>
        /// The format is little-endian, as BinaryReader reads it. It starts with a 5-byte ASCII tag
        /// and an Int32 part count. Each part then has a length-prefixed ASCII name, an Int16
        /// parent, a byte material, three position floats, an Int32 vertex count with eight floats
        /// per vertex (position, normal, UV), and an Int32 index count with UInt16 indices.
        /// </summary>
        private static void LoadModel(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(5)) != "SEAL1")
                    throw new InvalidDataException("seal.bin has the wrong header.");

                int count = reader.ReadInt32();
                for (int b = 0; b < count; b++)
                {
                    Part part = new Part();
                    part.Name = Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadByte()));
                    part.Parent = reader.ReadInt16();
                    part.Material = reader.ReadByte();
                    part.Position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

                    int verts = reader.ReadInt32();
                    Vector3[] vertices = new Vector3[verts];
                    Vector3[] normals = new Vector3[verts];
                    Vector2[] uvs = new Vector2[verts];
                    for (int i = 0; i < verts; i++)
                    {
                        vertices[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                        normals[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                        uvs[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    }

                    int indexCount = reader.ReadInt32();
                    int[] triangles = new int[indexCount];
                    for (int i = 0; i < indexCount; i++)
                        triangles[i] = reader.ReadUInt16();

                    // Index data is read even for an empty part, which keeps the reader aligned
                    // with the start of the next part.
                    if (verts > 0)
                    {
                        Mesh mesh = new Mesh { name = "EvilSeal_" + part.Name };
                        mesh.vertices = vertices;
                        mesh.normals = normals;
                        mesh.uv = uvs;
                        mesh.triangles = triangles;
                        mesh.RecalculateBounds();
                        UnityEngine.Object.DontDestroyOnLoad(mesh);
                        part.Mesh = mesh;
                    }
                    Parts.Add(part);
                }
            }
        }

        private static AudioClip WavToClip(string name, byte[] wav)
        {
            // Walk the RIFF chunk list rather than assuming 44-byte headers.
            int channels = 1, rate = 22050, pos = 12, dataStart = -1, dataLength = 0;
            // The walk starts at byte 12, past the RIFF tag, its size and the WAVE tag. If no fmt
            // chunk comes before data, the defaults of one channel at 22050 Hz are used.
            while (pos + 8 <= wav.Length)
            {
                string id = Encoding.ASCII.GetString(wav, pos, 4);
                int size = BitConverter.ToInt32(wav, pos + 4);
                if (id == "fmt ")
                {
                    // The fmt fields follow the 8-byte chunk header and the 2-byte format code, so
                    // channels is at +10 and sample rate at +12. The bit depth is not read.
                    channels = BitConverter.ToInt16(wav, pos + 10);
                    rate = BitConverter.ToInt32(wav, pos + 12);
                }
                else if (id == "data")
                {
                    dataStart = pos + 8;
                    // The length is clamped so that a data chunk whose declared size runs past the
                    // end of the file uses only the bytes actually present.
                    dataLength = Math.Min(size, wav.Length - dataStart);
                    break;
                }
                // RIFF pads odd-sized chunks to an even length, so a 7-byte chunk advances pos by
                // 8 + 7 + 1 = 16.
                pos += 8 + size + (size & 1);
            }

            if (dataStart < 0) throw new InvalidDataException("No data chunk in " + name);

            // Samples are always decoded as signed 16-bit values and scaled by 1/32768 into the
            // range -1 to just under 1. For example, 88,200 stereo data bytes give 44,100
            // interleaved samples and a clip 22,050 frames long, because AudioClip.Create takes
            // the length per channel.
            int samples = dataLength / 2;
            float[] data = new float[samples];
            for (int i = 0; i < samples; i++)
                data[i] = BitConverter.ToInt16(wav, dataStart + i * 2) / 32768f;

            AudioClip clip = AudioClip.Create("EvilSeal_" + name, samples / channels, channels, rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        // One HDRP/Lit material per part type, created on first use and cached.
        internal static Material GetMaterial(int id)
        {
            // id must be 0 to 6, the size of the cache. A null result is not stored, so each call
            // retries Shader.Find while the shader is missing.
            if (materials[id] != null) return materials[id];

            Shader shader = Shader.Find("HDRP/Lit");
            if (shader == null)
            {
                Plugin.Logger.LogError("Shader HDRP/Lit was not found; the seal will be drawn without its materials.");
                return null;
            }
            Material material = new Material(shader) { name = "EvilSealMat" + id };

            Color colour;
            float smoothness = 0.3f;
            switch (id)
            {
                case MatSkin:
                    colour = Color.white;
                    smoothness = 0.55f;
                    // Only the skin uses a texture, and its white base colour leaves the texture's
                    // colours unchanged.
                    material.SetTexture("_BaseColorMap", SkinTexture);
                    break;
                case MatEye:
                    colour = new Color(0.01f, 0.01f, 0.015f);
                    smoothness = 0.95f;
                    // Emission is switched off for the eye material.
                    material.SetFloat("_EmissiveExposureWeight", 0f);
                    material.SetColor("_EmissiveColor", Color.black);
                    break;
                case MatWhite:
                    colour = new Color(0.95f, 0.95f, 0.95f);
                    smoothness = 0.6f;
                    break;
                case MatNose:
                    colour = new Color(0.04f, 0.035f, 0.035f);
                    smoothness = 0.8f;
                    break;
                case MatCheek:
                    colour = new Color(0.95f, 0.38f, 0.45f);
                    break;
                case MatMouth:
                    colour = new Color(0.22f, 0.02f, 0.04f);
                    break;
                // MatTongue, and any other id in range, falls through to this pink default.
                default:
                    colour = new Color(0.95f, 0.45f, 0.55f);
                    smoothness = 0.7f;
                    break;
            }
            material.SetColor("_BaseColor", colour);
            material.SetFloat("_Smoothness", smoothness);
            material.SetFloat("_Metallic", 0f);

            UnityEngine.Object.DontDestroyOnLoad(material);
            materials[id] = material;
            return material;
        }
    }
}
