/*
 * Holds a list of ScDbObj entries, filled by handing the list to ObjectManager.Query for a
 * profile, and answers code questions about them. It produces sorted code lists padded to a common
 * width, filters by parent or by a code prefix, and finds the next unused numbered code. GetNext
 * builds on GetCategory, which uses GetFirst, GetSimilar and the padded AsList. Queryable guards
 * the queries, so an empty list gives empty lists or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace braraVia.StadtCAD
{

	///////////////////////////////////////////////////////////////
	//		M U L T I P L E   S T A D T   O B J E C T S
	//					(L I S T   based)
	///////////////////////////////////////////////////////////////
	public class ScDbObjs : List<ScDbObj>
	{
		private int _MaxCodeLength = 0;

		public bool				Empty		{ get { return this.Count == 0; } }
		public ScDbObjs			ItemsAtRoot	{ get { ScDbObjs O = new(); if (Queryable) O.AddRange(FindAll(delegate(ScDbObj oItem) { return oItem.AtRoot; })); return O; } }
		public int				MaxCodeLength
		{
			get
			{
				// The value is recomputed from the longest Code on every read, and is 0 when the
				// list is empty.
				this._MaxCodeLength = 0;
				if (Queryable) _MaxCodeLength = this.Max(oItem => oItem.Code.Length);
				return _MaxCodeLength;
			}
		}
		public bool				Queryable	{ get { return this.Count > 0; } }

		public List<string> AsList() {  if (Queryable) return this.Select(oItem => oItem.Code).ToList(); else return new List<string>(); }
		public List<string> AsList(bool doZeroFill)
		{
			List<string>	strSorted;
			
			if (Queryable)
			{
				int		nLen = this.MaxCodeLength;
				char	cVal = doZeroFill ? '0' : ' ';
				// Padding to the longest code lets codes of unequal length be compared position by
				// position. For example, with width 2 the code "3" becomes "30" or "3 " next to
				// "12".
				strSorted = this.Select(oItem => oItem.Code.PadRight(nLen, cVal)).ToList();
				strSorted.Sort();
			}
			else strSorted = new List<string>();

			return strSorted;
		}
		public ScDbObjs			Clone()
		{
			ScDbObjs	lstObjs = new();

			if (this.Queryable) lstObjs.AddRange(this);

			return lstObjs;
		}
		public bool				Contains(string strCode)
		{
			return strCode != null && strCode != "" && Queryable && this.Any(oObj => oObj.Code == strCode);
		}
		public void				CopyFrom(IEnumerable<ScDbObj> lstObjects) {	Clear(); if (lstObjects != null && lstObjects.Count() > 0) AddRange(lstObjects); }
		public void				Fill(string strProf)
		{
			ObjectProfile	oProf;

			// A null, empty or unknown profile name falls back to the active profile.
			if (strProf == null || strProf == "" || !ObjectProfiles.Exists(strProf)) oProf = ObjectProfiles.ActiveProfile;
			else oProf = ObjectProfiles.Installed[strProf];

			Fill(oProf);
		}
		public void				Fill(ObjectProfile oProf) {	ObjectManager.Query(this, oProf); }
		public string? GetCategory(string strPartOfCode)
		{
			string? strRet = null;

			if (Queryable)
			{
				strRet = GetFirst(strPartOfCode);
				if (strRet == null) strRet = GetFirst();
			}

			return strRet;
		}
		/// <summary>
		/// Space padding is used here so that TrimEnd gives back the original code.
		/// </summary>
		public string? GetFirst() { if (Queryable) return this.AsList(false).First().TrimEnd(); else return null; }
		public string? GetFirst(string strPartOfCode) { if (strPartOfCode != null && strPartOfCode != "" && this.GetSimilar(strPartOfCode).AsList(false) is { Count: > 0 } strSorted) return strSorted.First().TrimEnd(); else return null; }
		public ScDbObjs			GetItems(string? strParent)
		{
			ScDbObjs	lstObjs = new ScDbObjs();

			// IsEqual is false when either side is null, so a null parent, or a null argument,
			// matches nothing.
			if (Queryable) lstObjs.AddRange(this.Where(oObj => IsEqual(oObj.Parent, strParent)));

			return lstObjs;
		}
		public string			GetNext(string strPartOfCode)
		{
			string			strCode;
			string			strCat	= GetCategory(strPartOfCode) ?? strPartOfCode ?? "";
			string			strPref	= (strPartOfCode ?? "").TrimEnd(new char[] { '0' });
			// The digit width is the category length minus the prefix length. For example, with
			// part AB00 and codes AB01 and AB02, the category is AB01, the prefix is AB and the
			// width is 2. The loop tries AB01 and AB02, then returns AB03.
			int				nLen	= Math.Max(strCat.Length - strPref.Length, 0);
			int				nIndex	= 1;

			do
			{
				strCode = strPref + nIndex.ToString().PadLeft(nLen, '0');
				nIndex++;
			}
			while(Contains(strCode));

			return strCode;
		}
		public string? GetLast() { if (Queryable) return this.AsList(false).Last().TrimEnd(); else return null; }
		public string? GetLast(string strPartOfCode) { if (strPartOfCode != null && strPartOfCode != "" && this.GetSimilar(strPartOfCode).AsList(false) is { Count: > 0 } strSorted) return strSorted.Last().TrimEnd(); else return null; }
		public ScDbObjs			GetSimilar(string strPartOfCode)
		{
			ScDbObjs			lstObjs = new ScDbObjs();

			if (strPartOfCode != null && strPartOfCode != "" && Queryable)
			{
				// Trailing zeros are dropped, so AB00 matches codes starting with AB. A part made
				// only of zeros becomes empty and matches every code.
				strPartOfCode = strPartOfCode.TrimEnd(new char[] { '0' });
				lstObjs.AddRange(this.Where(oObj => IsSimilar(oObj.Code, strPartOfCode)));
				lstObjs.Sort((a, b) => SortItem(a, b));
			}

			return lstObjs;
		}

		#region S T A T I C   M E T H O D S
		private static bool		IsEqual(string? strA, string? strB)
		{
			if (strA != null && strB != null) return strA.ToUpper() == strB.ToUpper();
			else return false;
		}
		private static bool		IsSimilar(string? strA, string? strB)
		{
			if (strA != null && strB != null)
			{
				int			nLen;
				 
				if (strA.Length < strB.Length) nLen = strA.Length;
				else nLen = strB.Length;

				// Only the shared length is compared, ignoring case. A code shorter than the
				// pattern also matches when it is a prefix of it.
				return strA.ToUpper().Substring(0, nLen) == strB.ToUpper().Substring(0, nLen);
			}
			else return false;
		}
		private static int		SortItem(ScDbObj oA, ScDbObj oB) { return oA.Code.CompareTo(oB.Code); }

		#endregion
	}
}
