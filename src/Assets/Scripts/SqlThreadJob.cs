/*
 * Runs one dictionary lookup on a background thread. Start launches Run, and a coroutine yields
 * WaitFor until the lookup is done. The word is upper-cased and matched exactly against WordText.
 * isSuccessful and resultWord hold the result and are valid only once WaitFor has ended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Galranix
{
    /// <summary>
    /// Слово словаря (таблица Word)
    /// </summary>
    public class Word
    {
        public string WordText;
    }

    /// <summary>
    /// Ищет слово в словаре не в главном потоке
    /// </summary>
    public class SqlThreadJob
    {
        public string wordString;
        public bool isSuccessful;
        public string resultWord;
        private volatile bool done;

        public void Start()
        {
            new Thread(Run).Start();
        }

        private void Run()
        {
            try
            {
                string word = (wordString ?? string.Empty).ToUpper();
                // Single quotes are doubled so the word stays one SQL string literal.
                List<Word> found = DBManager.wordRepository.FindCustom("select * from Word where WordText = '" + word.Replace("'", "''") + "' LIMIT 1");
                isSuccessful = found.Count > 0;
                resultWord = isSuccessful ? found[0].WordText : wordString;
            }
            catch (Exception e)
            {
                Debug.LogWarning(e.Message);
            }
            // done is set after the catch, so WaitFor ends even when the query throws;
            // isSuccessful then stays false.
            done = true;
        }

        public IEnumerator WaitFor()
        {
            while (!done)
                yield return null;
        }
    }
}
