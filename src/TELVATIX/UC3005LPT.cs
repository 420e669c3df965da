namespace TELVATIX
{
    /// <summary>
    /// The 5-port board's window: step rate, index prescaler, the four DRO numbers and the pin
    /// monitor.
    /// </summary>
    public partial class UC3005LPT : BoardWindow
    {
        public UC3005LPT()
            : base(70, Module1.Klikk5LPT, Module1.IndexChange1, 1)
        {
        }
    }
}
