namespace Rentatia
{
    /// <summary>
    /// Selects which borders apply: all, the right ones or the left ones.
    /// </summary>
    public enum Borders
    {
        Todos,
        Derechos,
        Izquierdos
    }
}
