namespace TELVATIX
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The MK44 board's window: step rate, index prescaler, the four DRO numbers and the pin
    /// monitor.
    /// </summary>
    public partial class MK44 : BoardWindow
    {
        public MK44()
            : base(70)
        {
            comboBox1.SelectedIndexChanged += comboBox1_SelectedIndexChanged;
            textBox1.TextChanged += textBox1_TextChanged;
            textBox2.TextChanged += textBox2_TextChanged;
            textBox3.TextChanged += textBox3_TextChanged;
            textBox4.TextChanged += textBox4_TextChanged;
            textBox5.TextChanged += textBox5_TextChanged;
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            Module1.KlikkMK44();
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            Module1.IndexChange3();
        }

        private void textBox2_TextChanged(object sender, EventArgs e)
        {
            Module1.OemDroChange(0, 3);
        }

        private void textBox3_TextChanged(object sender, EventArgs e)
        {
            Module1.OemDroChange(1, 3);
        }

        private void textBox4_TextChanged(object sender, EventArgs e)
        {
            Module1.OemDroChange(4, 3);
        }

        private void textBox5_TextChanged(object sender, EventArgs e)
        {
            Module1.OemDroChange(5, 3);
        }
    }
}
