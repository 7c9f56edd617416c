/*
 * Holds one object code, the profile it belongs to, and a use count that starts at 1. A missing
 * profile is taken from the active profile, and Comb joins profile and code into one key.
 */
using System;

#nullable enable

namespace braraVia.StadtCAD
{
	///////////////////////////////////////////////////////////////
	//						S T A D T   C O D E
	///////////////////////////////////////////////////////////////
	public class ScCode
	{
		private string	_Code	= "";
		private string	_Prof	= "";
		private int		_Count	= 0;

		public string			Code		{ get { return this._Code; } }
		public string			Prof		{ get { return this._Prof; } }
		public string			ProfName	{ get { return ObjectProfiles.NameOf(this.Prof); } }
		public int				Count		{ get { return this._Count; } }
		/// <summary>
		/// The key is the profile, a bar, then the code. For example, profile P and code 12 give
		/// "P|12". ScCodes finds and sorts entries by this key.
		/// </summary>
		public string			Comb		{ get { return _Prof + "|" + _Code; } }

		public ScCode(string strCode) : this(null, strCode) { }
		public ScCode(string? strProf, string strCode)
		{
			Replace(strProf, strCode);	_Count = 1;
		}

		public int				Increase() { return this._Count += 1; }
		/// <summary>
		/// The count stops at zero, so further calls leave it at 0.
		/// </summary>
		public int				Decrease() { if (this._Count >= 1)  _Count -= 1;  return this._Count; }
		public void				Replace(string? strProf, string strCode)
		{
			bool	IsEmpty = strProf == null || strProf == "";

			if (IsEmpty) strProf = ObjectProfiles.ActiveProfileID;
			if (strCode == null) strCode = "";

			this._Prof	= strProf;
			this._Code	= strCode;
		}
		public override string	ToString() { if (this.Code != null && this.Prof != null) return braraVia.Properties.Version.Name + "-Objekt " + this.Code + " in " + this.Prof; else return base.ToString(); }
	}
}
