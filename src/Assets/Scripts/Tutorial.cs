/*
 * Runs a tutorial as a sequence of step prefabs and holds per-language tutorial data. The step
 * list is loaded from Resources only while the tutorial is unfinished. Init or StartTutorial sets
 * the step index, and each call to NextStepProcess destroys the current step, advances and spawns
 * the next one. When the list runs out, it marks the tutorial finished, saves the index and loads
 * level 1. The index is kept in PlayerPrefs under "tutorStep", so a later Init resumes at the
 * saved step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Galranix
{
    /// <summary>
    /// Per-language tutorial data asset, loaded by language code from the Resources folder
    /// langConfig.
    /// </summary>
    [CreateAssetMenu(fileName = "Data", menuName = "Tutorial/List", order = 1)]
    public class LangTutorialConfig : ScriptableObject
    {
        #region Fields

        public string code = "ru";
        public List<LetterMove> letters;

        public string horizontalWord = "БЛУЗА";

        public string verticalWord = "ШТУКА";

        public List<WordLetters> firstSetOfWords;

        #endregion Fields
    }

    [System.Serializable]
    public class WordLetters
    {
        #region Fields

        public List<LetterPosition> word;

        public string wordString = "КАБЛУК";

        #endregion Fields
    }

    [System.Serializable]
    public class LetterPosition
    {
        #region Fields

        public string character;

        public int posX;

        public int posY;

        #endregion Fields
    }

    public class Tutorial : SingltonManager<Tutorial>
    {
        #region Fields

        private int curStep = -1;

        private TutorialStage stepInUse;

        private bool tutorialFinished;

        #endregion Fields

        /// <summary>
        /// Step prefabs, present only while TutorialFinished is false; code that reads it must run
        /// after the setter has loaded it.
        /// </summary>
        private TutorialStage[] steps;

        #region Properties

        public bool TutorialFinished
        {
            get
            {
                return tutorialFinished;
            }

            set
            {
                tutorialFinished = value;
                if (!value)
                {
                    // Setting the flag to false reloads the steps from Resources; setting it to
                    // true drops them.
                    steps = Resources.LoadAll<TutorialStage>("TutorialSteps").ToArray();
                }
                else
                {
                    steps = null;
                }
            }
        }

        public static LangTutorialConfig langConfig;

        #endregion Properties

        #region Methods

        public override void Init()
        {
            // Must come before the step-count check, because this assignment is what loads steps.
            TutorialFinished = false;
            curStep = PlayerPrefs.GetInt("tutorStep", 0);
            // Uses only the part of the language code before the hyphen: "en-US" loads
            // langConfig/en.
            langConfig = Resources.Load<LangTutorialConfig>("langConfig/" + SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Split('-')[0]);

            // A saved index at or past the step count means the tutorial was already completed or
            // skipped.
            if (curStep >= steps.Length)
            {
                TutorialFinished = true;
            }
            else
            {
                NextStepProcess();
            }
        }

        public static void ActionTutorial(string key)
        {
            // Forwards an action key to the running step; with no step spawned, the key is
            // ignored.
            if (Instance.stepInUse != null)
            {
                Instance.stepInUse.Action(key);
            }
        }

        public static void StartTutorial()
        {
            Instance.StartCoroutine(StartTutorialRoutine());
        }
        public static IEnumerator StartTutorialRoutine()
        {
            GLOBAL.Loading = true;
            
            AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.TutorialStarted);
            
            Instance.curStep = 0;
            Instance.TutorialFinished = false;
            PlayerPrefs.SetInt("tutorStep", Instance.curStep);

            langConfig = Resources.Load<LangTutorialConfig>("langConfig/" + SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Split('-')[0]);
            // Waits one second before spawning the first step and loading level 1.
            yield return new WaitForSeconds(1f);

            Instance.NextStepProcess();
            GLOBAL.LoadLevel(1);
            GLOBAL.Loading = false;
        }
        public static void NextStep()
        {
            Instance.NextStepProcess();
        }

        private void NextStepProcess()
        {
            if (TutorialFinished)
            {
                return;
            }

            // On the first call there is no step yet, so the saved index is spawned unchanged;
            // later calls destroy the current step and advance by one. A destroyed step compares
            // equal to null in Unity, so a restart after finishing begins at 0 instead of 1.
            if (stepInUse != null)
            {
                Destroy(stepInUse.gameObject);
                curStep++;
            }

            if (curStep >= steps.Length)
            {
                AnalyticsController.Instance.SendCustomEvent(AnalyticsCustomEvent.TutorialFinished); 

                TutorialFinished = true;
                PlayerPrefs.SetInt("tutorStep", curStep);
                GLOBAL.LoadLevel(1);
            }
            else
            {
                stepInUse = steps[curStep];
                stepInUse = Instantiate(stepInUse, transform);
            }
        }

        public void SkipTutorial()
        {
            // Expects a step to be running; the index is set past the end and saved, so the next
            // Init finishes at once.
            Destroy(stepInUse.gameObject);
            curStep = steps.Length;
            TutorialFinished = true;
            PlayerPrefs.SetInt("tutorStep", curStep);
        }

        #endregion Methods
    }
}
