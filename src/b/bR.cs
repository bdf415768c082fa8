using System.IO;
using System.Linq;
using C;
using c;
using UnityEngine;

namespace b
{
	/// <summary>
	/// Serves the asset bundles. A built bundle can't be had here, so a bundle is the folder it is
	/// built from, Assets/&lt;bundle id&gt;, and an asset is named by its path below Assets/.
	/// </summary>
	public class bR : State
	{
		/// <summary>
		/// The names of the assets in the bundle, or null when there is no such bundle.
		/// </summary>
		public string[] A(string bundleId, bool logErrors)
		{
			string folder = Path.Combine("Assets", bundleId);
			if (!Directory.Exists(folder))
			{
				if (logErrors)
					CU.a("bR: no bundle " + bundleId);
				return null;
			}
			return CU.d(folder).Select(file => Path.GetRelativePath("Assets", file).Replace('\\', '/')).ToArray();
		}

		/// <summary>
		/// The asset of that name for its owner, or null.
		/// </summary>
		public static UnityEngine.Object A(cj owner, string assetName)
		{
			return cp.A("Assets/" + assetName);
		}
	}

	public static class cp
	{
		/// <summary>
		/// True when assets come from the bundles, as in a player.
		/// </summary>
		public static bool A()
		{
			return !Application.isEditor;
		}

		/// <summary>
		/// The asset at a project path: an image as a Texture, another file as a TextAsset, null when
		/// there is none.
		/// </summary>
		public static UnityEngine.Object A(string path)
		{
			if (!File.Exists(path))
				return null;
			string name = Path.GetFileNameWithoutExtension(path);
			string extension = Path.GetExtension(path).ToLowerInvariant();
			if (extension == ".png" || extension == ".jpg")
				return new Texture { name = name };
			return new TextAsset(File.ReadAllBytes(path)) { name = name };
		}
	}
}
