namespace UI.Battle.General.MissionGoal
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Goal entry that shows one message, which its goal rewrites as it progresses.
    /// </summary>
    public class TextMessage : Base
    {
        [SerializeField]
        private Text message;

        public string Message
        {
            set { message.text = value; }
        }
    }
}
