/*
 * UI controller offering standard mouse hints and a confirmation dialog whose callback receives an
 * EButton.
 */
using System;

namespace UI
{
    public interface IController
    {
        Controller.StandartMouseHint StandartHints { get; }

        void ShowConfirmation(string message, EButton buttons, Action<EButton> callback);
    }
}
