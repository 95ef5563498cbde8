// Stand-in for Unity's audio, texture, camera, collider and video types: they keep state and play
// nothing; Texture2D writes and reads real PNG files (blank, of its size).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = lengthSamples / (float)frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        [SerializeField] float m_Volume = 1f;
        bool playing;
        double startedAt;

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp(value, 0f, 1f); } }
        /// <summary>From Play until Stop or, without loop, until the clip's length has passed.</summary>
        public bool isPlaying { get { return playing && clip != null && (loop || Host.time - startedAt < clip.length); } }
        public void Play() { playing = true; startedAt = Host.time; }
        public void Stop() { playing = false; }
    }

    public class Collider2D : Behaviour { }
    public class BoxCollider2D : Collider2D { }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat { RGB24 }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// The texture format and mipChain arguments are ignored, unlike Unity, which uses them.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        /// <summary>Takes the size from the PNG header.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG data is accepted and no pixels are decoded, whereas Unity also loads JPG
            // data and decodes the image.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        /// <summary>No renderer: the pixels stay black.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public byte[] EncodeToPNG()
        {
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            Big(header, 0, width); Big(header, 4, height);
            header[8] = 8; header[9] = 2;
            Chunk(png, "IHDR", header);
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
                z.Write(new byte[(width * 3 + 1) * height]);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Big(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            Big(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head); s.Write(data);
            uint crc = 0xFFFFFFFF;
            foreach (byte[] part in new[] { head[4..], data })
                foreach (byte b in part)
                {
                    crc ^= b;
                    for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            byte[] tail = new byte[4];
            Big(tail, 0, (int)~crc);
            s.Write(tail);
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // The pivot and pixelsPerUnit arguments are dropped, whereas Unity's Sprite keeps
            // them.
            return new Sprite { texture = texture, rect = rect };
        }
    }

    /// <summary>Renders nothing.</summary>
    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public void Render() { }
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoAudioOutputMode { None, AudioSource, Direct }

    public sealed class VideoClip : Object { }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler prepareCompleted;

        public VideoClip clip;
        public bool isLooping;
        public VideoSource source;
        public VideoAudioOutputMode audioOutputMode;
        public AudioSource targetAudioSource { get; private set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// trackIndex is ignored, so one source serves every track, whereas Unity keeps a source
        /// per track, read through GetTargetAudioSource.
        /// </summary>
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { targetAudioSource = source; }
        /// <summary>prepareCompleted is raised on the next frame.</summary>
        public void Prepare() { Host.NextFrame(() => { if (this != null) prepareCompleted?.Invoke(this); }); }
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }
}
