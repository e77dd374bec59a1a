/*
 * Selectable element in the units list, tied to one unit's init data.
 */
namespace UI.Battle.General.Deployment.UnitsList
{
    public interface ISelectableElement : global::iSelectable
    {
        global::UnitModelInitData Unit { get; }
    }
}
