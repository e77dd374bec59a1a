/*
 * Selectable corps content element that can refresh what it shows.
 */
namespace UI.Camp2D.Army.CorpsContent
{
    public interface iSelectableElement : global::iSelectable
    {
        void UpdateContent();
    }
}
