/// <summary>
/// Unit data of an infantry brigade.
/// </summary>
public interface IInfantryDataProvider : IBrigadeDataProvider
{
}
