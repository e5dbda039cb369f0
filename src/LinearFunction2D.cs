/// <summary>
/// Maps values linearly from one range onto another. Redefine stores the slope and intercept so
/// that fInMin maps to fOutMin and fInMax maps to fOutMax. For example, (0,10) onto (0,100) maps 5
/// to 50.
/// </summary>
public class LinearFunction2D
{
    private float _fA = 0.0f;
    private float _fB = 0.0f;

    public LinearFunction2D()
    {
        Redefine(0.0f, 1.0f, 0.0f, 1.0f);
    }

    public LinearFunction2D(float fInMin, float fInMax, float fOutMin, float fOutMax)
    {
        Redefine(fInMin, fInMax, fOutMin, fOutMax);
    }

    public void Redefine(float fInMin, float fInMax, float fOutMin, float fOutMax)
    {
        _fA = (fOutMin - fOutMax) / (fInMin - fInMax);
        _fB = fOutMin - fInMin * _fA;
    }

    public float GetValueAt(float fVariable)
    {
        return _fA * fVariable + _fB;
    }
}
