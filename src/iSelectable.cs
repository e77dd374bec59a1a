/// <summary>
/// Anything with a readable and writable selected state.
/// </summary>
public interface iSelectable {
  bool Selected {
    get;
    set;
  }
}
