/*
 * Holds the player's challenges and games both as a list and as a dictionary by _id, plus
 * currentGame, the game opened in the game scene. A full list from the server replaces both
 * collections, a single incoming challenge is merged into them, and an update to the open game
 * reloads it. Decline and close tell the server and drop the game locally at once, while accept
 * and capitulate fetch the whole list again through GetData. onSessionUpdated fires after changes
 * so screens can redraw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Galranix
{
    /// <summary>
    /// Модуль игровых сессий: список вызовов и игр с сервера, ответы на вызовы и открытие игры
    /// </summary>
    public class SessionsController : Module
    {
        public static SessionsController Instance;

        /// <summary>
        /// sessions and sessionsDic hold the same games. Forget and ChallengeReceived update both
        /// together.
        /// </summary>
        public List<gameInstance> sessions = new List<gameInstance>();
        public Dictionary<string, gameInstance> sessionsDic = new Dictionary<string, gameInstance>();
        public gameInstance currentGame;
        public event Action onSessionUpdated;

        /// <summary>
        /// This reads GLOBAL.Instance on every use, so GLOBAL must exist before Init.
        /// </summary>
        private IServer Server { get { return GLOBAL.Instance.currentServer; } }

        private void Awake()
        {
            Instance = this;
        }

        public override void Init()
        {
            Server.onSessionUpdated += SessionsReceived;
            Server.challengeUpdate += ChallengeUpdated;
            Server.ConnectOnChallengeReceived(ChallengeReceived);
            initted = true;
        }

        public override string GetData()
        {
            isDone = false;
            // The reply comes back through onSessionUpdated to SessionsReceived, which sets
            // isDone.
            Server.GetChallenges();
            return "Loading/Sessions";
        }

        private void SessionsReceived(List<gameInstance> games)
        {
            // The server's list is taken as is and the dictionary is rebuilt. With duplicate ids,
            // the list keeps both games while the dictionary holds the last one.
            sessions = games;
            sessionsDic = new Dictionary<string, gameInstance>();
            foreach (gameInstance game in games)
                sessionsDic[game._id] = game;
            isDone = true;
            SessionsChanged();
        }

        /// <summary>
        /// Новый вызов ко мне: показываем его сразу, до свежего списка с сервера
        /// </summary>
        private void ChallengeReceived(gameInstance game)
        {
            if (!sessionsDic.ContainsKey(game._id))
                sessions.Add(game);
            sessionsDic[game._id] = game;
            SessionsChanged();
        }

        private void SessionsChanged()
        {
            if (onSessionUpdated != null) onSessionUpdated();
        }

        /// <summary>
        /// Открытая сейчас игра изменилась на сервере: загружаем ее заново
        /// </summary>
        private void ChallengeUpdated(string challengeId)
        {
            // A change is acted on only when it is the open game and the game scene is active;
            // other changes are ignored here.
            if (currentGame != null && currentGame._id == challengeId && SceneManager.GetActiveScene().name == Constants.GameScene)
                OpenGame(currentGame);
        }

        private void Forget(string challengeId)
        {
            sessions.RemoveAll(x => x._id == challengeId);
            sessionsDic.Remove(challengeId);
        }

        public void StartChallenge(string oponentID, string language, int fieldSize, int duration, string why)
        {
            // On success the new game opens at once; errors are only logged.
            Server.StartChallenge(oponentID, language, fieldSize, duration, why, OpenGame, Debug.Log);
        }

        public void AcceptChallenge(string challengeID)
        {
            // An accepted game is not opened here; the whole list is fetched again instead.
            Server.AcceptChallenge(challengeID, game => GetData(), Debug.Log);
        }

        public void DeclineChallenge(string challengeID)
        {
            Server.DeclineChallenge(challengeID);
            Forget(challengeID);
            SessionsChanged();
        }

        public void CloseChallenge(string challengeID)
        {
            Server.RemoveChallenge(challengeID);
            Forget(challengeID);
            SessionsChanged();
        }

        public void CloseALLChallenge()
        {
            // FindAll returns a new list, so Forget can remove entries from sessions during the
            // loop. No onSessionUpdated fires afterwards.
            foreach (gameInstance game in sessions.FindAll(x => x.gameState == GameState.COMPLETED))
            {
                Server.RemoveChallenge(game._id);
                Forget(game._id);
            }
        }

        public void Capitulate(string challengeID)
        {
            Server.Capitulate(challengeID, () => GetData(), Debug.Log);
        }

        public void LoseByTimeLimit(string challengeID)
        {
            Server.LoseByTimeLimitChallenge(challengeID);
        }

        /// <summary>
        /// Берет подробности игры с сервера и открывает игровую сцену
        /// </summary>
        public void OpenGame(gameInstance game)
        {
            Server.GetChallengeDetails(game._id, details =>
            {
                // Missing details are ignored without a message; a request error shows an alert
                // instead.
                if (details == null)
                    return;
                // currentGame is set before the scene loads so the game scene can read it.
                currentGame = details;
                GLOBAL.LoadLevel(Constants.GameScene);
            }, error => Alert.ShowAlert("Error/ChallengeDataRetriveFailed", true, 1));
        }

        /// <summary>
        /// Вызов из пуша: ждем конца загрузки и открываем игру
        /// </summary>
        public IEnumerator waitForReady(gameInstance game)
        {
            yield return new WaitUntil(() => !GLOBAL.Loading && isDone);
            OpenGame(game);
        }
    }
}
