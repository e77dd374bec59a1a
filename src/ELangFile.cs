/// <summary>
/// Index of a group in Language.Groups.
/// </summary>
public enum ELangFile
{
    unitNames,
}
