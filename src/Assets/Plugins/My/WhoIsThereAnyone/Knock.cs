using UnityEngine;
using System;
using System.Collections.Generic;

namespace Galranix
{
	/// <summary>
	/// Msgs короче в котором хранятся сообщения этого окна(карточки)
	/// ids - тут все ID которые участвоали в обмене с этим получателем или отправителем 
	/// _id это id карточки
	/// updateNeeded нужно ли обновлять при след парсинге
	/// </summary>

	[System.Serializable]
	public class Knock
	{
		public string _id="none";
		public List<string> ids =new List<string>();
		public List<knocky> msgs = new List<knocky>();
		public knocky lastMsg;
		public bool updateNeeded=true;
		public int newAmount;
		public string receiver;
		public bool read;

		public Knock()
		{

		}

		public string getGuy()
		{
			foreach (string guy in this.ids) 
			{
				if (UserManager.myInfo.userId != guy) {
					return guy;
				}
			}
			return null;
		}

		public void RecalulateNewMessages()
		{
			read = true;
			newAmount = 0;
			if (receiver == UserManager.myInfo.userId)
			{
				if (msgs != null && msgs.Count > 0)
				{
					for (int j = msgs.Count - 1; j >= 0; j--)
					{
						if (msgs[j].sender != UserManager.myInfo.userId)
						{
							if (!msgs[j].read)
							{
								newAmount++;
								read = false;
							}
						}
						else
						{
							break;
						}
					}
				}
			}
		}

	}
}
