/*
 * Header of the brigade info page: it shows the brigade name in an editable input and handles the
 * rename, dismiss and stats-toggle buttons. Renames are written to both the saved and the selected
 * brigade data of the parent RootController.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UI.Camp2D.Army.BrigadeInfo
{
    public class Header : MonoBehaviour
    {
#pragma warning disable 649
        [SerializeField] private UnitNameInput unitNameInput;
        [SerializeField] private Button renameButton;
        [SerializeField] private Button deleteButon;
#pragma warning restore 649

        /// <summary>
        /// The parent brigade info page, found once in Awake.
        /// </summary>
        private RootController root;
        /// <summary>
        /// The state to return to when leaving the info state.
        /// </summary>
        private RootController.EState statsSavedPage;

        private void Awake()
        {
            root = GetComponentInParent<RootController>();
            // When a MultiDayController exists, renaming and dismissing are unavailable.
            if (MultiDayController.instance != null)
            {
                renameButton.gameObject.SetActive(false);
                deleteButon.gameObject.SetActive(false);
            }
        }

        private void OnEnable()
        {
            this.UpdateContent();
        }

        internal void UpdateContent()
        {
            unitNameInput.Init(root.brigade.name);
        }

        public void OnRenameClick()
        {
            // Focusing the input starts editing; OnNameChanged applies the result.
            EventSystem.current.SetSelectedGameObject(unitNameInput.gameObject);
        }

        public void OnDismissClick()
        {
            root.ShowDismissConfirmation();
        }

        public void OnNameChanged()
        {
            var name = unitNameInput.Text;
            BrigadeModelInitData savedBrigade = root.savedBrigade;
            // Both copies get the new name and lose automatic naming, so a later officer change no
            // longer renames them.
            savedBrigade.name = name;
            savedBrigade.isNameAutomatic = false;

            BrigadeModelInitData selectedBrigade = root.brigade;
            selectedBrigade.name = name;
            selectedBrigade.isNameAutomatic = false;

            // Refreshes the brigade's row in the corps list.
            MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.UpdateSelectedElement();
        }

        public void OnStatsClick()
        {
            // Toggles the view: from info it returns to the remembered state; from any other state
            // it remembers that state and shows info.
            if (root.State == RootController.EState.Info)
                root.State = statsSavedPage;
            else
            {
                statsSavedPage = root.State;
                root.State = RootController.EState.Info;
            }
        }
    }
}
