namespace TELVATIX
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The 5-port board's window: step rate, index prescaler, the four DRO numbers and the pin
    /// monitor.
    /// </summary>
    public partial class UC3005LPT : Form
    {
        internal TextBox textBox1, textBox2, textBox3, textBox4, textBox5;
        internal ComboBox comboBox1;
        internal DataGridView monitorGrid;

        public UC3005LPT()
        {
            TextBox[] t = { textBox1 = new TextBox(), textBox2 = new TextBox(), textBox3 = new TextBox(), textBox4 = new TextBox(), textBox5 = new TextBox() };
            for (int i = 0; i < 5; i++)
            {
                t[i].SetBounds(10 + i * 70, 40, 60, 20);
            }
            textBox1.Text = "1";
            comboBox1 = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(10, 10, 90, 21) };
            comboBox1.Items.AddRange(new object[] { "100 kHz", "50 kHz", "25 kHz" });
            comboBox1.SelectedIndex = 0;
            monitorGrid = new DataGridView { Bounds = new Rectangle(10, 70, 340, 400), ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            Controls.AddRange(t);
            Controls.AddRange(new Control[] { comboBox1, monitorGrid });
            ClientSize = new Size(360, 480);
            comboBox1.SelectedIndexChanged += comboBox1_SelectedIndexChanged;
            textBox1.TextChanged += textBox1_TextChanged;
            textBox2.TextChanged += textBox2_TextChanged;
            textBox3.TextChanged += textBox3_TextChanged;
            textBox4.TextChanged += textBox4_TextChanged;
            textBox5.TextChanged += textBox5_TextChanged;
            FormClosing += UC3005LPT_FormClosing;
        }

        private void UC3005LPT_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;
            Visible = false;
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
