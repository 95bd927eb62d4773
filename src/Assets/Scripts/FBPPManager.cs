/*
 * Supplies profile picture textures by player id. getPP returns a texture at once, and for an
 * unseen id it starts a coroutine that later fills that same texture from a disk cache or from the
 * Facebook Graph picture URL. Loaded textures go into a static dictionary shared by every call.
 * Requests need a live instance, which Awake records. Cached files sit under
 * persistentDataPath/playerPP and are fetched again once older than 300 hours.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Galranix
{
	public class FBPPManager : MonoBehaviour
	{
		private static Dictionary<string, Texture2D> picDic = new Dictionary<string, Texture2D>();
		private static FBPPManager instace;

		private void Awake()
		{
			instace = this;
		}

		/// <summary>
		/// The method returns one of four results. An empty id gets a copy of the default avatar,
		/// or a blank 32×32 texture. Before any Awake it returns null, and an id already loaded
		/// gets its stored texture. Any other id gets the copy, which the coroutine overwrites in
		/// place once the image arrives.
		/// </summary>
		public static Texture2D getPP(string id)
		{
			Texture2D pp = Resources.Load<Texture2D>("UI/defaultAvatar");
			if (null == pp)
				pp = new Texture2D(32, 32);
			else
				pp = Instantiate(pp);
			if (string.IsNullOrEmpty(id))
				return pp;
			if (null == instace)
				return null;
			if (picDic.ContainsKey(id))
				return picDic[id];
			instace.getPPLocal(id, pp);
			return pp;
		}

		public void getPPLocal(string id, Texture2D texture)
		{
			if (null != texture)
				StartCoroutine(getCachedWWW(id, texture));
		}

		private IEnumerator getCachedWWW(string id, Texture2D texture)
		{
			string url = "http://graph.facebook.com/" + id + "/picture?width=210&height=210";
			string filePath = Application.persistentDataPath;
			filePath += "/playerPP/" + id;
			if (!IsInCacheFolder(filePath))
				yield break;
			bool web = false;
			bool useCached = System.IO.File.Exists(filePath);
			if (useCached)
			{
				System.DateTime fileLWD = System.IO.File.GetLastWriteTimeUtc(filePath);
				System.DateTime utcNow = System.DateTime.UtcNow;
				System.TimeSpan span = utcNow.Subtract(fileLWD);
				double hoursD = span.TotalHours;
				if (hoursD > 300)
					useCached = false;
			}
			WWW www;
			if (useCached)
			{
				url = filePath;
				url = "file:///" + url;
				www = new WWW(url);
			}
			else
			{
				web = true;
				www = new WWW(url);
			}
			yield return www;
			if (www.error == null)
			{
				if (web)
				{
					FileInfo file = new FileInfo(filePath);
					file.Directory.Create();
					File.WriteAllBytes(filePath, www.bytes);
				}
				www.LoadImageIntoTexture(texture);
				picDic[id] = texture;
			}
			else
			{
				// A failed read of a cached file deletes that file, so the next request goes to
				// the web.
				if (!web)
					File.Delete(filePath);
				Debug.Log("WWW ERROR " + www.error);
			}
		}

		private static bool IsInCacheFolder(string filePath)
		{
			try
			{
				string cacheRoot = Path.GetFullPath(Application.persistentDataPath + "/playerPP/");
				string fullPath = Path.GetFullPath(filePath);
				// An id such as "../x" resolves outside the cache root and is rejected. The length
				// check also rejects the root itself.
				return fullPath.Length > cacheRoot.Length && fullPath.StartsWith(cacheRoot, System.StringComparison.Ordinal);
			}
			catch (System.Exception)
			{
				return false;
			}
		}
	}

}
