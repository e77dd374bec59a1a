/*
 * Callback signature taking a unit and the sound bank whose playback completed.
 */
namespace Sound
{
    public delegate void OnSoundPlayCompleteDelegate(GOAP.UnitModel unit, SoundBankEx bank);
}
