/*
 * Holds a list of named descriptions set in the Inspector and shows the one at a given index in an
 * alert popup.
 */
using Galranix;
using System.Collections.Generic;
using UnityEngine;
namespace Galranix
{
    [System.Serializable]
    public class DesParam
    {
        public string name;
        public string des;
    }

    public class Description_popUp_View : MonoBehaviour
    {
        [SerializeField]
        public List<DesParam> Descriptions = new List<DesParam>();

        public void ShowDescription(int AchNum)
        {
            // AchNum must be a valid index into Descriptions.
            if (Descriptions[AchNum] != null)
            {
                Alert.ShowAlert(Descriptions[AchNum].des);
            }
        }
    }
}
