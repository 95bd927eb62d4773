/*
 * Keeps the local player's account state and wraps the server and Facebook calls that change it.
 * Init wires the instance to server login and per-second events, starts Facebook setup and
 * publishes itself as Instance, which the static members then rely on. Account data is fetched
 * into the static myInfo and the extra profile. onDetailsChanged is raised after each refresh or
 * list change, and other players' profiles are cached by id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Galranix
{
	public class UserManager : Module
	{
		public static Action onDetailsChanged;
		public static UserManager Instance;
		public static UserInfo myInfo = new UserInfo();
		public static Action<bool> onGameAvailable;

		public UserInfo mm = new UserInfo();
		public ExtraInfo extra = new ExtraInfo();

		private Dictionary<string, ExtraInfo> profilesInfos = new Dictionary<string, ExtraInfo>();

		private const string UiLanguage = "en-US";

		public static bool fb_inited
		{
			get
			{
				return FB.IsInitialized;
			}
		}

		public static bool fb_logged
		{
			get
			{
				// Also needs a Facebook id in the loaded profile, so it stays false until account
				// data has arrived.
				return FB.IsLoggedIn && !string.IsNullOrEmpty(Instance.extra.fb_id);
			}
		}

		#region Unity methodes 
		public override void Init()
		{
			GLOBAL.Instance.currentServer.onLogin += OnLogin;
			GLOBAL.onSecond += TimerWork;
			FaceBookInit();
			// mm refers to the same object as the static myInfo, so both see the server's updates.
			mm = myInfo;
			Instance = this;
			initted = true;
		}

		private void OnDisable()
		{
			GLOBAL.Instance.currentServer.onLogin -= OnLogin;
			GLOBAL.onSecond -= TimerWork;

		}

		public IEnumerator Start()
		{
			ChangeUILanguage(UiLanguage);
			yield return null;
		}

		#endregion

		#region Abstract Methodes
		/// <summary>
		/// Clears isDone, asks the server to fill myInfo and extra, and returns a loading text key.
		/// AccountDetatilsUpdate sets isDone again when the reply comes.
		/// </summary>
		public override string GetData()
		{
			isDone = false;
			GLOBAL.Instance.currentServer.GetUserInfo(myInfo, extra, AccountDetatilsUpdate);
			return "Loading/CountingCoins";
		}

		public void AccountDetatilsUpdate()
		{
			if (null != onDetailsChanged)
				onDetailsChanged();
			isDone = true;
		}

		#endregion

		#region Events handlers 

		private void OnLogin(object sender, System.EventArgs data)
		{
			GetData();
		}

		private void TimerWork()
		{
		}
		#endregion

		#region Internal methods

		public void FaceBookInit()
		{
			FB.Init(() => { FB.ActivateApp(); }, null);
		}

		/// <summary>
		/// The cached profile is used only when noNeedInRush is true and a callback is given.
		/// Otherwise the server is asked, and its reply overwrites the cache entry.
		/// </summary>
		public static void GetProfile(string playerID, System.Action<ExtraInfo> result, bool noNeedInRush = false)
		{
			if (Instance.profilesInfos.ContainsKey(playerID) && null != result && noNeedInRush)
			{
				result(Instance.profilesInfos[playerID]);
				return;
			}
			GLOBAL.Instance.currentServer.GetExtra(playerID, response => { Instance.profilesInfos[playerID] = response; if (null != result) result(response); });
		}

		public static void ChangeUILanguage(string id)
		{
			LanguageManager.Instance.ChangeLanguage(id);
			PlayerPrefs.SetString("UILANG", id);
		}

		#region Server based

		/// <summary>
		/// Ignores an empty id or the local user's own. On success both lists are replaced by the
		/// server's, with null becoming an empty list. Black-listing also removes that player's
		/// chat.
		/// </summary>
		public static void Add2List(string id, bool white)
		{
			if (string.IsNullOrEmpty(id) || id == myInfo.userId)
				return;
			GLOBAL.Instance.currentServer.Add2List(id, white ? "white" : "black", (List<string> whitelist, List<string> blackList) =>{
				Instance.extra.white = null == whitelist ? new List<string>() : whitelist;
				Instance.extra.black = null == blackList ? new List<string>() : blackList;
				if (!white)
				{
					KnockModule.inst.RemoveChatById(id);
					Alert.ShowAlert("Add_Black_list", true, 3);
				}
				else
					Alert.ShowAlert("Add_Friends_list", true, 1);
				if (null != onDetailsChanged)
					onDetailsChanged();
			}, (string response) =>{Debug.Log(response); });
		}

		public static void RemoveFromList(string id, bool white)
		{
			if (string.IsNullOrEmpty(id) || id == myInfo.userId)
				return;
			GLOBAL.Instance.currentServer.RemoveFromList(id, white ? "white" : "black", response =>
			{
				if (null != response)
				{
					if (white)
						Instance.extra.white = response;
					else
						Instance.extra.black = response;
				}
				else
				{
					// When the server returns no list, the id is removed locally. An id not in the
					// list returns without raising onDetailsChanged.
					response = white ? Instance.extra.white : Instance.extra.black;
					if (response.Contains(id))
						response.Remove(id);
					else
						return;
				}
				if (null != onDetailsChanged)
					onDetailsChanged();
			}, (string response) => { Debug.Log(response); });
		}
		#endregion

		#endregion

		#region Accoung controll

		/// <summary>
		/// An existing Facebook session is logged out first. Login then runs only if Facebook
		/// reports no session. A result with no error and with a token is passed to the server as a
		/// login or a registration.
		/// </summary>
		public static void Connect_FB(bool isRegistration)
		{
			if (FB.IsLoggedIn)
				FB.LogOut();
			if (!FB.IsLoggedIn)
			{
				FB.LogInWithReadPermissions(null, (ILoginResult response) =>
				{
					if (null != response && string.IsNullOrEmpty(response.Error) && null != response.AccessToken)
						GLOBAL.Instance.currentServer.FacebookLogin(response.AccessToken.TokenString, isRegistration);
				});
			}
		}

		public static void LogOut_FB()
		{
			GLOBAL.Instance.currentServer.FacebookLogout();
			GLOBAL.LoadLevel(1);
		}

		#endregion

		#region Game events

		public static void ChangeDisplayedName(string newName)
		{
			GLOBAL.Instance.currentServer.SetName(newName, () => { Instance.GetData(); }, null);
		}

		/// <summary>
		/// The local gender changes before the server call and has no callbacks, so it keeps the
		/// new value whatever the server replies.
		/// </summary>
		public static void SetGender(string gender)
		{
			Instance.extra.gender = gender;
			GLOBAL.Instance.currentServer.ChangeGender(gender, null, null);
		}

		#endregion

		#region custom mathods
		public static Sprite GetAvatarFrame(string frameName)
		{
			return Resources.Load<Sprite>("Iap/frames/" + frameName);
		}

		/// <summary>
		/// Counts virtual goods whose key contains "frame_" and returns true only for exactly 15.
		/// </summary>
		public static bool IsAllFramesBought()
		{
			int i = 0;
			foreach (var item in myInfo.virtualGoods)
				if (item.Key.Contains("frame_")) i++;
			return 15 == i;
		}
		#endregion

	}
}
