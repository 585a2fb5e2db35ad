// Stand-in for the Unity engine: Resources.Load from the Resources folder next to the program, text and audio assets,
// and AudioSource (which prints what the speaker would play).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] AudioExtensions = { ".wav", ".mp3", ".ogg", ".aif", ".aiff" };
        // Each asset is read once and the same object handed out again, as Unity does.
        static readonly Dictionary<(Type, string), Object> _loaded = new Dictionary<(Type, string), Object>();

        public static T Load<T>(string path) where T : Object
        {
            Object asset;
            if (!_loaded.TryGetValue((typeof(T), path ?? ""), out asset) && (asset = Read<T>(path)) != null)
            {
                _loaded[(typeof(T), path)] = asset;
            }
            return asset as T;
        }

        // The file in path's folder whose name without extension is path's last part; null when none.
        static T Read<T>(string path) where T : Object
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path ?? "") ?? "");
            string name = Path.GetFileName(path);
            if (string.IsNullOrEmpty(path) || !Directory.Exists(folder))
            {
                return null;
            }
            var files = Directory.GetFiles(folder);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var file in files)
            {
                if (Path.GetFileNameWithoutExtension(file) != name)
                {
                    continue;
                }
                bool audio = Array.IndexOf(AudioExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0;
                if (audio && typeof(T).IsAssignableFrom(typeof(AudioClip)))
                {
                    // Only a WAV file gets a length here; mp3, ogg and aiff clips get length 0,
                    // where Unity reports their real length.
                    return new AudioClip { name = name, length = WaveSeconds(file) } as T;
                }
                // Any file that is not one of the audio types, an image included, loads as a
                // TextAsset here, while Unity gives a TextAsset only for its text formats.
                if (!audio && typeof(T).IsAssignableFrom(typeof(TextAsset)))
                {
                    return new TextAsset(File.ReadAllText(file)) { name = name } as T;
                }
            }
            return null;
        }

        // Seconds of sound in a WAV file: the data chunk's size / the fmt chunk's byte rate (0 when not a WAV).
        static float WaveSeconds(string file)
        {
            using (var reader = new BinaryReader(File.OpenRead(file)))
            {
                try
                {
                    string header = Encoding.ASCII.GetString(reader.ReadBytes(12));
                    if (!header.StartsWith("RIFF", StringComparison.Ordinal) || !header.EndsWith("WAVE", StringComparison.Ordinal))
                    {
                        return 0f;
                    }
                    int byteRate = 0;
                    while (true)
                    {
                        string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                        int size = reader.ReadInt32();
                        if (id == "data")
                        {
                            return byteRate > 0 ? (float)size / byteRate : 0f;
                        }
                        byte[] data = reader.ReadBytes(size + (size & 1));
                        if (id == "fmt " && data.Length >= 12)
                        {
                            byteRate = BitConverter.ToInt32(data, 8);
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is ArgumentException)
                {
                    return 0f;
                }
            }
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    public class AudioSource : Behaviour
    {
        bool _enabled = true;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;

        // Turning a source off prints "[sound] {name} off".
        public override bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled && !value)
                {
                    Console.WriteLine("[sound] " + gameObject.name + " off");
                }
                _enabled = value;
            }
        }

        public void Play()
        {
            if (_enabled && (object)clip != null)
            {
                Console.WriteLine("[sound] " + gameObject.name + " plays " + clip.name + (loop ? " (loop)" : ""));
            }
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (_enabled && (object)clip != null)
            {
                Console.WriteLine("[sound] " + gameObject.name + " plays " + clip.name);
            }
        }
    }
}
