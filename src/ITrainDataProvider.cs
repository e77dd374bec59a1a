/// <summary>
/// Unit data of a train.
/// </summary>
public interface ITrainDataProvider : IUnitDataProvider
{
}
