/*
 * Holds icons in a dictionary keyed by EPenIconId; each CIcon carries only a name and an id.
 */
using System.Collections.Generic;

namespace galvadex.Client
{
	public class CIconList
	{
		// Variables

		private Dictionary<EPenIconId, CIcon> _icons;

		// Constructors

		public CIconList ()
		{
			this._icons = null;
		}

		// Property Definitions

		public Dictionary<EPenIconId, CIcon> icons { get { return this._icons; } }

		// Member functions
		public void Load(string sDLLFileName)
		{
			// The dictionary stays null until Load first runs; repeated calls reuse the existing
			// pinPenIcon24x entry and only reset its name.
			if (this._icons == null) this._icons = new Dictionary<EPenIconId, CIcon>();
			if (!this._icons.ContainsKey(EPenIconId.pinPenIcon24x)) this._icons[EPenIconId.pinPenIcon24x] = new CIcon();
			this.icons[EPenIconId.pinPenIcon24x].name = "";

			return;
		}
	}

	public class CIcon
	{
		// Variables

		private string _sName;
		private string _sId;

		public CIcon () { }

		// Property Definitions

		public string name
		{
			get { return this._sName; }
			set { this._sName = value; }
		}

		public string id
		{
			get { return this._sId; }
			set { this._sId = value; }
		}
	}
}
