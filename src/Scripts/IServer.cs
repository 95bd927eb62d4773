/*
 * Declares the backend contract the game uses. It covers connection and login, profile edits,
 * opponent search and friend lists, game sessions (challenges) and their moves, chat,
 * configuration lookups and purchases. It also defines enums for filtering sessions, splash kinds,
 * chat scope and game state. Most operations return void and report results through success and
 * error callbacks. Server-pushed changes, such as session lists and a lost connection, arrive
 * through events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galranix
{
    /// <summary>
    /// Categories for a session list: whose move it is, incoming invites, issued challenges, and
    /// finished games.
    /// </summary>
    public enum SessionFilterType
    {
        myMove,
        oppMove,
        incomeInvite,
        issued,
        finished
    }

    public enum SplashType
    {
        animation,
        spriteSheet,
        video
    }

    public enum ChatMesageType
    {
        Private,
        Clan
    }

    public enum GameState
    {
        ISSUED,                 //sent to opp
        RECEIVED,               //sent to me
        RUNNING,
        COMPLETED,
        preSet
    }

    public interface IServer
    {
        /// <summary>
        /// Push notifications from the server. challengeUpdate and onKnockReceived carry string
        /// payloads whose format is left to implementations.
        /// </summary>
        event EventHandler onConnectionLost;
        event EventHandler onLogin;
        event Action<string> challengeUpdate;
        event Action<string, string> onKnockReceived;
        event Action<List<gameInstance>> onSessionUpdated;


        void Init();
        void Connect();
        void Disconnect();
        void LoginAnonymus();
        void Login(string id,string fb_id);
        void FacebookLogin(string token, bool isRegistration);
        void FacebookLogout();
        bool CheckedConnection();
        bool IsOnline();    
        /// <summary>
        /// Takes the objects that receive the results plus a parameterless completion callback.
        /// Results can therefore come back only through those objects.
        /// </summary>
        void GetUserInfo(UserInfo userInfo, ExtraInfo userExtra,Action  data);
        void GetExtra(string id, Action<ExtraInfo> data);
        void SetName(string newName, Action success, Action<string> error);
        void SetFrame(string newFrame, Action success, Action error);
        void UpdateLanguage(string lang,Action<List<ExtraInfo>> success, Action<string> errorResponse);
        void ChangeGender(string gender, Action success, Action<string> error);

        void GetOpponents(string lang,string type,int value, Action<List<ExtraInfo>> success, Action<string> error);

        void FindByName(string name, Action<List<ExtraInfo>> success, Action<string> error);
        /// <summary>
        /// Unlike most members, this returns a texture directly instead of through a callback.
        /// </summary>
        Texture2D GetImage(string url, string gender);
        void RemoveFromList(string id, string listType, Action<List<string>> success, Action<string> error);
        void Add2List(string id, string listType, Action<List<string>,List<string>> success, Action<string> error);
        void ChangeTexture(Texture2D texture,string fileName);
        void GiftFreeSlots();
        void GetChallenges();
        void SetupsRequest(string  code,Action<Dictionary<string, LangConfig>> setups,Action<string> error);


        void GetVersion(Action<float> version, Action<string> errorResponse);

        /// <summary>
        /// Generic over the type given to the success callback, so the caller picks T to match the
        /// stored property.
        /// </summary>
        void GetProperties<T>(string property, Action<T> success, Action<string> error);

        void GetLBConfigs(Action<Dictionary<string,Lb_Config>> success, Action<string> error);

        void ConnectOnChallengeReceived(Action<gameInstance> callback);


        void StartChallenge(string oponentID, string language, int fieldSize, int duration, string why, Action<gameInstance> success, Action<string> error);
        /// <summary>
        /// Callbacks default to null, so callers may omit them. Implementations must handle null
        /// callbacks.
        /// </summary>
        void Pass(string challengeID, System.Action success = null, System.Action<string> error = null);
        void Capitulate(string challengeID, System.Action success = null, System.Action<string> error = null);
        void AcceptChallenge(string challengeID, System.Action<gameInstance> success, System.Action<string> error);
        /// <summary>
        /// Declining, losing on time and removing take no callbacks, so callers get no completion
        /// or error signal from them.
        /// </summary>
        void DeclineChallenge(string challengeID);
        void LoseByTimeLimitChallenge(string challengeID);
        void RemoveChallenge(string challengeID);
        void GetChallengeDetails(string challengeID, Action<gameInstance> success, Action<string> error);
        void DoTurn(string challengeID, PlayerMove turnData, System.Action<gameInstance> success, System.Action<string> error);
        void RemoveCap(string challengeID,LetterMove move, Action<string> success, Action<string> error);
        void SendReminder(string data);
        void DictUsed(string id, Action<bool> callback);
        void UpdateTurnTimeLeftData(string challengeId, int timeLeft);
        void On7x7ChallengeOpen(string challengeId, Action success);
        void On7x7ChallengeResume(string challengeId, Action<long, long> success);
        void GiveAway(string type, int amount, int powerAmount);
        void VideoReward(int type, int powerAmount);
        void SendChatMessage(ChatMessage message);
        void GetChatMessages(Action<List<ChatMessage>> success, Action<string> error);
        /// <summary>
        /// The error callback here takes no message, unlike most error callbacks in this interface.
        /// </summary>
        void GetProducts(Action<List<PurchaseManager.SparkProducts>> success, Action error);
        void GooglePlayBought(string receipt, string shortCode);
        void VirtualBought(string shortCode);
    }
}
