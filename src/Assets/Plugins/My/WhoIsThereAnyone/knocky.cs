using UnityEngine;
using System;
using System.Collections.Generic;

namespace Galranix
{
	[System.Serializable]
	public class knocky
	{
		public string _id;
		public List<string> visibleFor = new List<string> ();
		public string msg;
		public long time;
		public string sender;
		public bool read;

		public DateTime SendDate
		{
			get
			{
				return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(time);
			}
		}

		public string sendTimeString
		{
			get
			{
				DateTime tempDate=new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(time).ToLocalTime();
				string timestr = null;
				if (tempDate.Hour < 10) {
					timestr = "0" + tempDate.Hour;
				} else {
					timestr = tempDate.Hour.ToString ();
				}
				if (tempDate.Minute < 10) {
					timestr += ":0" + tempDate.Minute;
				} else {
					timestr += ":" + tempDate.Minute;
				}
				return timestr;
			}
		}

		public bool isMine
		{
			get
			{
				return UserManager.myInfo.userId == sender ;
			}
		}
	}
}
