/// <summary>
/// Unit data of a ship.
/// </summary>
public interface IShipDataProvider : IUnitDataProvider
{
}
