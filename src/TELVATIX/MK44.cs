namespace TELVATIX
{
    /// <summary>
    /// The MK44 board's window: step rate, index prescaler, the four DRO numbers and the pin
    /// monitor.
    /// </summary>
    public partial class MK44 : BoardWindow
    {
        public MK44()
            : base(70, Module1.KlikkMK44, Module1.IndexChange3, 3)
        {
        }
    }
}
