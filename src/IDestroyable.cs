/// <summary>
/// Anything that can be told to destroy itself through one method.
/// </summary>
public interface IDestroyable {
  void Destroy();
}
