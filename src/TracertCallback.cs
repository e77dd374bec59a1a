/// <summary>
/// Callback receiving an integer result and a data string.
/// </summary>
public delegate void TracertCallback (int result, string data);
