/*
 * Goods row for a named supply, adding nothing to Element; its type lets AddWeapon skip supply
 * rows when merging.
 */
using UnityEngine;

namespace UI.Battle.Window.BattleEnd.Goods
{
    public class SupplyElement : Element
    {
    }
}
