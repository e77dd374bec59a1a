/*
 * Finds the index of the last unit with the given ID, or -1 if none has it.
 */
using System.Collections.Generic;

public static class IUnitDataProviderExtensions
{
	public static int IndexOf( this List<IUnitDataProvider> units, uint id )
	{
		for( int i = units.Count - 1; i >= 0; --i )
		{
			if( units[i].ID == id )
			{
				return i;
			}
		}
		return -1;
	}
}
