/// <summary>
/// Unit data of an artillery brigade.
/// </summary>
public interface IArtilleryDataProvider : IBrigadeDataProvider
{
}
