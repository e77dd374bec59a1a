using UnityEngine;
namespace UI.Camp2D.CampContent
{
    /// <summary>
    /// The camp scenery behind the army, armory, barracks and career pages. The map and the
    /// campaign end pages hide it.
    /// </summary>
    public class RootController : MonoBehaviour
    {
        public void Show()
        {
            base.gameObject.SetActive(true);
        }
        public void Hide()
        {
            base.gameObject.SetActive(false);
        }
    }
}
