namespace Rentatia.Resources
{
    /// <summary>
    /// FichaOfertaPage imports this class with using static; that page uses none of its members.
    /// </summary>
    public static class Utils
    {
    }
}
