/*
 * Selectable save slot that confirms saving and gives its slot and file names.
 */
namespace UI.Shared.SaveGame
{
    public interface ISelectableElement : global::iSelectable
    {
        void SaveConfirm();

        string SlotName { get; }

        string FileName { get; }
    }
}
