/*
 * Reserve officer row that uses the base behaviour unchanged.
 */
using GOAP;
using UnityEngine;

namespace UI.Shared.SelectOfficer
{
	class ReserveElement : OfficerElement
	{
	}
}
