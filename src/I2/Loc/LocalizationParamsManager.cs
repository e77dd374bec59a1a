/*
 * Keeps per-object name/value pairs that localized text can use as parameters. Setting a value
 * updates the first entry with the same name or adds a new one. Unless told not to, it then makes
 * the Localize component on the same object refresh its text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager 
	{
		[Serializable]
		public struct ParamValue
		{
			public string Name;
			public string Value;
		}
		
		[SerializeField]
		public List<ParamValue> _Params = new List<ParamValue>();

		public string GetParameterValue(string ParamName)
		{
			// A linear search returns the first match. A name that is not found gives null.
			if(_Params != null)
				for (int i = 0, imax = _Params.Count; i<imax; ++i)
				{
					ParamValue p = _Params[i];
					if (p.Name==ParamName)
						return _Params[i].Value;
				}
			
			return null;
		}

		public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
		{
			bool shouldAdd = true;
			
			for (int i = 0, imax = _Params.Count; i<imax; ++i)
			{
				if (_Params[i].Name==ParamName)
				{
					// ParamValue is a struct, so the copy has to be written back into the list for
					// the change to stay.
					ParamValue p = _Params[i];
					p.Value = ParamValue;
					_Params[i] = p;
					shouldAdd = false;
					break;
				}
			}
			
			if (shouldAdd)
				_Params.Add( new ParamValue(){Name=ParamName, Value=ParamValue} );
			
			if (localize)
				OnLocalize();
		}
		
		public void OnLocalize(){
			Localize l = GetComponent<Localize>();
			if (l!=null)
				l.OnLocalize(true);
		}

	}
}
