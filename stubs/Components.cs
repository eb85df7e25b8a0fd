// Stand-in for Unity's built-in components and assets that the game touches (rendering, animation, audio, camera),
// written for this project: they keep the values they are given and do no rendering or playback.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Sprite : Object { }

    public partial class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public Color color { get; set; } = Color.white;
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
    }

    public partial class Animator : Behaviour
    {
        Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetBool(string name, bool value) => values[name] = value;
        public void SetInteger(string name, int value) => values[name] = value;
        public void SetTrigger(string name) => values[name] = true;
        public bool GetBool(string name) => values.TryGetValue(name, out object v) && v is bool b && b;
    }

    public partial class AudioClip : Object
    {
        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; }
    }

    public partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1;
        public float volume { get; set; } = 1;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
    }

    public partial class LineRenderer : Component
    {
        Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public partial class RenderTexture : Object
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }
    }

    public partial class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;
        public RenderTexture targetTexture { get; set; }

        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera");

        // Pixels (of the target texture when there is one, else of the screen) to world units, as an orthographic camera maps them.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float w = targetTexture?.width ?? Screen.width, h = targetTexture?.height ?? Screen.height;
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x / w * 2 - 1) * orthographicSize * w / h, c.y + (p.y / h * 2 - 1) * orthographicSize, c.z + p.z);
        }
    }
}
