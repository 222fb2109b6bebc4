/*
 * Row data for one area, adding text fields, user ids and an Area3d to TScroll.
 */
using System.Collections.Generic;

using UnityEngine;

using Markers;

namespace Core
{
	public class AreaScroll : TScroll
	{
		public string label;
		public string descript;
		public string user;
		public List<string> userId;
		public string team;
		public string date;
		public Area3d area;

	}
}
