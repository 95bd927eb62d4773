/*
 * Holds the UI references for one word entry: its text, its value and its button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Galranix
{
    public class WordFromList : MonoBehaviour
    {
        public Text wordStringTxt;
        public Text wordValueTxt;
        public Button btn;
    }
}
