/*
 * Ties an FAQ list button to FAQManager: it opens the answer numbered Name, and RefrashList hides
 * it when it is an answer entry.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Galranix
{
    public class FaqBtnsViewer : MonoBehaviour
    {
        public bool isAnswer;
        public int Name;

        public void RefrashList()
        {
            // Answer entries are hidden, and all other entries are shown again.
            gameObject.SetActive(!isAnswer);
  
        }

        public void OnEnable()
        {
        }


        public void OpenMyAnswer()
        {
            FAQManager.Instance.OpenAnswer(Name);
        }
    }
}
