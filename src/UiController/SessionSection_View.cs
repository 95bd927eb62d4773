/*
 * Lists the player's game sessions under one filter tab and shows a count on each tab.
 * ShowSessions rebuilds the list from SessionsController's sessionsDic, sorting each game into one
 * of five filter types and spawning a view only for games of the current filter. Once OnEnable has
 * subscribed it to onSessionUpdated, it reruns on every update. SetFiltering changes the filter
 * and refreshes every tab's selected state before rebuilding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
namespace Galranix {
	public class SessionSection_View : MonoBehaviour {
		public SessionGame_View prefab;
		public RectTransform sessionsParent;
		
		public List<SessionTab> tabs = new List<SessionTab>();

		public SessionFilterType filterType = SessionFilterType.incomeInvite;
		public Text tabDescription;
		
		/// <summary>
		/// True only while ShowSessions is subscribed to onSessionUpdated, so OnDisable removes
		/// only what OnEnable added.
		/// </summary>
		bool connected;

		/// <summary>
		/// Clears the controller's current game, then selects tabs[1] and then tabs[0] through
		/// UpdateGames, so tabs must hold at least two entries and the first tab ends up selected.
		/// </summary>
		public void Start(){
			SessionsController.Instance.currentGame=null;
			SetFiltering(tabs[1]);
			UpdateGames();
		}

		public void OnEnable() {
			if (SessionsController.Instance) {
				SessionsController.Instance.onSessionUpdated += ShowSessions;
				ShowSessions();
				connected = true;
			}
		}
		public void OnDisable() {
			if (connected && SessionsController.Instance) {
				SessionsController.Instance.onSessionUpdated -= ShowSessions;
				connected = false;
			}
		}
		public void UpdateGames(){
			SetFiltering(tabs[0]);
			ShowSessions();
		}
		public void SetFiltering(SessionTab tabik) {
			filterType = tabik.state;
			foreach(SessionTab tab in tabs){
				tab.SetActiveTab(tabik.state);
			}
			tabDescription.text = SmartLocalization.LanguageManager.Instance.GetTextValue("SessionsTabs/" + filterType.ToString());
			ShowSessions();
		}
		public void RemoveAllFinished() {			
			SessionsController.Instance.CloseALLChallenge();
			ShowSessions();
		}
		/// <summary>
		/// Waits one frame so the decline runs after ShowSessions has finished enumerating
		/// sessionsDic; the key check skips ids removed in the meantime.
		/// </summary>
		IEnumerator CloseWithDelay(string id){
			yield return null;
			if (SessionsController.Instance.sessionsDic.ContainsKey(id))
				SessionsController.Instance.DeclineChallenge(id);
		}
		public void ShowSessions() {
			ClearSessionsField();
			// Every type starts at zero so a tab with no games still gets a count.
			Dictionary<SessionFilterType, int> counterDic = new Dictionary<SessionFilterType, int>{
				{SessionFilterType.incomeInvite,0},
				{SessionFilterType.myMove,0},
				{SessionFilterType.issued,0},
				{SessionFilterType.oppMove,0},
				{SessionFilterType.finished,0}
			};
			SessionFilterType checkingType = SessionFilterType.incomeInvite;
			foreach (KeyValuePair<string, gameInstance> session in SessionsController.Instance.sessionsDic) {
				gameInstance game = session.Value;
				// preSet games are neither counted nor shown.
				if (game.gameState == GameState.preSet) {
					////// close game without interaction with player
					StartCoroutine(CloseWithDelay(game._id));
					continue;
				} else {
					if (game.gameState == GameState.RUNNING) {
						// игра в работе
						if (game.expires > 0) {
							if (game.nextPlayer == UserManager.myInfo.userId) {
								// хочу сделать ход
								checkingType = SessionFilterType.myMove;
								counterDic[checkingType] += 1;
								if (filterType == checkingType) {
									SetSessionGO(game);
								}
							} else {
								// жду ход оппонента
								checkingType = SessionFilterType.oppMove;
								counterDic[checkingType] += 1;
								if (filterType == checkingType) {
									SetSessionGO(game);
								}
							}
						}
					} else {
						// Outside RUNNING, COMPLETED games go to finished; only ISSUED games
						// challenged by this user are issued, and any other state with expires
						// above zero counts as an incoming invite.
						if (game.gameState == GameState.COMPLETED) {
							checkingType = SessionFilterType.finished;
							counterDic[checkingType] += 1;
							if (filterType == checkingType) {
								SetSessionGO(game);
							}
						}
						// вызов на игру от меня самого(нулевая статусная игра)
						else {
							if (game.challenger._id == UserManager.myInfo.userId && game.gameState == GameState.ISSUED) {
								if (game.expires > 0) {
									checkingType = SessionFilterType.issued;
									counterDic[checkingType] += 1;
									if (filterType == checkingType) {
										SetSessionGO(game);
									}
								}
							} else {
								// вызов на игру ко мне(нулевая статусная игра)
								if (game.expires > 0) {
									checkingType = SessionFilterType.incomeInvite;
									counterDic[checkingType]+=1;
									if (filterType == checkingType) {
										SetSessionGO(game);
									}
								}
							}
						}
					}
				}
			}

			
			for (int addPointer = 0; addPointer < tabs.Count; addPointer++) {
				// Each tab's state must be one of the five keys above, or the lookup throws.
				tabs[addPointer].SetAmount(counterDic[tabs[addPointer].state]);
			}
			/// сортировка, чтобы последняя игра была сверху
			List<GameObject> gameObjects = new List<GameObject>();
			foreach (Transform go in sessionsParent.transform) {
				gameObjects.Add(go.gameObject);
			}
			// Finished games are ordered newest endTime first, the others by ascending moveTimer,
			// and SetSiblingIndex applies that order to the layout, e.g. moveTimers 30, 10, 20 end
			// up as 10, 20, 30 from the top.
			if (gameObjects.Count > 1) {
				if (filterType.Equals(SessionFilterType.finished)) {
					gameObjects = gameObjects.OrderByDescending(x => x.GetComponent<SessionGame_View>().game.endTime).ToList();
				}
				else {
					gameObjects = gameObjects.OrderBy(x => x.GetComponent<SessionGame_View>().game.moveTimer).ToList();
				}
				for (int i = 0; i < gameObjects.Count; i++) {
					gameObjects[i].transform.SetSiblingIndex(i);
				}
			}
		}
		void SetSessionGO(gameInstance game) {
			SessionGame_View newGame;
			newGame = Instantiate (prefab, sessionsParent);
			newGame.Init (game);
						
		}
		
		/// <summary>
		/// Unity's Destroy is deferred to the end of the frame, so these children stay under
		/// sessionsParent until then.
		/// </summary>
		void ClearSessionsField(){
			if (sessionsParent != null) {
				for (int i = 0; i < sessionsParent.childCount; i++) {
					Destroy (sessionsParent.GetChild (i).gameObject);
				}
			}
		}

		public void OpenNewGameWindow()
		{
			NewGameWindow.Instance.Show();
			Tutorial.ActionTutorial("newGameWindow");
		}
	}
}
