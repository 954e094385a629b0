namespace brataVia
{
    /// <summary>
    ///     Starts the program: its resources create the bootstrapper
    /// </summary>
    public partial class App
    {
    }
}
