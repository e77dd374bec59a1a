/// <summary>
/// SolidShot is 0, the ammunition a gun holds after every reload.
/// </summary>
public enum EShootType
{
    SolidShot = 0,
    Shell = 1,
    Canister = 2,
}
