// Stand-in for Unity's MovieTexture (UnityEngine): play state only; no video is decoded, so a movie
// plays for its `duration` seconds (0 unless set) or until stopped.
namespace UnityEngine
{
    public class MovieTexture : Texture
    {
        bool playing;
        float start;
        public float duration { get; set; }
        public bool isPlaying { get { return playing && Time.time - start < duration; } }
        public void Play() { if (!playing) start = Time.time; playing = true; }
        public void Stop() { playing = false; }
    }
}
