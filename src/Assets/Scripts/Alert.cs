/*
 * Runs a single on-screen alert box fed by a static queue of pending messages. ShowAlert stores a
 * CallObject keyed by its text, registers the dialog with GLOBAL, and asks the lazily created
 * instance to show. Show picks the highest-priority pending entry, removes it from the queue and
 * displays it. Confirm and Close run the entry's callback and then call Show again to move to the
 * next entry. When the queue is empty the object deactivates, and OnDisable unregisters the
 * dialog.
 */
using System;
using System.Collections.Generic;
using GameSparks.Core;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Galranix
{
    public class Alert : MonoBehaviour
    {
        private static Alert instance;
        private bool showing = false;
        private CallObject currentCallObject;
        [SerializeField] Image top;

        [SerializeField] Text messageTxt;
        [SerializeField] Button confirmBTN;
        [SerializeField] Button declineBTN;
        private static string lastMessage;
        [SerializeField] List<Sprite> topColrs = new List<Sprite>();

        /// <summary>
        /// On first access it loads the "AlertManager" prefab from Resources and instantiates it
        /// under the first Canvas found. If the prefab is missing, null is returned.
        /// </summary>
        private static Alert Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Resources.Load<Alert>("AlertManager");
                    if (instance != null)
                    {
                        instance = Instantiate(instance, FindObjectOfType<Canvas>().transform);
                    }

                }
                return instance;
            }
        }

        /// <summary>
        /// Null or empty text is ignored. Priority is clamped to 0..3 because it later indexes
        /// topColrs, so that list needs four sprites.
        /// </summary>
        public static void ShowAlert(string text, bool Uselocalizer = true, int priority = 0, Action agree = null, Action cancel = null)
        {
            Debug.Log(text);
            if (!string.IsNullOrEmpty(text))
            {
                CallObject data = new CallObject(text, Uselocalizer, agree, cancel, Mathf.Clamp(priority, 0, 3));
                // Keying by text means that queuing the same message twice replaces the earlier
                // entry and its callbacks.
                alertList[text] = data;
                GLOBAL.Instance.AddDialogToList(Constants.Dialog_Alert);

                Instance.Show();
            }
        }

        /// <summary>
        /// Pending alerts that have not been displayed yet. The one currently on screen has already
        /// been removed.
        /// </summary>
        static Dictionary<string, CallObject> alertList = new Dictionary<string, CallObject>();

        public void Show()
        {
            // While an alert is visible, new alerts only wait in the queue. Confirm or Close
            // clears the flag and calls Show again.
            if (showing)
                return;
            if (alertList.Count == 0)
            {
                gameObject.SetActive(false);
                return;
            }
            transform.SetAsLastSibling();
            gameObject.SetActive(true);

            showing = true;
            currentCallObject = null;
            var loudPriority = -1;
            // The strict comparison keeps the first entry met at a given priority, in dictionary
            // enumeration order.
            foreach (var call in alertList)
            {
                if (loudPriority < call.Value.priority)
                {
                    currentCallObject = call.Value;
                    loudPriority = call.Value.priority;
                }
            }
            // The decline button only appears when the alert was given a cancel action.
            declineBTN.gameObject.SetActive(currentCallObject.cancel != null);
            if (currentCallObject.localizer)
                messageTxt.text = LanguageManager.Instance.GetTextValue(currentCallObject.text);
            else
                messageTxt.text = currentCallObject.text;
            lastMessage = currentCallObject.text;
            alertList.Remove(currentCallObject.text);
            top.sprite = topColrs[loudPriority];
        }

        /// <summary>
        /// Runs when the empty queue deactivates the box. It also resets showing so a later
        /// ShowAlert can display again.
        /// </summary>
        public void OnDisable()
        {
            GLOBAL.Instance.CheckIfLastAndRemove(Constants.Dialog_Alert, false);
            showing = false;
        }

        /// <summary>
        /// Runs the cancel callback, then shows the next queued alert or hides the box if none
        /// remain.
        /// </summary>
        public void Close()
        {
            showing = false;
            if (currentCallObject != null && currentCallObject.cancel != null)
                currentCallObject.cancel.Invoke();
            // Drops any pending entry with the text just displayed, so a re-queued copy of the
            // same message is not shown a second time.
            if (!string.IsNullOrEmpty(lastMessage) && alertList.ContainsKey(lastMessage))
                alertList.Remove(lastMessage);
            Show();
        }

        /// <summary>
        /// Same flow as Close, but runs the success callback instead.
        /// </summary>
        public void Confirm()
        {
            showing = false;
            if (currentCallObject != null && currentCallObject.success != null)
                currentCallObject.success.Invoke();
            if (!string.IsNullOrEmpty(lastMessage) && alertList.ContainsKey(lastMessage))
                alertList.Remove(lastMessage);
            Show();
        }

    }

    /// <summary>
    /// Holds one queued alert: its message or localization key, its callbacks and its clamped
    /// priority.
    /// </summary>
    public class CallObject
    {
        public string text;
        public bool localizer = true;
        public Action success;
        public Action cancel;
        public int priority;

        public CallObject(string text, bool localizer, Action success, Action cancel, int priority)
        {
            this.success = success;
            this.cancel = cancel;
            this.priority = priority;
            this.text = text;
            this.localizer = localizer;

        }
    }
}
