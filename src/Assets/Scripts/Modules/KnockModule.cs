/*
 * Keeps the player's message dialogs (Knock, each holding knocky messages) in knockList and talks
 * to the server with GameSparks LogEventRequest event keys. Init subscribes to the server's
 * onKnockReceived, and GetData fetches the whole list, setting isDone when the reply comes. Every
 * change ends in Knocking, which passes the changed dialog to onKnocking subscribers, or null when
 * the whole list changed. Recalculate keeps lastMsg and the new-message count in step with msgs,
 * so it must run after any edit of msgs. Sends, reads and removals change local state at once
 * without waiting for the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

namespace Galranix
{
    /// <summary>
    /// Модуль сообщений (knocks): диалоги с игроками, собранные из сообщений knocky.
    /// У IServer нет запросов для них, поэтому модуль шлет LogEventRequest сам.
    /// </summary>
    public class KnockModule : Module
    {
        /// <summary>
        /// Set in Awake. The static methods GetKnock, GetKnockWith and SendKnock go through it, so
        /// they need the component to have woken.
        /// </summary>
        public static KnockModule inst;
        public static Action<Knock> onKnocking;

        public List<Knock> knockList = new List<Knock>();

        private void Awake()
        {
            inst = this;
        }

        public override void Init()
        {
            GLOBAL.Instance.currentServer.onKnockReceived += KnockReceived;
            initted = true;
        }

        public override string GetData()
        {
            isDone = false;
            // isDone stays false until the reply arrives. showWithDelay waits on it.
            new LogEventRequest().SetEventKey("GetKnocks").Send(response =>
            {
                // On an error or a missing "knocks" entry, the old list is kept. isDone is still
                // set and subscribers are still notified, so waiting coroutines do not hang.
                if (!response.HasErrors && response.ScriptData != null && response.ScriptData.ContainsKey("knocks"))
                {
                    // The list is replaced, not merged, so dialogs known only locally are dropped
                    // here.
                    knockList = new List<Knock>();
                    foreach (GSData data in response.ScriptData.GetGSDataList("knocks"))
                        knockList.Add(Parse(data.JSON));
                }
                isDone = true;
                Knocking(null);
            });
            return "Loading/Messages";
        }

        private static Knock Parse(string json)
        {
            Knock knock = JsonUtility.FromJson<Knock>(json);
            Recalculate(knock);
            return knock;
        }

        private static void Recalculate(Knock knock)
        {
            // lastMsg is the final element of msgs, or null when the dialog has no messages.
            knock.lastMsg = knock.msgs.Count > 0 ? knock.msgs[knock.msgs.Count - 1] : null;
            knock.RecalulateNewMessages();
        }

        private static void Knocking(Knock knock)
        {
            if (onKnocking != null) onKnocking(knock);
        }

        private Knock Replace(Knock knock)
        {
            // A dialog with the same _id is replaced in place and keeps its position; an unknown
            // one goes to the front.
            int index = knockList.FindIndex(x => x._id == knock._id);
            if (index >= 0)
                knockList[index] = knock;
            else
                knockList.Insert(0, knock);
            return knock;
        }

        /// <summary>
        /// Новое сообщение пришло с сервера (msg_Notif)
        /// </summary>
        private void KnockReceived(string knockId, string json)
        {
            knocky msg = JsonUtility.FromJson<knocky>(json);
            Knock knock = knockList.Find(x => x._id == knockId);
            if (knock == null)
            {
                // A push for an unknown dialog creates it locally with the sender and this player
                // as participants, placed at the front of the list.
                knock = new Knock { _id = knockId };
                knock.ids.Add(msg.sender);
                knock.ids.Add(UserManager.myInfo.userId);
                knockList.Insert(0, knock);
            }
            knock.msgs.Add(msg);
            // The message came to this player, so this player becomes the receiver.
            knock.receiver = UserManager.myInfo.userId;
            Recalculate(knock);
            Knocking(knock);
        }

        /// <summary>
        /// Загружает диалог с сервера заново
        /// </summary>
        public static void GetKnock(string knockId, Action<Knock> done = null)
        {
            new LogEventRequest().SetEventKey("GetKnock").SetEventAttribute("_id", knockId).Send(response =>
            {
                if (response.HasErrors || response.ScriptData == null || !response.ScriptData.ContainsKey("knock"))
                    return;
                Knock knock = Parse(response.ScriptData.GetGSData("knock").JSON);
                Knock held = inst.knockList.Find(x => x._id == knockId);
                // Ничего нового: остается то, что уже прочитано здесь, и экраны не оповещаются снова
                // (KnockKnock.OnKnocking сам вызывает GetKnock, иначе запросы шли бы без конца)
                if (held != null && knock.msgs.Count <= held.msgs.Count)
                    knock = held;
                else
                    Knocking(inst.Replace(knock));
                // done gets either the held dialog or the fresh one. It never runs when the
                // request fails or the reply has no "knock".
                if (done != null) done(knock);
            });
        }

        /// <summary>
        /// Диалог с игроком; новый, если его еще нет
        /// </summary>
        public static Knock GetKnockWith(string userId)
        {
            Knock knock = inst.knockList.Find(x => x.ids.Contains(userId) && x.ids.Contains(UserManager.myInfo.userId));
            if (knock == null)
            {
                // The new dialog has an empty _id and is not added to knockList. SendKnock adds
                // it, and the server reply gives it its _id.
                knock = new Knock { _id = string.Empty, receiver = userId };
                knock.ids.Add(UserManager.myInfo.userId);
                knock.ids.Add(userId);
            }
            return knock;
        }

        public static void SendKnock(Knock knock, string text)
        {
            string guy = knock.getGuy();
            // time is in milliseconds: CurrentTimeSeconds * 1000, so 90 seconds gives 90000.
            knocky msg = new knocky { msg = text, sender = UserManager.myInfo.userId, time = GLOBAL.CurrentTimeSeconds * 1000 };
            msg.visibleFor.Add(msg.sender);
            msg.visibleFor.Add(guy);
            knock.msgs.Add(msg);
            knock.receiver = guy;
            Recalculate(knock);
            // Contains compares references, so a dialog from GetKnockWith joins the list only
            // once, on its first message.
            if (!inst.knockList.Contains(knock))
                inst.knockList.Insert(0, knock);
            new LogEventRequest().SetEventKey("SendKnock")
                                 .SetEventAttribute("_id", knock._id)
                                 .SetEventAttribute("to", guy)
                                 .SetEventAttribute("msg", text)
                                 .Send(response =>
                                 {
                                     // The server's _id replaces the empty one a new dialog starts
                                     // with, and subscribers are told again.
                                     if (!response.HasErrors && response.ScriptData != null && response.ScriptData.ContainsKey("_id"))
                                         knock._id = response.ScriptData.GetString("_id");
                                     Knocking(knock);
                                 });
            // Subscribers are notified before the reply so the message shows at once. They get a
            // second notification when the reply comes.
            Knocking(knock);
        }

        public static void Read(Knock knock)
        {
            // Every message is marked read locally, this player's own messages included, before
            // the server hears of it.
            foreach (knocky msg in knock.msgs)
                msg.read = true;
            Recalculate(knock);
            new LogEventRequest().SetEventKey("ReadKnock").SetEventAttribute("_id", knock._id).Send(null);
            Knocking(knock);
        }

        public void RemoveChat(string knockId)
        {
            knockList.RemoveAll(x => x._id == knockId);
            new LogEventRequest().SetEventKey("RemoveKnock").SetEventAttribute("_id", knockId).Send(null);
            Knocking(null);
        }

        public void RemoveChatById(string userId)
        {
            Knock knock = knockList.Find(x => x.getGuy() == userId);
            if (knock != null)
                RemoveChat(knock._id);
        }

        public bool HasNew()
        {
            return knockList.Exists(x => x.newAmount > 0);
        }

        /// <summary>
        /// Есть ли непрочитанное от соперника в открытой игре
        /// </summary>
        public bool IsMessageFromOpponent()
        {
            gameInstance game = SessionsController.Instance != null ? SessionsController.Instance.currentGame : null;
            if (game == null || game.challenger == null || game.oponent == null)
                return false;
            // The opponent is whichever side of the open game is not this player.
            string opponent = game.challenger._id == UserManager.myInfo.userId ? game.oponent._id : game.challenger._id;
            return knockList.Exists(x => x.newAmount > 0 && x.getGuy() == opponent);
        }

        /// <summary>
        /// Пуш о сообщении: после загрузки показываем диалог
        /// </summary>
        public IEnumerator showWithDelay(string knockId)
        {
            // Waits until global loading is over and the dialog list has arrived, then reloads the
            // dialog and hands it to KnockKnock.ShowMessage.
            yield return new WaitUntil(() => !GLOBAL.Loading && isDone);
            GetKnock(knockId, KnockKnock.ShowMessage);
        }
    }
}
