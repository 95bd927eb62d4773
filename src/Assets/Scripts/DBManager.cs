/*
 * Keeps one scene-wide instance that opens a per-language SQLite word dictionary and serves word
 * checks and prefix searches over it. On Android the dictionary is first copied out of the
 * package. InitDB has to finish before FindWords has a repository. CheckWord runs its query on a
 * worker job and reports through a callback.
 */
using UnityEngine;
using System.Linq;
using NPlugins.Sqlite;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System;
using SmartLocalization;

namespace Galranix
{
	public class DBManager : MonoBehaviour
	{
		public static DBManager instance;
		private static string DBName;
		public static Repository<Word> wordRepository = null;

		/// <summary>
		/// A later duplicate destroys its whole GameObject, so instance stays the first one that
		/// woke.
		/// </summary>
		private void Awake()
		{
			if (instance != null && instance != this) {
				Destroy (gameObject);
				return;
			}
			instance = this;
		}

		public static void InitDB(string lang)
		{
			// Does nothing if no DBManager has woken yet.
			if (instance != null)
				instance.StartCoroutine(instance.InitDictionary(lang));
		}

		IEnumerator InitDictionary(string lang)
		{
			var tempDbName = string.Format("lettadb_{0}.sqlite", lang);
			string dbPath = string.Empty;

			if (Application.platform == RuntimePlatform.Android)
			{
				var filePath = Application.persistentDataPath + "/" + tempDbName;

				// Files bundled in an Android package cannot be opened by path. So the file is
				// read once through WWW and written to persistentDataPath, and later launches
				// reuse that copy.
				if (!File.Exists(filePath))
				{
					var oriPath = string.Format("jar:file://{0}!/assets/{1}", Application.dataPath, tempDbName);

					WWW reader = new WWW(oriPath);

					yield return reader;

					File.WriteAllBytes(filePath, reader.bytes);

					Debug.Log("Check write completed successfuly??:" + File.Exists(filePath));
				}

				dbPath = string.Format("URI=file:{0}/{1},", Application.persistentDataPath, tempDbName);
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				dbPath = "URI=file:" + Application.dataPath + "/Raw/" + tempDbName;
			}
			else
			{
				if (!Directory.Exists(Application.dataPath + "/StreamingAssets/"))
				{
					Directory.CreateDirectory(Application.dataPath + "/StreamingAssets/");
				}
				
				dbPath = "URI=file:" + Application.dataPath + "/StreamingAssets/" + tempDbName;
			}

			// Asking for another language builds a new repository; asking for the current one
			// keeps the existing repository.
			if (tempDbName != DBName)
			{
				Debug.Log("DB is initing:" + tempDbName);
				DBName = tempDbName;
				wordRepository = new Repository<Word>(dbPath);
			}
			else
			{
				Debug.Log("DB already inited:" + tempDbName);	
			}
		}

		public static void CheckWord(string wordString, Action<bool, string> onComplete)
		{
			instance.StartCoroutine(instance.check(wordString, onComplete));
		}

		public IEnumerator check(string wordString, Action<bool, string> onComplete)
		{
			SqlThreadJob job = new SqlThreadJob();
			job.wordString = wordString;
			job.Start();
			// Waits for the worker job without blocking the main thread, then passes its success
			// flag and result word to onComplete.
			yield return StartCoroutine(job.WaitFor());

			onComplete(job.isSuccessful, job.resultWord);
		}

		public List<Word> FindWords(string word)
		{
			// Single quotes are doubled before the text goes into the LIKE prefix pattern, so
			// "it's" gives 'it''s%'. At most 400 rows come back, and null counts as empty,
			// matching every word.
			var request = "select * from Word where WordText like '" + (word ?? string.Empty).Replace("'", "''") + "%' LIMIT 400";
			return wordRepository.FindCustom(request);
		}
	}
}
