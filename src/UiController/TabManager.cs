/*
 * Keeps one tab button selected by making it non-interactable and the rest interactable, then
 * reports the index through currentTab; enabling the object selects tab 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Galranix {
	[Serializable]
	public class Itab{
		public Button btn;
		public GameObject mainGO;
		public Text label;
	}
	
	public class TabManager : MonoBehaviour {
		public Action<int> currentTab;
		public List<Itab> tabs = new List<Itab>();

		private void OnEnable () {
			SetTab(0);
		}

		public void SetTab(int current)
		{
			for (int i = 0; i < tabs.Count; i++) {
				if (current == i) {
					tabs[i].btn.interactable = false;
				}
				else{
					tabs[i].btn.interactable = true;
				}
			}
			if(currentTab!=null)
				currentTab(current);
		}
	}
}
