/*
 * Keeps a list of ScCode entries that can be grouped or filtered by profile. Entries can be found
 * by combined key or by a separate profile and code, and sorted by that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace braraVia.StadtCAD
{
	///////////////////////////////////////////////////////////////
	//				M U L T I P L E   S T A D T   C O D E S
	//						(L I S T   based)
	///////////////////////////////////////////////////////////////
	public class ScCodes : List<ScCode>
	{
		public List<string>		Profiles
		{
			get
			{
				List<string> strRet = new();
				// GroupBy keeps the order in which profiles first appear, so the result follows
				// the list order.
				if (Count > 0) strRet = this.GroupBy(oItem => oItem.Prof).Select(oNew => oNew.FirstOrDefault().Prof).ToList();
				return strRet;
			}
		}
		public ScCodes			this[string strProfile]
		{
			get
			{
				ScCodes lstRet = new();
				if (this.Count > 0) { lstRet.AddRange(this.FindAll(oItem => oItem.Prof == strProfile)); lstRet.Sort(); }
				return lstRet;
			}
		}

		public bool				Contains(string	strComb) { return Find(strComb) != null; }
		public bool				Contains(string	strProf, string strCode) { return Count > 0 && this.Any(oItem => oItem.Prof == strProf && oItem.Code == strCode); }
		public ScCode?			Find(string strComb) { return base.Find(oScObj => oScObj.Comb.Equals(strComb)); }
		/// <summary>
		/// This hides List.Sort rather than overriding it. The key ordering applies only when Sort
		/// is called through an ScCodes reference, as the profile indexer does.
		/// </summary>
		public new void Sort() { Comparison<ScCode> comparison = (oObj1, oObj2) => { return oObj1.Comb.CompareTo(oObj2.Comb); }; base.Sort(comparison); }
	}
}
