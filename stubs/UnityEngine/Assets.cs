/*
 * A plain stand-in for the Unity engine, which can't run here: Resources.Load from
 * Assets/Resources under the working directory, the asset types, renderers and audio.
 */
using System;
using System.IO;

namespace UnityEngine {
	public class TextAsset : Object {
		public string text;
		public override string ToString() { return text; }
	}
	public class Texture : Object { }
	public class Texture2D : Texture { }
	public class Sprite : Object { }
	public class AudioClip : Object { }
	public class Shader : Object { }

	public class Material : Object {
		public Shader shader = new Shader();
		public Material(string contents) { }
		public bool SetPass(int pass) { return true; }
	}

	public static class Resources {
		/// <summary>
		/// A TextAsset from Assets/Resources/path.json or .txt; any other asset, named after the
		/// file, when a file Assets/Resources/path.* exists; else null, as in Unity.
		/// </summary>
		public static T Load<T>(string path) where T : Object {
			string full = Path.Combine("Assets", "Resources", path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string[] files = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
			foreach (string file in files) {
				string ext = Path.GetExtension(file);
				bool text = ext == ".json" || ext == ".txt";
				if (text != (typeof(T) == typeof(TextAsset))) continue;
				T asset = (T)Activator.CreateInstance(typeof(T), true);
				asset.name = Path.GetFileNameWithoutExtension(file);
				TextAsset t = asset as TextAsset;
				if (t != null) t.text = File.ReadAllText(file);
				return asset;
			}
			return null;
		}
	}

	public class Renderer : Component {
		public bool enabled = true;
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class LineRenderer : Renderer {
		/// <summary>Stand-in only: the colours and end points last set, for the host to read.</summary>
		public Color startColor, endColor;
		public Vector3[] positions = new Vector3[2];

		public void SetColors(Color start, Color end) {
			startColor = start;
			endColor = end;
		}
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
	}

	public class AudioSource : Behaviour {
		public float volume = 1f;

		/// <summary>The host's speaker: the clip's name goes to the console.</summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) {
			if (clip != null) Console.WriteLine("[sound] " + clip.name);
		}
	}
}
