/*
 * A serializable term reference that is translated each time it becomes a string. The RTL fields
 * are stored inverted, then inverted again when passed to the translation call.
 */
using System;
using UnityEngine;

namespace I2.Loc
{
	[Serializable]
	public struct LocalizedString
	{
		public string mTerm;
		public bool mRTL_IgnoreArabicFix;
		public int mRTL_MaxLineLength;
		public bool mRTL_ConvertNumbers;

		public override string ToString(){
			string finalString = LocalizationManager.GetTermTranslation(mTerm, !mRTL_IgnoreArabicFix, mRTL_MaxLineLength, !mRTL_ConvertNumbers );
			LocalizationManager.ApplyLocalizationParams (ref finalString, null);
			return finalString;
		}
		
		public static implicit operator string (LocalizedString s)=>s.ToString();
		/// <summary>
		/// A plain string only sets the term. The other fields stay at their defaults, which turn
		/// the RTL fix on with a line length of 0.
		/// </summary>
		public static implicit operator LocalizedString (string term)=>new LocalizedString{mTerm=term};
	}
}
