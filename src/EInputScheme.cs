/// <summary>
/// Chooses between the old and the new input scheme.
/// </summary>
public enum EInputScheme
{
    Old,
    New,
}
