/*
 * Bridges the game to its GameSparks backend and to Firebase push messages. Init subscribes to SDK
 * notifications, and GameSparksAvailable logs in anonymously whenever the connection comes up
 * unauthenticated; SuccesfullLogin then raises onLogin, which many purchase and reward responses
 * raise again as a change signal. Most public methods wrap one cloud-code event sent through
 * LogEventRequest with an event key and attributes, then turn the response ScriptData into game
 * types with JsonUtility and report through the caller's success and error callbacks. Avatar
 * images share the static picDic cache and an on-disk icons folder, and the uploading flag lets
 * only one upload run at a time. Server script messages trigger a challenge refresh, are
 * dispatched by ExtCode, and are then marked used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SmartLocalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GameSparks.Api.Messages;
using GameSparks.Api.Messages.InternalMessages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System.Security.Cryptography;
using PurchaseManager;
using Facebook.Unity;
using Firebase.Messaging;

namespace Galranix
{
    /// <summary>
    /// Класс отвечающий за работу с сервером (GameSparks), создан для того, чтобы можно было менять server SDK 
    /// </summary>

    public class GameSparkServer : MonoBehaviour, Galranix.IServer
    {

        /// <summary>
        /// Set to true only by Init; nothing in this class sets it back to false.
        /// </summary>
        public bool inited = false; //Серверная часть была проинициализированна ?
        /// <summary>
        /// Written only by GameSparksAvailable, after its handlers have run, and returned by
        /// IsOnline.
        /// </summary>
        public bool online = false; //есть ли интернет-соединение ?
        /// <summary>
        /// Set to true only in SuccesfullLogin; logout and connection loss do not clear it here.
        /// </summary>
        public bool loggedIn = false; // успешная ли авторизация ?
        /// <summary>
        /// Copied from the NewPlayer value of the last successful authentication response.
        /// </summary>
        public bool newPlayer = false;//аккаунт с такой почтой или FB зарегистрирован ?
        /// <summary>
        /// Static, so every instance shares it. Keys are the upload ids passed to GetImage, or the
        /// file names taken from upload URLs in UploadAFile. GetImage returns an entry straight
        /// from here without touching the disk or the network.
        /// </summary>
        private static Dictionary<string, Texture2D> picDic = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Row wrapper that lets JsonUtility read a list of rows, each holding a list of strings;
        /// JsonUtility cannot serialize a bare nested list.
        /// </summary>
        [Serializable]
        public class column
        {
            public List<Row> cells;
        }

        /// <summary>
        /// One row of string cells. It is Serializable so that JsonUtility can fill it inside
        /// column.
        /// </summary>
        [Serializable]
        public class Row
        {
            public List<string> row;
        }
        public column columnData;
        public Texture2D lastTexture;
        //Часть для отслеживания input output
        private bool uploading = false;

        /// <summary>
        /// Raised by GameSparksAvailable when the SDK reports that the connection is unavailable.
        /// </summary>
        public event EventHandler onConnectionLost;
        /// <summary>
        /// Raised after a successful login, and also after purchases, video rewards, giveaways and
        /// upload-complete messages. Subscribers therefore see it as a general notice that account
        /// data changed.
        /// </summary>
        public event EventHandler onLogin;
        /// <summary>
        /// Raised by GetChallenges with the full list of games it parsed. The invocation has no
        /// null check, so a subscriber must exist before GetChallenges runs.
        /// </summary>
        public event Action<List<gameInstance>> onSessionUpdated;
        /// <summary>
        /// Receives the challenge id from server script messages such as transition, Declined,
        /// Pass, challengeExpired and Challenge7x7Opened.
        /// </summary>
        public event Action<string> challengeUpdate;
        /// <summary>
        /// A plain delegate field rather than an event, extended through ConnectOnChallengeReceived
        /// and called when a Challenged script message arrives.
        /// </summary>
        public Action<gameInstance> challengeReceivedCallback;
        /// <summary>
        /// Receives the message id and the raw JSON of the data node from msg_Notif script
        /// messages.
        /// </summary>
        public event Action<string, string> onKnockReceived;

        /// <summary>
        /// Разовая инициализация серверной чати. Устанавливает обработку запросов.
        /// также здесь вешаем на события обработку, для того чтобы можно было писать оповещения
        /// </summary>
        public void Init()
        {
            // Each handler is added with +=. A second call to Init would add every handler again,
            // and each notification would then be handled twice.
            GS.GameSparksAuthenticated += GameSparksAuthenticated;
            GS.GameSparksAvailable += GameSparksAvailable;
            UploadCompleteMessage.Listener += GetUploadMessage;
            ScriptMessage.Listener += ScriptMessageReceived;
            FirebaseMessaging.MessageReceived += FireBaseMessRecieved;
            FirebaseMessaging.TokenReceived += FireBaseTokenRecieved;
            inited = true;
        }
        /// <summary>
        /// Открывает соединение с сервером
        /// </summary>
        public void Connect()
        {
            GS.Reconnect();
        }
        /// <summary>
        /// Закрывает соединение с сервером
        /// </summary>
        public void Disconnect()
        {
            GS.Disconnect();
        }
        /// <summary>
        /// При закрытии приложения дисконнектимся
        /// </summary>
        public void OnApplicationQuit()
        {
            // Unity calls this message when the application quits, so the SDK connection is closed
            // on exit.
            Disconnect();
        }
        /// <summary>
        /// Авторизация на сервере
        /// </summary>
        /// <param name="id">ID пользователя, в данном случае его почта</param>
        /// <param name="fb_id">20 значный FB ID пользователя</param>
        public void Login(string id, string fb_id)
        {

        }

        /// <summary>
        /// Sends the GetVGoods event and parses each entry of the goods list in ScriptData into a
        /// SparkProducts, keeping the server's order. On error the caller only learns that the call
        /// failed, because no error details are passed on.
        /// </summary>
        public void GetProducts(Action<List<SparkProducts>> success, Action errorResponse) {
            new LogEventRequest().SetEventKey("GetVGoods").Send((response) => {
                List<SparkProducts> products = new List<SparkProducts>();
                List<GSData> goods = response.ScriptData.GetGSDataList("goods");
                foreach(GSData g in goods) {
                    SparkProducts product = JsonUtility.FromJson<SparkProducts>(g.JSON);
                    products.Add(product);
                }
                if(success != null) success.Invoke(products);
            },(err) => {
                if(errorResponse != null) errorResponse.Invoke();
            });
        }
        /// <summary>
        /// Sends the store receipt and product short code for the server to check and grant.
        /// </summary>
        public void GooglePlayBought(string receipt, string shortCode) {
            new LogEventRequest().SetEventKey("GoogleBought")
                                 .SetEventAttribute("receipt", receipt)
                                 .SetEventAttribute("shortCode", shortCode)
                                 .Send((response) => {
                                     // onLogin is raised before the error check, so listeners
                                     // refresh account data even when the purchase was rejected;
                                     // errors only reach the log.
                                     if(onLogin != null) onLogin.Invoke(this, null);
                                     if (response.HasErrors)
                                     {
                                         Debug.Log("Purchase error: " + response.Errors.JSON);
                                     }
                                 });
        }
        /// <summary>
        /// Buys a product with in-game currency through the usualBuy event and, on success, shows a
        /// localized popup listing what was granted.
        /// </summary>
        public void VirtualBought(string shortCode)
        {
            new LogEventRequest().SetEventKey("usualBuy")
                                 .SetEventAttribute("shortCode", shortCode)
                                 .Send((response) =>
                                 {
                                     if (onLogin != null) onLogin.Invoke(this, null);
                                     if (!response.HasErrors)
                                     {
                                         // The popup text is built from the locally known product
                                         // definition for this short code, not from the server
                                         // response. If no product is found, no popup appears.
                                         SparkProducts product = PurchaseManager.PurchaseManager.FindProduct(shortCode);
                                         if (product != null && product.reward != null)                                     
                                         {
                                             // Collects only the positive reward parts, each as
                                             // amount plus localized name. For example, rocks 5
                                             // and scissors 2 give the entries "5 <rock text>" and
                                             // "2 <scissors text>", which are joined with a bare
                                             // comma.
                                             List<string> data = new List<string>();
                                             if (product.reward.rocks > 0)
                                             {
                                                 data.Add(product.reward.rocks + " " + LanguageManager.Instance.GetTextValue("rock"));
                                             }
                                             if (product.reward.papers > 0)
                                             {
                                                 data.Add(product.reward.papers + " " + LanguageManager.Instance.GetTextValue("paper"));
                                             }
                                             if (product.reward.scissors > 0)
                                             {
                                                 data.Add(product.reward.scissors + " " + LanguageManager.Instance.GetTextValue("scissors"));
                                             }
                                             if (product.reward.shinny > 0)
                                             {
                                                 data.Add(product.reward.shinny + " " + LanguageManager.Instance.GetTextValue("power"));
                                             }
                                             // The Store/popup text is formatted with the joined
                                             // reward list as {0} and the product cost as {1}.
                                             Alert.ShowAlert(string.Format(LanguageManager.Instance.GetTextValue("Store/popup"), string.Join(",", data.ToArray()), product.cost), false, 1);
                                         }
                                     } else {
                                         // Every server error is shown with the notEnoughCoins
                                         // alert key; the actual error JSON goes only to the log.
                                         Alert.ShowAlert("notEnoughCoins", true, 3);
                                         Debug.Log("Purchase error: " + response.Errors.JSON);
                                     }
                                 });
        }

        /// <summary>
        /// Reports a watched video with its type and powerAmount. The server replies with the
        /// granted reward under reward in ScriptData, which is then shown in a popup.
        /// </summary>
        public void VideoReward(int type, int powerAmount) {
            new LogEventRequest().SetEventKey("videoWatched")
                                 .SetEventAttribute("type", type)
                                 .SetEventAttribute("powerAmount", powerAmount)
                                 .Send((response) => {
                                     if(onLogin != null) onLogin.Invoke(this, null);
                                     if (!response.HasErrors)
                                     {
                                         if (response.ScriptData != null)
                                         {
                                             Wallet rewards = JsonUtility.FromJson<Wallet>(response.ScriptData.GetGSData("reward").JSON);
                                             if (rewards != null)
                                             {
                                                 // Lists the positive wallet parts in a fixed order:
                                                 // rocks, papers, scissors, coins, shinny.
                                                 List<string> data = new List<string>();
                                                 if (rewards.rocks > 0)
                                                 {
                                                     data.Add(rewards.rocks + " " + LanguageManager.Instance.GetTextValue("rock"));
                                                 }
                                                 if (rewards.papers > 0)
                                                 {
                                                     data.Add(rewards.papers + " " + LanguageManager.Instance.GetTextValue("paper"));
                                                 }
                                                 if (rewards.scissors > 0)
                                                 {
                                                     data.Add(rewards.scissors + " " + LanguageManager.Instance.GetTextValue("scissors"));
                                                 }
                                                 if (rewards.coins > 0)
                                                 {
                                                     data.Add(rewards.coins + " " + LanguageManager.Instance.GetTextValue("coins"));
                                                 }
                                                 if (rewards.shinny > 0)
                                                 {
                                                     data.Add(rewards.shinny + " " + LanguageManager.Instance.GetTextValue("power"));
                                                 }
                                                 // powerAmount is always added last, so it fills {1}
                                                 // only when exactly one reward part was positive.
                                                 // For example, coins 50 with powerAmount 3 gives the
                                                 // entries "50 <coins text>" and "3". With two
                                                 // positive parts, the second part fills {1} and
                                                 // powerAmount is not shown.
                                                 data.Add(powerAmount.ToString());
                                                 Alert.ShowAlert(string.Format(LanguageManager.Instance.GetTextValue("Chances/Game2/popup"), data[0], data[1]), false, 1);
                                                 
                                                 
                                                 // Reaches the alert's text by the instance name
                                                 // AlertManager(Clone) and the child path
                                                 // DisplayZone/Explanation, then assigns a font
                                                 // loaded from Resources. It runs after ShowAlert.
                                                 // GameObject.Find and Transform.Find return null
                                                 // when a name differs, so renaming any of these
                                                 // objects makes this line throw.
                                                 GameObject.Find("AlertManager(Clone)").transform.Find("DisplayZone").transform.Find("Explanation").GetComponent<Text>().font = Resources.Load<Font>("Fonts/SF-UI-Text-Semibold");  //We use this line as a temporary fix of the font after localization issue***********************************************
                                                 // Stops whatever the shared sound source is playing
                                                 // so the reward sound is heard on its own.
                                                 SoundManager.instance.source.Stop();
                                                 SoundManager.PlayOnce("tadam_separate");
                                                 AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.Chance_Coins);
                                             }
                                         }
                                     } else {
                                         Debug.Log(response.Errors.JSON);
                                     }
                                 });
        }

        /// <summary>
        /// Null callbacks are skipped, but duplicates are not filtered; adding the same callback
        /// twice makes it run twice for each challenge.
        /// </summary>
        public void ConnectOnChallengeReceived(Action<gameInstance> callback)
        {
            if (callback != null) challengeReceivedCallback += callback;
        }        

        /// <summary>
        /// Handles Firebase push data by checking keys in order: challengeId, then msg_ID, then
        /// EventEnd. Only the first key present is handled, and messages with none of these keys
        /// are only logged.
        /// </summary>
        public void FireBaseMessRecieved(object sender, MessageReceivedEventArgs e)
        {
            Debug.Log("From: " + e.Message.From);
            Debug.Log("Message ID: " + e.Message.MessageId);
            Debug.Log(JsonUtility.ToJson(e.Message.Data));
            if (e.Message.Data.ContainsKey("challengeId"))
            {
                // Builds a gameInstance holding only the challenge id and hands it to
                // SessionsController. The coroutine runs on this MonoBehaviour, so deactivating or
                // destroying its GameObject stops it.
                gameInstance inst = new gameInstance();
                inst._id = e.Message.Data["challengeId"];
                StartCoroutine(SessionsController.Instance.waitForReady(inst));
            }
            else if (e.Message.Data.ContainsKey("msg_ID"))
            {
                StartCoroutine(KnockModule.inst.showWithDelay(e.Message.Data["msg_ID"]));
            }
            else if (e.Message.Data.ContainsKey("EventEnd"))
            {
                Debug.Log("EvntNd");
                GLOBAL.Instance.loadTournaments();
            } 
        }
        /// <summary>
        /// The push token cannot be registered until GameSparks is authenticated, so registration
        /// is deferred to a coroutine.
        /// </summary>
        public void FireBaseTokenRecieved(System.Object sender, TokenReceivedEventArgs e)
        {
            StartCoroutine(waitforpush(e.Token));
        }
        /// <summary>
        /// Polls once per frame until GS.Authenticated is true, then registers the token as an FCM
        /// push id. If authentication never happens, the coroutine keeps waiting.
        /// </summary>
        public IEnumerator waitforpush(string id) {
            while(!GS.Authenticated) {
                yield return null;
            }
            new PushRegistrationRequest().SetDeviceOS("FCM").SetPushId(id).Send(s => {
                Debug.Log(s.JSONString);
            });
        }

        /// <summary>
        /// Авторизация через FB		
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="isRegistration"></param>
        public void FacebookLogin(string accessToken, bool isRegistration)
        {
            // Links or logs in with the Facebook access token and asks GameSparks to sync the
            // display name. LoginFailed handles error responses.
            new FacebookConnectRequest().SetAccessToken(accessToken).SetSyncDisplayName(true).Send((response) =>
            {
                // The OnFacebookLogin event is sent without waiting for a reply, before the local
                // login state is updated.
                new LogEventRequest().SetEventKey(Constants.OnFacebookLogin).Send(null);
                SuccesfullLogin(response);
                // Only a registration sends OnFacebookRegistration; on success, UserManager
                // reloads data so the granted registration coins show up.
                if(isRegistration)
                    new LogEventRequest().SetEventKey(Constants.OnFacebookRegistration).Send(
                        (success) => {
                            Debug.Log("Registration coins added");
                            UserManager.Instance.GetData();
                        },
                        (error) => {
                            Debug.Log("Error while getting registration coins");
                        });
            }, LoginFailed);
        }

        /// <summary>
        /// Asks the server to unlink the account first. GS.Reset and FB.LogOut run only after the
        /// server confirms, so after an error both local sessions stay signed in.
        /// </summary>
        public void FacebookLogout() {
            new LogEventRequest().SetEventKey(Constants.OnFacebookLogout).Send(
                success => {
                    Debug.Log("Account is unlinked successfully");
                    GS.Reset();
                    FB.LogOut();
                },
                error => {
                    Debug.Log("Error while unliking account: " + error.JSONString);
                });
        }
        /// <summary>
        /// Авторизация анонимная
        /// </summary>
        public void LoginAnonymus()
        {
            // Device authentication needs no user input. GameSparksAvailable calls it whenever the
            // connection comes up without an authenticated player.
            new DeviceAuthenticationRequest().Send(SuccesfullLogin, LoginFailed);
        }

        private void GameSparksAuthenticated(string state)
        {
        }

        /// <summary>
        /// Runs for both device and Facebook logins. NewPlayer is read with .Value, so the response
        /// must carry it.
        /// </summary>
        private void SuccesfullLogin(AuthenticationResponse response)
        {
            newPlayer = response.NewPlayer.Value;
            // The flags are updated before onLogin fires, so handlers already see loggedIn as true
            // and the current newPlayer value.
            loggedIn = true;
            if (onLogin != null) onLogin(this, null);
        }
        private void LoginFailed(AuthenticationResponse response)
        {
            Debug.Log(response.Errors.ToString());
        }
        /// <summary>
        /// устанавливает новое имя
        /// </summary>
        /// <param name="newName">Новое имя</param>
        /// <param name="success">Вызывается если запрос прошел успешно</param>
		/// <param name="error">Вызывается если ошибка</param>
        public void SetName(string newName, Action success, Action<string> error)
        {
            // Changes the GameSparks display name. The error callback receives the errors node
            // converted to a string.
            new ChangeUserDetailsRequest().SetDisplayName(newName).Send((response) =>
            {
               Debug.Log("sucess");
                if (success != null) success.Invoke();
                },(er) => {
                   Debug.Log("eror");
                if (error != null) error.Invoke(er.Errors.ToString());
            });
        }

        /// <summary>
        /// Sends the newly chosen frame name. Both callbacks are invoked without null checks, so
        /// callers must pass both.
        /// </summary>
        public void SetFrame(string newFrame, Action success, Action error) {
            new LogEventRequest().SetEventKey(Constants.OnFrameChanged)
                                 .SetEventAttribute("newFrameName", newFrame)
                                 .Send((response)=> {
                                     if(response.HasErrors) {
                                         error.Invoke();
                                     } else {
                                         success.Invoke();
                                     }
                                 });
        }

		/// <summary>
		/// Stores the new UI language on the server. success always receives null; the response
		/// body is not read.
		/// </summary>
		public void UpdateLanguage(string lang, Action<List<ExtraInfo>> success, Action<string> errorResponse) {
			LogEventRequest request = new LogEventRequest().SetEventKey(Constants.OnUiLanguageChanged);
			request.SetEventAttribute(Constants.NewUiLanguage, lang);
			request.Send((response) => {
				if(success != null) success.Invoke(null);
			}, (error) => {
				if(errorResponse != null) errorResponse.Invoke(error.JSONString);
			});
		}

        /// <summary>
        /// Loads account details into the caller's objects. mainInfo and scriptable are filled in
        /// place and may each be null to skip that part. data runs on success and on failure, so
        /// callers can continue either way; it is invoked without a null check.
        /// </summary>
        public void GetUserInfo(UserInfo mainInfo, ExtraInfo scriptable, Action data)
        {
            new AccountDetailsRequest().Send((response) =>
            {
                if (mainInfo != null)
                {
                    Debug.Log("Base data: " + response.BaseData.JSON);
                    // FromJsonOverwrite sets only the fields present in the base data and keeps
                    // the others on the existing object.
                    JsonUtility.FromJsonOverwrite(response.BaseData.JSON, mainInfo);
                    // A fresh dictionary each call, so counts from an earlier call never remain
                    // after a good stock has gone.
                    mainInfo.virtualGoods = new Dictionary<string, long>();
                    if (response.ScriptData != null && response.ScriptData.ContainsKey("vg"))
                    {
                        GSData shortCodes = response.ScriptData.GetGSData("vg");
                        // Copies each vg entry that reads as a long; entries of any other type are
                        // left out.
                        foreach (var t in shortCodes.BaseData)
                        {
                            if (shortCodes.GetLong(t.Key).HasValue)
                            {
                                
                                mainInfo.virtualGoods[t.Key] = (long)shortCodes.GetLong(t.Key);
                            }
                        }
                    }
                }
                if(scriptable != null && response.ScriptData != null) {
                    if (response.ScriptData.ContainsKey("extra")) {
                        JsonUtility.FromJsonOverwrite(response.ScriptData.GetGSData("extra").JSON, scriptable);
                        // When the player has zero free slots and has not yet received the slot
                        // gift, the gift is requested, but only on the menu scene with no dialogs
                        // open, so the gift dialog does not appear over other screens.
                        if (scriptable.FreeSlots == 0 && !scriptable.IsSlotGifted)
                        {
                            if (SceneManager.GetActiveScene().name.Equals(Constants.MenuScene) && GLOBAL.Instance.dialogsStack.Count == 0)
                                GLOBAL.Instance.currentServer.GiftFreeSlots();
                        }
                    }
                }

                // Lets an open frame store refresh its state after the account data arrives.
                if (StoreFramePicker.Instance != null) {
                    StoreFramePicker.Instance.OnFrameBought.Invoke();
                }
                data.Invoke();
            }, (error) =>
            {
                Debug.LogWarning(error.JSONString);
                data.Invoke();
            });
        }
        /// <summary>
        /// Fetches another player's extra info by id from the playersExtraInfo collection and sends
        /// the app version along. An empty or null id returns at once without calling data.
        /// </summary>
        public void GetExtra(string id, Action<ExtraInfo> data) {
            if (String.IsNullOrEmpty(id)) {
                return;
            }

            new LogEventRequest().SetEventKey("GetSomeData")
                                 .SetEventAttribute("collection", "playersExtraInfo")
                                 .SetEventAttribute("objectId", id)
                                 .SetEventAttribute("v", Application.version)
                                 .Send((response) => {
                                     if(response.ScriptData != null && response.ScriptData.ContainsKey("object")) {
                                         ExtraInfo extra = JsonUtility.FromJson<ExtraInfo>(response.ScriptData.GetGSData("object").JSON);
                                         // JsonUtility does not fill dictionaries, so each
                                         // statistics entry is parsed on its own and stored by key
                                         // in extra.statistics.
                                         GSData statistics = response.ScriptData.GetGSData("object").GetGSData("statistics");
                                         foreach (var stat in statistics.BaseData) {
                                             GSData stat_obj = statistics.GetGSData(stat.Key);
                                             Statistic stat_data = JsonUtility.FromJson<Statistic>(stat_obj.JSON);
                                             extra.statistics[stat.Key] = stat_data;
                                         }
                                         // data runs only when the response holds an object node;
                                         // missing objects and request errors produce no callback.
                                         if(data != null) data.Invoke(extra);
                                     }
                                 }, (error) => {
                             });
        }
        /// <summary>
        /// Returns a placeholder texture at once and fills it later. The placeholder is a copy of
        /// UI/defava_ plus the gender, or a blank 32x32 texture if that resource is missing. With a
        /// URL that is not cached, a coroutine later loads the image into this same texture object,
        /// so the caller sees it change in place.
        /// </summary>
        public Texture2D GetImage(string url, string gender)
        {
            Texture2D result = Resources.Load<Texture2D>("UI/defava_" + gender);
            if (result == null)
            {
                result = new Texture2D(32, 32);
            }
            else result = Instantiate(result);
            if (String.IsNullOrEmpty(url)) return result;
            // A cached texture is returned instead, and the placeholder made above is simply
            // dropped.
            if (picDic.ContainsKey(url)) return picDic[url];
            StartCoroutine(getCachedWWW(url, result, gender));
            return result;
        }
        /// <summary>
        /// Loads an avatar from the disk cache at persistentDataPath/icons/&lt;url&gt;, or from the
        /// GameSparks upload store, into the given texture and records the result in picDic.
        /// </summary>
        IEnumerator getCachedWWW(string url, Texture2D texture, string gender)
        {
            string filePath = Path.Combine(Application.persistentDataPath, "icons");
            filePath = Path.Combine(filePath, url);
            bool web = false, failed = false;
            WWW www = null;
            
            // A cached file counts as stale after 300 hours. For example, a file written 301 hours
            // ago is fetched from the server again and overwritten.
            bool useCached = File.Exists(filePath);
            if(useCached) {
                DateTime lastWriteTime = File.GetLastWriteTimeUtc(filePath);
                DateTime curTime = DateTime.UtcNow;
                double hours = (curTime - lastWriteTime).TotalHours;
                if(hours > 300) useCached = false;
            }
            if (useCached)
            {

                www = new WWW("file:///" + filePath);
            }
            else
            {
                web = true;
                // The url argument is used as an upload id: the server resolves it to a download
                // URL, and the callback sets either www or failed.
                new GetUploadedRequest().SetUploadId(url).Send((response) =>
                {
                    if (response.Errors == null)
                    {
                        www = new WWW(response.Url);
                    }
                    else
                    {
                        Debug.Log(response.Errors);
                        failed = true;
                    }
                });
            }
            // Waits for either the local request to exist or the server lookup to finish, since
            // the lookup completes on a later frame.
            yield return new WaitUntil(() => www != null || failed);
            // When the lookup fails, the texture keeps its placeholder and nothing is cached.
            if (failed) yield break;
            yield return www;
            if(www.error == null) {
                
                // Only network downloads are written to disk, which also resets the file's write
                // time used for the 300-hour check.
                if(web) {
                    // save to disk  
                    FileInfo fileInfo = new FileInfo(filePath);
                    fileInfo.Directory.Create();
                    File.WriteAllBytes(filePath, www.bytes);
                }
                www.LoadImageIntoTexture(texture);
                // An 8x8 result is replaced by the default avatar for the gender. This reassigns
                // only the local variable, so it changes what picDic stores, not the texture
                // already returned to the caller.
                if(texture.width == 8 && texture.height == 8) {
                    texture = gender == "female" ? User_View.Instance.DefaultFemaleAvatar.texture : User_View.Instance.DefaultMaleAvatar.texture;
                }
                picDic[url] = texture;
            }
            else
            {
                // A cached file that failed to load is deleted so the next request downloads it
                // again. Network failures leave no file behind.
                if (!web)
                {
                    File.Delete(filePath);
                }
                Debug.Log("WWW ERROR " + www.error);
            }
        }
        /// <summary>
        /// Downloads the URL and loads it into the given texture in place. On error the texture is
        /// left unchanged.
        /// </summary>
        private IEnumerator LoadAndSetup(string url, Texture2D texture)
        {
            WWW www = new WWW(url);
            yield return www;
            if (www.error == null)
            {
                www.LoadImageIntoTexture(texture);
            }
        }

        public void ChangeGender(string gender, Action success, Action<string> error)
        {
            // Sends the SetGender event with the gender value and does not read the response.
            new LogEventRequest().SetEventKey("SetGender").SetEventAttribute("gender", gender).Send(null);
        }

        /// <summary>
        /// A null texture is ignored; otherwise the upload is queued behind any upload already
        /// running.
        /// </summary>
        public void ChangeTexture(Texture2D texture, string fileName)
        {
            if (texture != null)
            {
                StartCoroutine(LoadingDelay(texture, fileName));
            }
        }

        public void GiftFreeSlots() {
            // After the server grants the slots, user data is reloaded and the gift dialog is
            // created under the GameObject named Canvas.
            new LogEventRequest().SetEventKey("OnSlotGift").Send(
            (success) => {
                Debug.Log("Slots successfully gifted");
                UserManager.Instance.GetData();
                Instantiate(Resources.Load<GameObject>("Slot Gift Dialog"), GameObject.Find("Canvas").transform);
            },
            (error) => {
                Debug.Log("Slots not gifted: " + error.Errors.JSON);
            });
        }

        /// <summary>
        /// Waits for the running upload to finish, then claims the uploading flag and asks
        /// GameSparks for a one-time upload URL, which UploadAFile then uses.
        /// </summary>
        public IEnumerator LoadingDelay(Texture2D texture, string fileName)
        {
            while (uploading)
            {
                yield return null;
                // Logs the waiting file name on every frame spent in the queue.
                Debug.Log(fileName);
            }
            uploading = true;
            new GetUploadUrlRequest().Send((response) =>
            {
                StartCoroutine(UploadAFile(response.Url, fileName, texture));

            }, (s) =>
            {
                Debug.Log(s.JSONString);
            });
        }

        /// <summary>
        /// Uploads the texture as a PNG in a multipart form under the field file with the name
        /// fileName.png. On success it caches the same bytes locally.
        /// </summary>
        public IEnumerator UploadAFile(string uploadUrl, string fileName, Texture2D texture)
        {
            byte[] tData = ImageConversion.EncodeToPNG(texture);
            WWWForm form = new WWWForm();
            form.AddField("someField", "someData");
            form.AddBinaryData("file", tData, fileName + ".png", "image/png");
            WWW w = new WWW(uploadUrl, form);
            yield return w;
            // Cleared as soon as the request ends, before the result is checked, so the next
            // queued upload can start even after a failure.
            uploading = false;
            if (w.error != null)
            {

                Debug.Log("here" + w.error);
            }
            else
            {
                // Takes the last path segment of the upload URL and drops its query string. For a
                // URL ending in /abc123?x=1, the key is abc123.
                string[] _split = uploadUrl.Split(new char[] { '/' });
                string file = _split[(_split.Length - 1)].Split(new char[] { '?' })[0];
                // Cached in memory and on disk with the same folder and naming as getCachedWWW, so
                // a later GetImage or getCachedWWW call for that key finds the image without
                // downloading it.
                picDic[file] = texture;
                string filePath = Path.Combine(Application.persistentDataPath, "icons");
                filePath = Path.Combine(filePath, file);
                
                // save to disk  
                FileInfo fileInfo = new FileInfo(filePath);
                fileInfo.Directory.Create();
                File.WriteAllBytes(filePath, tData);
                // Notifies UserManager listeners that the user's details changed.
                if (UserManager.onDetailsChanged != null) UserManager.onDetailsChanged.Invoke();
            }
        }
        /// <summary>
        /// The upload-complete message only raises onLogin so that listeners reload account data.
        /// </summary>
        private void GetUploadMessage(GSMessage message)
        {
            if (onLogin != null) onLogin.Invoke(this, null);
        }

        /// <summary>
        /// Sends the FreeCap event for a challenge with the move serialized to JSON as script data.
        /// success receives the inCell string from the reply.
        /// </summary>
        public void RemoveCap(string challenge_id, LetterMove move, Action<string> success, Action<string> error)
        {
            Debug.Log(new GSData(JsonUtility.ToJson(move)).JSON);
            new LogEventRequest()
                .SetEventKey("FreeCap")
                .SetEventAttribute("_id", challenge_id)
                .SetScriptData(new GSRequestData(JsonUtility.ToJson(move)))
                .Send((s) => {
                    Debug.Log(s.JSONString);
                    if (success != null) success(s.ScriptData.GetString("inCell"));
                }, (er) => {
                    if (error != null) error(er.Errors.JSON);
                });
        }
        /// <summary>
        /// When the connection becomes available and no player is authenticated, this logs in
        /// anonymously. Otherwise it calls GS.Reconnect, both on connection loss and when the
        /// connection is back while still authenticated.
        /// </summary>
        private void GameSparksAvailable(bool state)
        {
            if (state && !GS.Authenticated)
            {
                LoginAnonymus();
            }
            else
            {
                GS.Reconnect();
            }
            // online is updated after onConnectionLost fires, so its handlers still read the
            // previous value from IsOnline.
            if (!state && onConnectionLost != null) onConnectionLost(this, null);
            online = state;
        }

        /// <summary>
        /// Asks the SDK directly and needs both availability and authentication, unlike IsOnline,
        /// which returns only the cached availability flag.
        /// </summary>
        public bool CheckedConnection()
        {
            return (GS.Available && GS.Authenticated);
            
        }

        public bool IsOnline()
        {
            return online;
        }

		/// <summary>
		/// Gets the server's version number from the version key in ScriptData. Errors are passed
		/// to the caller and also logged.
		/// </summary>
		public void GetVersion(Action<float> versionAction, Action<string> errorResponse) {
			new LogEventRequest().SetEventKey("versionCheck").Send(s => {
                if(versionAction != null) {
                    versionAction.Invoke(s.ScriptData.GetFloat("version").Value);
				}
			}, error => {
				if (errorResponse != null) errorResponse(error.JSONString);
				Debug.LogWarning(error.JSONString);
			});
		}

		/// <summary>
		/// Asks for up to 10 entries of the given query type, value and language. Up to four
		/// opponent lists come back in the response.
		/// </summary>
		public void GetOpponents(string lang, string type, int value, Action<List<ExtraInfo>> success, Action<string> errorResponse) {
			LogEventRequest request = new LogEventRequest().SetEventKey("getOpponents");
			request.SetEventAttribute("queryType", type);
			request.SetEventAttribute("lang", lang);
			request.SetEventAttribute("queryValue", value);
			request.SetEventAttribute("entries", 10);
			request.Send((response) => {
				// Without ScriptData, success is never called, even though the request itself
				// succeeded.
				if(success != null && response.ScriptData != null) {
					List<ExtraInfo> opponents = new List<ExtraInfo>();
                    List<GSData> allOpponents = new List<GSData>();
                    // Lists are merged in a fixed order: opponents, moreOpponents,
                    // noviceOpponents, onlineOpponents. This order decides which copy survives
                    // when duplicates are removed below.
                    if(response.ScriptData.ContainsKey("opponents"))
                        allOpponents.AddRange(response.ScriptData.GetGSDataList("opponents"));
                    if(response.ScriptData.ContainsKey("moreOpponents"))
                        allOpponents.AddRange(response.ScriptData.GetGSDataList("moreOpponents"));
                    if(response.ScriptData.ContainsKey("noviceOpponents"))
                        allOpponents.AddRange(response.ScriptData.GetGSDataList("noviceOpponents"));
                    if(response.ScriptData.ContainsKey("onlineOpponents"))
                        allOpponents.AddRange(response.ScriptData.GetGSDataList("onlineOpponents"));
                    foreach (GSData item in allOpponents) {
						ExtraInfo newOp = JsonUtility.FromJson<ExtraInfo>(item.JSON);
                        opponents.Add(newOp);
						GSData statistics = item.GetGSData("statistics");
						// JsonUtility does not fill dictionaries, so each statistics entry is
						// parsed and stored by key on the new opponent.
						foreach(var stat in statistics.BaseData) {
							GSData stat_obj = statistics.GetGSData(stat.Key);
							Statistic stat_data = JsonUtility.FromJson<Statistic>(stat_obj.JSON);
							newOp.statistics[stat.Key] = stat_data;
						}
					}
                    // Groups by _id and keeps the first occurrence in merge order, so each player
                    // appears only once.
                    opponents = opponents.GroupBy(x => x._id).Select(x => x.First()).ToList();
                    // Online players come first, then higher last5Sum. The sort is stable, so ties
                    // keep merge order. For example, A (online, 3), B (offline, 9) and C (online,
                    // 7) end up as C, A, B.
                    opponents = opponents.OrderByDescending(x => x.isOnline).ThenByDescending(x => x.last5Sum).ToList();
					success.Invoke(opponents);
				}
			}, (error) => {
				if(errorResponse != null) errorResponse.Invoke(error.JSONString);
				Debug.LogWarning(error.JSONString);
			});
		}

		/// <summary>
		/// Searches players by name. Results keep the server's order and are neither deduplicated
		/// nor sorted, and success receives an empty list when nothing came back.
		/// </summary>
		public void FindByName(string _name, Action<List<ExtraInfo>> success, Action<string> errorResponse) {
			LogEventRequest request = new LogEventRequest().SetEventKey("FindByName");
			request.SetEventAttribute("name", _name);
			request.Send(response => {
				if(success != null) {
					List<ExtraInfo> opponents = new List<ExtraInfo>();
					if(response.ScriptData != null && response.ScriptData.ContainsKey("opponents")) {
						List<GSData> allOpponents = response.ScriptData.GetGSDataList("opponents");
						foreach(GSData item in allOpponents) {
							ExtraInfo newOp = JsonUtility.FromJson<ExtraInfo>(item.JSON);
							GSData statistics = item.GetGSData("statistics");
							foreach(var stat in statistics.BaseData) {
								GSData stat_obj = statistics.GetGSData(stat.Key);
								Statistic stat_data = JsonUtility.FromJson<Statistic>(stat_obj.JSON);
								newOp.statistics[stat.Key] = stat_data;
							}
                            
							opponents.Add(newOp);
                            
						}

					}
					success.Invoke(opponents);
				}
			}, error => {
				if(errorResponse != null) errorResponse.Invoke(error.JSONString);
				Debug.LogWarning(error.JSONString);
			});
		}

		/// <summary>
		/// Loads the tournament configs from the torn list and collects finished results that the
		/// player has not yet been shown.
		/// </summary>
		public void GetLBConfigs(Action<Dictionary<string, Lb_Config>> success, Action<string> error) {
			new LogEventRequest().SetEventKey("GetGSetups").Send(response => {
				if(success != null) {
					// The stored lastShown value is scaled by 1000 to match the units of expiresAt
					// and duration; a missing key counts as 0.
					long lastShown = long.Parse(PlayerPrefs.GetString("lastShown", "0")) * 1000;
					List<GSData> lbConfigs = response.ScriptData.GetGSDataList("torn");
					Dictionary<string, Lb_Config> configs = new Dictionary<string, Lb_Config>();
					Dictionary<string, LeaderBoardEntry> results = new Dictionary<string, LeaderBoardEntry>();
					foreach(GSData config in lbConfigs) {
						Lb_Config _config = JsonUtility.FromJson<Lb_Config>(config.JSON);
						configs[_config._id] = _config;
						// A result is collected when the config has a previous round, its start
						// time (expiresAt minus duration) is after lastShown, and the server sent
						// an entry under the config id. For example, lastShown 100 becomes 100000;
						// expiresAt 500000 with duration 300000 starts at 200000, which is later,
						// so the result is collected.
						if(_config.hasPrevious && _config.expiresAt - _config.duration > lastShown && response.ScriptData.ContainsKey(_config._id)) { //ежедневный
							results[_config._id] = JsonUtility.FromJson<LeaderBoardEntry>(response.ScriptData.GetGSData(_config._id).JSON);
						}

					}
					// success runs before the results popup, which appears only when at least one
					// result was collected. lastShown is not updated here.
					success.Invoke(configs);
					if(results.Count > 0)
						TrophyNotification.ShowResults(results);
				}
			}, er => {
				if(error != null) error.Invoke(er.JSONString);
			});
		}

		/// <summary>
		/// Reads the property set with the given short code and parses each top-level key into a
		/// LangConfig, producing a map from key to config.
		/// </summary>
		public void SetupsRequest(string code, Action<Dictionary<string, LangConfig>> setups, Action<string> error) {
			GetPropertySetRequest gp = new GetPropertySetRequest();
			gp.SetPropertySetShortCode(code);
			gp.Send(ss => {
				Dictionary<string, LangConfig> result = new Dictionary<string, LangConfig>();
				var keyvalues = ss.PropertySet.BaseData;
				GSData data = ss.PropertySet;
				foreach(var keyvalue in keyvalues) {
					GSData node = data.GetGSData(keyvalue.Key);
					LangConfig lang = JsonUtility.FromJson<LangConfig>(node.JSON);
					result[keyvalue.Key] = lang;
					// JsonUtility cannot fill dictionaries, so letters is rebuilt by hand from
					// each key and its int value. The config already stored in result is the same
					// object, so it receives the letters as well.
					if(node.ContainsKey("letters")) {
						GSData letters = ss.PropertySet.GetGSData(keyvalue.Key).GetGSData("letters");
						lang.letters = new Dictionary<string, int>();
						foreach(var le in letters.BaseData) {
							lang.letters[le.Key] = (int)letters.GetInt(le.Key);
						}
					}

				}
				if(setups != null) setups(result);


			}, err => {
				if(error != null) error.Invoke(err.JSONString);
			});
		}
		/// <summary>
		/// Reads one GameSparks property and parses its Property JSON into T. A missing or empty
		/// body reports the error emptyData instead.
		/// </summary>
		public void GetProperties<T>(string property, Action<T> success, Action<string> error) {
			GetPropertyRequest propertyRequest = new GetPropertyRequest();
			propertyRequest.SetPropertyShortCode(property);
			propertyRequest.Send(response => {
				if(response.BaseData == null || String.IsNullOrEmpty(response.BaseData.JSON)) {
					if(error != null)	error.Invoke("emptyData");
				} else {
					if(success != null) success(JsonUtility.FromJson<T>(response.Property.JSON));
				}
			},
			responseError => {
				if(error != null) error.Invoke(responseError.JSONString);
			});
		}
		/// <summary>
		/// Creates a challenge against an opponent with language, field size, duration and reason.
		/// success gets the created game parsed from the game node.
		/// </summary>
		public void StartChallenge(string oponentID, string lang, int fieldSize, int duration, string why, Action<gameInstance> success, Action<string> error) {
			new LogEventRequest().SetEventKey("CreateChallenge")
								 .SetEventAttribute("lang", lang)
								 .SetEventAttribute("fieldSize", fieldSize)
								 .SetEventAttribute("duration", duration)
								 .SetEventAttribute("oponentId", oponentID)
								 .SetEventAttribute("why", why)
								 .Send(successResponse => {
									 if (successResponse.ScriptData.ContainsKey("game"))
                                     {
                                         // Invite analytics are sent only for 7 and 11 field
                                         // sizes; other sizes send nothing.
                                         if (fieldSize == 7) AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.Invite7x7Sent);
                                         else if(fieldSize == 11) AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.Invite11x11Sent);
                                         gameInstance instance = JsonUtility.FromJson<gameInstance>(successResponse.ScriptData.GetGSData("game").JSON);
										 success(instance);
									 } else error("no data");
								 },
								 errorResponse => {
									 // Only the first error key is shown, because the loop breaks
									 // after one alert. Dismissing that alert clears the loading
									 // flag and returns to the menu scene; the error callback is
									 // not called in this path.
									 foreach(var errord in errorResponse.Errors.BaseData) {
                                        Alert.ShowAlert(errord.Key, true, 2,
                                        () => { GLOBAL.Loading = false;
                                            GLOBAL.LoadLevel(Constants.MenuScene);
										});
										break;
									 }
								 });
		}
        /// <summary>
        /// Reloads all of the player's challenges, publishes them through onSessionUpdated and
        /// syncs the server clock.
        /// </summary>
        public void GetChallenges()
        {
            new LogEventRequest().SetEventKey("GetChallenges")
                                 .Send(
                    (response) => {
                        if (response.Errors == null)
                        {
                            List<gameInstance> newGames = new List<gameInstance>();
                            if (response.ScriptData != null && response.ScriptData.ContainsKey("result"))
                            {
                                List<GSData> newRawGames = response.ScriptData.GetGSDataList("result");
                                if (newRawGames != null) {
                                    foreach (GSData item in newRawGames) {
                                        gameInstance newGame = JsonUtility.FromJson<gameInstance>(item.JSON);
                                        // The state is applied through SetState from its string
                                        // form rather than being left to JsonUtility.
                                        newGame.SetState(item.GetString("state"));
                                        newGames.Add(newGame);
                                        
                                        // Completed games that have an end reason and are not yet
                                        // marked as sent are reported to analytics. Each refresh
                                        // checks them again, so the flag stops a game being
                                        // reported twice only once it is set.
                                        if (newGame.gameState == GameState.COMPLETED && !newGame.isResultSentToAnalytics && !string.IsNullOrEmpty(newGame.reason))
                                        {
                                            SendGameEndToAnalytics(newGame);
                                        }
                                    }
                                }
                            }
                            if (response.ScriptData != null && response.ScriptData.ContainsKey("Time"))
                            {
                                // Keeps the global server time in seconds when the reply includes
                                // Time.
                                GLOBAL.CurrentTimeSeconds = response.ScriptData.GetLong("Time").Value;
                            }
                            onSessionUpdated(newGames);
                        }
                        else
                        {
                            // A failed load shows an alert whose callback calls GetChallenges
                            // again, so the cycle repeats until a load succeeds.
                            Alert.ShowAlert("Error/ChallengeDataRetriveFailed", true, 1, () => {
                                GetChallenges();
                            });
                        }
                    });

        }
        /// <summary>
        /// Tells the server first, and only after it confirms does it send the local analytics
        /// event chosen by end reason and field size. Field sizes other than 7 and 11 send nothing,
        /// and unknown reasons are only logged.
        /// </summary>
        public void SendGameEndToAnalytics(gameInstance challenge)
        {
            new LogEventRequest().SetEventKey("OnGameEndSendToAnalytics")
                .SetEventAttribute("challengeId", challenge._id)
                .Send(
                success =>
                {
                    switch (challenge.reason)
                    {
                        case "lostPoints_Field":
                            if (challenge.fieldSize == 7)
                                AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.Game7x7Finished_FieldFilled);
                            else if (challenge.fieldSize == 11)
                                AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.Game11x11Finished_FieldFilled);
                            break;
                        case "lostTimeLimit":
                            if (challenge.fieldSize == 7)
                                AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.Game7x7Finished_TimeIsUp);
                            else if (challenge.fieldSize == 11)
                                AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.Game11x11Finished_TimeIsUp);
                            break;
                        case "lostLeft":
                            if (challenge.fieldSize == 7)
                                AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.Game7x7Finished_PlayerSurrendered);
                            else if (challenge.fieldSize == 11)
                                AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.Game11x11Finished_PlayerSurrendered);
                            break;
                        case "lostPoints_Pass":
                            if (challenge.fieldSize == 7)
                                AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.Game7x7Finished_BothPlayersPassed);
                            else if (challenge.fieldSize == 11)
                                AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.Game11x11Finished_BothPlayersPassed);
                            break;
                        default:
                            Debug.Log("Error. No such game end reason");
                            break;
                    }
                },
                error =>
                {
                    Debug.Log("Error while sending data to analytics: " + error.JSONString);
                }
              );
        }
        /// <summary>
        /// callback receives true only when there are no errors and the reply contains the ok key.
        /// </summary>
        public void DictUsed(string id, Action<bool> callback) {
            new LogEventRequest().SetEventKey("dictUsed").SetEventAttribute("id", id).Send(response => {
                if(callback != null) callback.Invoke(response.Errors == null && response.ScriptData.ContainsKey("ok"));
            });
        }

        /// <summary>
        /// Accepts a challenge and returns the game from gameData, with its state set from the
        /// string state field.
        /// </summary>
        public void AcceptChallenge(string challengeID, Action<gameInstance> success, Action<string> error) {
            new LogEventRequest().SetEventKey("AcceptChallenge")
                                 .SetEventAttribute("challengeId", challengeID)
                                 .Send(response => {
                                     if(response.Errors != null) {
                                         if (error != null) error.Invoke(response.Errors.JSON);
                                     } else {
                                         if(success != null) { 
											 gameInstance instance = JsonUtility.FromJson<gameInstance>(response.ScriptData.GetGSData("gameData").JSON);
											 instance.SetState(response.ScriptData.GetGSData("gameData").GetString("state"));
											 success.Invoke(instance);
										 }
                                     }
                                 });
        }
        /// <summary>
        /// Declines a challenge. Both the result and any errors are only logged.
        /// </summary>
        public void DeclineChallenge(string challengeID) {
            new LogEventRequest().SetEventKey("DeclineChallenge")
                                 .SetEventAttribute("challengeId", challengeID)
                                 .Send(response => {
                                     if(response.Errors != null) {
                                         Debug.LogWarning(response.Errors);
                                     } else {
                                         Debug.Log(response.JSONString);
                                     }
                                 });
        }
        /// <summary>
        /// Sends RemoveChallenge and does not read the reply.
        /// </summary>
        public void RemoveChallenge(string challengeID) {
            new LogEventRequest().SetEventKey("RemoveChallenge")
                                 .SetEventAttribute("challengeId", challengeID)
                                 .Send(null);
        }
        /// <summary>
        /// Fetches one challenge. success receives null when the reply has no gameData, so callers
        /// must handle a null game.
        /// </summary>
        public void GetChallengeDetails(string challengeID, Action<gameInstance> success, Action<string> error) {
            new LogEventRequest().SetEventKey("ChallengeData")
                                 .SetEventAttribute("challengeId", challengeID)
                                 .Send(response => {
                                     if(response.Errors != null) {
                                         if (error != null) error.Invoke(response.Errors.JSON);
                                     } else {
                                         if(success != null) {
                                             if (response.ScriptData != null && response.ScriptData.ContainsKey("gameData")) {
                                                 gameInstance instance = JsonUtility.FromJson<gameInstance>(response.ScriptData.GetGSData("gameData").JSON);
                                                 instance.SetState(response.ScriptData.GetGSData("gameData").GetString("state"));
                                                 success.Invoke(instance);
                                             }
                                             else success.Invoke(null);
                                         }
                                     }
                                 });
        }
        /// <summary>
        /// Sends a pass move for the challenge. Errors go to error as JSON, and success takes no
        /// data.
        /// </summary>
        public void Pass(string challengeID, Action success, Action<string> error) {
            new LogEventRequest().SetEventKey("Pass_move")
                                 .SetEventAttribute("challengeId", challengeID)
                                 .Send(response => {
                                     if(response.Errors != null) {
                                         if (error != null) error.Invoke(response.Errors.JSON);
                                     } else {
                                         if(success != null) success.Invoke();
                                     }
                                 });
        }
        /// <summary>
        /// Gives up the challenge. This follows the same callback pattern as Pass.
        /// </summary>
        public void Capitulate(string challengeID, Action success, Action<string> error) {
            new LogEventRequest().SetEventKey("Capitulate")
                                 .SetEventAttribute("challengeId", challengeID)
                                 .Send(response => {
                                     if(response.Errors != null) {
                                         if (error != null) error.Invoke(response.Errors.JSON);
                                     } else {
                                         if(success != null) success.Invoke();
                                     }
                                 });
        }
        /// <summary>
        /// Uses the attribute key ChallengeId with a capital C, unlike the challengeId used by most
        /// other events here; each key must match what its server event reads.
        /// </summary>
        public void LoseByTimeLimitChallenge(string challengeID)
        {
            new LogEventRequest().SetEventKey("OnLoseByTimeLimit")
                                 .SetEventAttribute("ChallengeId", challengeID)
                                 .Send(response => {
                                     if (response.Errors != null)
                                     {
                                         Debug.Log("OnLoseByTimeLimit error:" + response.Errors.JSON);
                                     }
                                     else
                                     {
                                         Debug.Log("Successfully lose by time limit");
                                     }
                                 });
        }
        /// <summary>
        /// Sends a move as script data. success gets a new, mostly empty gameInstance holding only
        /// lastMove and state, so callers must merge it into the game they already have.
        /// </summary>
        public void DoTurn(string challengeID, PlayerMove turnData, Action<gameInstance> success, Action<string> error) {
            new LogEventRequest().SetEventKey("turn")
                                 .SetEventAttribute("challengeId", challengeID)
                                 .SetScriptData(new GSRequestData(JsonUtility.ToJson(turnData)))
                                 .Send(response => {
                                     if(response.Errors != null) {
                                         if (error != null) error.Invoke(response.Errors.JSON);
                                         Debug.Log("Error: " + response.Errors.JSON);
                                     } else {
                                         if(success != null) {
                                             gameInstance newInstance = new gameInstance();
                                             newInstance.gameData = new GameData();
                                             newInstance.gameData.lastMove = JsonUtility.FromJson<LastMove>(response.ScriptData.GetGSData("lastMove").JSON);
                                             newInstance.SetState(response.ScriptData.GetString("state"));
                                             success.Invoke(newInstance);
                                         }
                                     }
                                 });
        }

        /// <summary>
        /// Reports the remaining turn time for a challenge; the result is only logged.
        /// </summary>
        public void UpdateTurnTimeLeftData(string challengeId, int timeLeft) {
            new LogEventRequest().SetEventKey(Constants.OnTurnTimeLeftUpdate)
                                 .SetEventAttribute("ChallengeId", challengeId)
                                 .SetEventAttribute("TimeLeft", timeLeft)
                                 .Send(response => {
                                     if(response.Errors != null) {
                                         Debug.Log("UpdateTurnTimeLeftData error: " + response.Errors.JSON);
                                     } else {
                                         Debug.Log("TurnTimeLeft updated successfully");
                                     }
                                 });
        }

        /// <summary>
        /// success runs without a null check when the server accepts the open event; failures are
        /// only logged.
        /// </summary>
        public void On7x7ChallengeOpen(string challengeId, Action success) {
            new LogEventRequest().SetEventKey(Constants.On7x7ChallengeOpen)
                                 .SetEventAttribute("ChallengeId", challengeId)
                                 .Send(response => {
                                     if(response.HasErrors) {
                                         Debug.Log("On7x7ChallengeOpen failed: " + response.Errors.JSON);
                                     } else {
                                         success();
                                     }
                                 });
        }
        /// <summary>
        /// On success, passes challengeExpiresAfterOpen and currentTime from the reply, in that
        /// order; both keys must be present.
        /// </summary>
        public void On7x7ChallengeResume(string challengeId, Action<long, long> success) { //return challengeExpiresAfter
            new LogEventRequest().SetEventKey(Constants.On7x7ChallengeResume)
                                 .SetEventAttribute("ChallengeId", challengeId)
                                 .Send(response => {
                                     if(response.HasErrors) {
                                         Debug.Log("On7x7ChallengeResume failed: " + response.Errors.JSON);
                                     } else {
                                         if(success != null) success(response.ScriptData.GetLong("challengeExpiresAfterOpen").Value, response.ScriptData.GetLong("currentTime").Value);
                                     }
                                 });
        }
        /// <summary>
        /// Handles GameSparks script messages. Messages without data or an ExtCode are ignored and
        /// are not marked used.
        /// </summary>
        public void ScriptMessageReceived(ScriptMessage message)
        {
            if (message.Data != null && message.ExtCode != null)
            {
                string mess = message.Data.JSON;
                Debug.Log(mess);
                // Every handled message first triggers a full challenge refresh, whatever its
                // ExtCode.
                GetChallenges();
                switch (message.ExtCode)
                {
                    case "Accepted"://отправил тот кта вызвал
                        // Looks up the accepted game in the locally loaded sessions list to choose
                        // the analytics event by field size.
                        gameInstance instanceA = SessionsController.Instance.sessions.Find(x => x._id == message.Data.GetString("_id"));
                        if (instanceA.fieldSize == 7)
                        {
                            AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.Game7x7Started);
                        }
                        else if (instanceA.fieldSize == 11)
                        {
                            AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.Game11x11Started);
                        }
                        break;
                    case "Challenged"://отправил тот кого вызвали
                        // The whole message data is parsed as the new challenge and handed to
                        // challengeReceivedCallback.
                        gameInstance instanceDATA = JsonUtility.FromJson<gameInstance>(mess);
                        if (challengeReceivedCallback != null) challengeReceivedCallback(instanceDATA);
                        break;
                    case "transition":
                        if (challengeUpdate != null) challengeUpdate(message.Data.GetString("challengeId"));
                        break;
                    case "Declined"://игрко отказался принять вызов
                        if (challengeUpdate != null) challengeUpdate(message.Data.GetString("challengeId"));
                        break;
                    case "Pass":
                        if (challengeUpdate != null) challengeUpdate(message.Data.GetString("challengeId"));
                        break;
                    case "Finished":
                        break;
                    case "challengeExpired": //истекло время вызова
                        if (challengeUpdate != null) challengeUpdate(message.Data.GetString("challengeId"));
                        break;
                    case "msg_Notif":
                        if(onKnockReceived != null) onKnockReceived(message.Data.GetString("_id"), message.Data.GetGSData("data").JSON);
                        break;
                    case "Reminder":
                        break;
                    case "Challenge7x7Opened":
                        if (challengeUpdate != null) challengeUpdate(message.Data.GetString("challengeId"));
                        break;
                    case "TimeBoosterBought":
                        Debug.Log("TimeBoosterBought");
                        // Triggers a second challenge refresh on top of the one made before the
                        // switch.
                        GetChallenges();
                        break;
                    case "EventEnd":
                        GLOBAL.Instance.loadTournaments();
                        break;
                    case "StarReceived":
                        // The star flag is set right away. The notification prefab is created now
                        // if setups are loaded, or otherwise once GLOBAL.onSetupsLoaded fires;
                        // that handler is added with += and not removed here.
                        User_View.Instance.IsStarNotificationActive = true;
                        if(GLOBAL.Instance.setupsLoaded)
                        {
                            GameObject star_notification = (GameObject)Instantiate(Resources.Load("Star Notification"), FindObjectOfType<Canvas>().transform);
                            star_notification.GetComponent<StarNotification>().SetNotificationInfo(message.Data.GetInt("StarsAmount").Value);
                        }
                        else
                        {
                            GLOBAL.onSetupsLoaded += () =>
                            {
                                GameObject star_notification = (GameObject)Instantiate(Resources.Load("Star Notification"), FindObjectOfType<Canvas>().transform);
                                star_notification.GetComponent<StarNotification>().SetNotificationInfo(message.Data.GetInt("StarsAmount").Value);
                            };
                        }
                        break;
                }
                // Every message that got this far is marked used, including ExtCodes the switch
                // does not handle.
                new UpdateMessageRequest().SetMessageId(message.MessageId).SetStatus("used").Send(null);
            }

        }

        /// <summary>
        /// Removes an id from a server-side list of the given type. success receives the updated
        /// list, or null when the reply has none.
        /// </summary>
        public void RemoveFromList(string id, string listType, Action<List<string>> success, Action<string> error) {
            new LogEventRequest().SetEventKey("RFromList")
                                 .SetEventAttribute("_id", id)
                                 .SetEventAttribute("lType", listType) //tournaments, v_goods_history
                                 .Send(s => {
                                     Debug.Log(s.JSONString);
                                     if(s.HasErrors) {
                                         if (error != null) error.Invoke(s.Errors.JSON);
                                     } else if (success != null) {
                                         if(s.ScriptData != null && s.ScriptData.ContainsKey("list")) {
                                             success.Invoke(s.ScriptData.GetStringList("list"));
                                         } else {
                                             success.Invoke(null);
                                         }
                                         
                                     }
                                 });
        }

        /// <summary>
        /// Adds an id to a server-side list of the given type. success receives the white and black
        /// lists; each is null when missing, and both are null without ScriptData.
        /// </summary>
        public void Add2List(string id, string listType, Action<List<string>, List<string>> success, Action<string> error) {
            new LogEventRequest().SetEventKey("Add2List")
                                 .SetEventAttribute("_id", id)
                                 .SetEventAttribute("lType", listType)
                                 .Send(s => {
                                     if(s.HasErrors) {
                                         if (error != null) error.Invoke(s.Errors.JSON);
                                     } else if (success != null) {
                                         List<string> white = null;
                                         List<string> black = null;
                                         if(s.ScriptData != null) {
                                             if(s.ScriptData.ContainsKey("white")) {
                                                 white = s.ScriptData.GetStringList("white");
                                             }
                                             if(s.ScriptData.ContainsKey("black")) {
                                                 black = s.ScriptData.GetStringList("black");
                                             }
                                             success.Invoke(white, black);
                                         } else {
                                              success.Invoke(null, null);
                                         }
                                         
                                     }
                                 });
        }

        public void SendReminder(string data)
        {
            // Sends a reminder for the challenge id in data, and the reply is not read.
            new LogEventRequest().SetEventKey("Remind").SetEventAttribute("challengeId", data).Send(
                s => {
                }
            );
        }
        public void SendChatMessage(ChatMessage message)
        {
            // The message type is sent as its int value, and errors are only logged.
            new LogEventRequest().SetEventKey("sendChatMessage")
                                 .SetEventAttribute("cm_type", (int)message.cm_type)
                                 .SetEventAttribute("cm_to", message.cm_to)
                                 .SetEventAttribute("cm_text", message.cm_text)
                                 .Send(response => {
                                     if(response.Errors != null) {
                                         Debug.Log("SendChatMessage Error " + response.Errors.JSON);
                                     }
                                 });
        }

        /// <summary>
        /// Loads chat messages from the result list. success receives an empty list when there are
        /// none.
        /// </summary>
        public void GetChatMessages(Action<List<ChatMessage>> success, Action<string> error) {
            new LogEventRequest().SetEventKey("getChatMessage")
                                 .Send(response => {
                                     if(response.Errors != null) {
                                         if(error != null) error.Invoke(response.Errors.JSON);
                                     } else {
                                         if(success != null) {
                                             List<ChatMessage> messes = new List<ChatMessage>();
                                             if(response.ScriptData != null && response.ScriptData.ContainsKey("result")) {
                                                 List<GSData> cMesses = response.ScriptData.GetGSDataList("result");
                                                 if(cMesses != null) {
                                                     foreach(GSData cMessData in cMesses) {
                                                         ChatMessage newMess = JsonUtility.FromJson<ChatMessage>(cMessData.JSON);
                                                         messes.Add(newMess);
                                                     }
                                                 }
                                             }
                                             success(messes);
                                         }
                                     }
                                 });
        }
        public void GiveAway(string type, int amount, int powerAmount)
        {
            // Grants a reward of the given type and amount. The analytics event and onLogin run
            // whether or not the server reported errors.
            new LogEventRequest()
                .SetEventKey("GAway")
                .SetEventAttribute("reward", type)
                .SetEventAttribute("amount", amount)
                .SetEventAttribute("powerAmount", powerAmount)
                .Send((s) => {
                    if (s.HasErrors)
                    {
                        Debug.Log(s.Errors.JSON);
                    }
                    AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.Chance_Chips);
                    if(onLogin != null) onLogin.Invoke(this, null);
                });
        }

    }


}
