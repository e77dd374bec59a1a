/// <summary>
/// Mutable struct, so setting len or val on a copy does not change the original.
/// </summary>
internal struct BitString
{
    private int _lenVal;

    public int len
    {
        get { return _lenVal; }
        set { _lenVal = value; }
    }

    private int _valVal;

    public int val
    {
        get { return _valVal; }
        set { _valVal = value; }
    }
}
