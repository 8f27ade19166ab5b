/*
 * Keeps one shared loader that prefixes asset names with per-kind folder paths before passing them
 * to an XNA ContentManager. Create must run before Instance is used, and Clean drops the instance.
 * Model, texture and effect loads all build their names through one reusable StringBuilder.
 */
#region Using Statements
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace AssetLib {
	public class AssetManager {

		const int StringCacheLength = 64;

		static AssetManager instance;
		ContentManager contentManager;

		static public AssetManager Instance {
			get { return instance; }
		}

		static public void Create(ContentManager content_manager) {
			instance = new AssetManager(content_manager);
		}
		static public void Clean() {
			instance = null;
		}


		/// <summary>
		/// Shared by every CompositeFilename call; 64 is only the starting capacity, and longer
		/// names make it grow.
		/// </summary>
		StringBuilder stringCache = new StringBuilder(StringCacheLength);


		AssetManager(ContentManager content_manager) {
			contentManager = content_manager;
		}

		string modelPath;
		string texturePath;
		string effectPath;
		string mapPath;


		public string ModelPath {
			get { return modelPath; }
			set { modelPath = value; }
		}

		public string TexturePath {
			get { return texturePath; }
			set { texturePath = value; }
		}

		public string EffectPath {
			get { return effectPath; }
			set { effectPath = value; }
		}
		
		public string MapPath {
			get { return mapPath; }
			// Unlike the other paths, the content root is prepended on assignment, so root
			// "Content" and value "/Maps/" store "Content/Maps/".
			set { mapPath = contentManager.RootDirectory + value; }
		}
		
		
		public Model LoadModel(string asset_name) {
			return contentManager.Load<Model>(CompositeFilename(modelPath, asset_name));
		}
		public Texture2D LoadTexture(string asset_name) {
			return contentManager.Load<Texture2D>(CompositeFilename(texturePath, asset_name));
		}

		public Effect LoadEffect(string asset_name) {
			return contentManager.Load<Effect>(CompositeFilename(effectPath, asset_name));
		}

		string CompositeFilename(string path, string asset_name) {
			// Clears the previous call's text first; path and name are joined with no separator
			// added.
			stringCache.Remove(0, stringCache.Length);
			stringCache.Append(path);
			stringCache.Append(asset_name);
			return stringCache.ToString();
		}



	}
}
