/*
 * Selectable army-order element that can add its units to a units list and exposes its GameObject.
 */
using UnityEngine;

namespace UI.Battle.General.Deployment.ArmyOrder
{
    public interface ISelectableElement : global::iSelectable
    {
        void AddUnits(UI.Battle.General.Deployment.UnitsList.RootController unitsList);

        GameObject gameObject { get; }
    }
}
