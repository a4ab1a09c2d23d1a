// Stand-in for the Unity engine: sound. A clip is a name and a length; playing one prints a line.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool mute;
        float end;

        // Plays for the clip's length, in unscaled time
        public bool isPlaying { get { return Time.unscaledTime < end; } }

        public void Play()
        {
            end = Time.unscaledTime + clip.length;
            System.Console.WriteLine("♪ " + gameObject.name + ": " + clip.name + (mute ? " (muted)" : ""));
        }
    }
}
