namespace e
{
    /// <summary>
    /// A scene finished loading.
    /// </summary>
    public class bq
    {
    }

    /// <summary>
    /// FT, Fs, Ft and FU end the place where ads run: AdManager hands its DIGA sender over to Fx.
    /// </summary>
    public class FT
    {
    }

    public class Fs
    {
    }

    public class Ft
    {
    }

    public class FU
    {
    }
}
