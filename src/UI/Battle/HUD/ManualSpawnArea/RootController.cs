/*
 * Builds and positions the HUD for a manual spawn area, and holds the slot component its grid
 * uses. Create instantiates the prefab under the battle UI's spawn-area parent. It then computes a
 * height-adjusted anchor near the area and subscribes to camera changes, so the HUD keeps
 * following that point until Destroy unsubscribes. UpdateContent passes counts to the slot grid
 * and writes them as "filled/total" text. Each Slot toggles a child object to show whether it is
 * filled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.HUD.ManualSpawnArea
{
    public class RootController : MonoBehaviour
    {
        [SerializeField] private SlotContainer slots = null;
        // text: {filled}/{total}
        [SerializeField] private Text briagadesCount = null;

        private Vector3 pos3d;

        public void UpdateContent(int totalCount, int filledCount)
        {
            slots.UpdateContent(totalCount, filledCount);
            // For example, filledCount 2 and totalCount 5 produce "2/5".
            briagadesCount.text = filledCount.ToString() + '/' + totalCount.ToString();
        }

        public void Destroy()
        {
            CameraController.instance.OnCameraChanged -= UpdatePosition;
            Destroy(gameObject);
        }

        private void UpdatePosition()
        {
            var p = RuntimeVars.sceneCamera.WorldToScreenPoint(pos3d);
            // The z value from WorldToScreenPoint is the depth from the camera, so it is zeroed
            // before x and y are used as the UI position.
            p.z = 0f;
            transform.position = p;
        }

        public static RootController Create(global::ManualSpawnArea spawnArea)
        {
            var go = Resources.Load<GameObject>("GUI/Prefabs/HUD/ManualSpawnArea");
            go = Instantiate(go);

            go.transform.SetParent(BattleUIController.instance.level0.manualSpawnAreaParent, false);

            var controller = go.GetComponent<RootController>();

            // The anchor is moved along world z by the area's local z scale from its center, then
            // raised to height 75 by the terrain adjustment.
            controller.pos3d = spawnArea.transform.position + new Vector3(0f, 0f, spawnArea.transform.localScale.z);
            TerrainController.instance.AdjustHeight(ref controller.pos3d, 75f);
            CameraController.instance.OnCameraChanged += controller.UpdatePosition;
            controller.UpdatePosition();

            // This is the same component already configured as controller.
            return go.GetComponent<RootController>();
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Slot : MonoBehaviour
    {
        [SerializeField] private GameObject filledGo = null;

        private RectTransform _rectTransform;
        public RectTransform rectTransform
        {
            get
            {
                // Looked up once on first access and cached.
                if (_rectTransform == null)
                {
                    _rectTransform = GetComponent<RectTransform>();
                }

                return _rectTransform;
            }
        }

        public bool Filled
        {
            get
            {
                // Reads the child's own active flag, so it reports the stored state even when the
                // slot itself is hidden.
                return filledGo.activeSelf;
            }

            set
            {
                filledGo.SetActive(value);
            }
        }
    }
}
