namespace TELVATIX
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The 5-port board's window: step rate, index prescaler, the four DRO numbers and the pin
    /// monitor.
    /// </summary>
    public partial class UC3005LPT : BoardWindow
    {
        public UC3005LPT()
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
            Module1.Klikk5LPT();
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            Module1.IndexChange1();
        }

        private void textBox2_TextChanged(object sender, EventArgs e)
        {
            Module1.OemDroChange(0, 1);
        }

        private void textBox3_TextChanged(object sender, EventArgs e)
        {
            Module1.OemDroChange(1, 1);
        }

        private void textBox4_TextChanged(object sender, EventArgs e)
        {
            Module1.OemDroChange(4, 1);
        }

        private void textBox5_TextChanged(object sender, EventArgs e)
        {
            Module1.OemDroChange(5, 1);
        }
    }
}
