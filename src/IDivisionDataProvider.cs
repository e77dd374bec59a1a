/// <summary>
/// Unit data of a division made of merged brigades.
/// </summary>
public interface IDivisionDataProvider : IUnitDataProvider
{
}
