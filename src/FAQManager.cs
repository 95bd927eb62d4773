using UnityEngine;

namespace Galranix
{
    /// <summary>
    /// Справка: кнопки вопросов (FaqBtnsViewer) открывают и закрывают свои ответы
    /// </summary>
    public class FAQManager : MonoBehaviour
    {
        public static FAQManager Instance;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Toggles the answer whose Name matches and closes every other answer, so at most one
        /// answer stays open.
        /// </summary>
        public void OpenAnswer(int name)
        {
            // Inactive children are included because closed answers are inactive.
            foreach (FaqBtnsViewer item in GetComponentsInChildren<FaqBtnsViewer>(true))
            {
                if (item.isAnswer)
                    item.gameObject.SetActive(item.Name == name && !item.gameObject.activeSelf);
            }
        }
    }
}
