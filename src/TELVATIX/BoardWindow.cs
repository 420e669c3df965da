namespace TELVATIX
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// What the 5-port, MK44 and stepper windows share: the step rate, the index prescaler, the
    /// four DRO numbers and the pin monitor below the window's own controls. Each control calls
    /// the window's own handler: its step rate and prescaler checks, and OemDroChange with the
    /// window's number. Closing from the title bar only hides the window, as the demo dialog does.
    /// </summary>
    public class BoardWindow : Form
    {
        internal TextBox textBox1, textBox2, textBox3, textBox4, textBox5;
        internal ComboBox comboBox1;
        internal DataGridView monitorGrid;

        internal BoardWindow(int monitorTop, Action stepRateChanged, Action prescalerChanged, int window)
        {
            TextBox[] texts = { textBox1 = new TextBox(), textBox2 = new TextBox(), textBox3 = new TextBox(), textBox4 = new TextBox(), textBox5 = new TextBox() };
            for (int i = 0; i < 5; i++)
            {
                texts[i].SetBounds(10 + i * 70, 40, 60, 20);
            }
            textBox1.Text = "1";
            comboBox1 = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(10, 10, 90, 21) };
            comboBox1.Items.AddRange(new object[] { "100 kHz", "50 kHz", "25 kHz" });
            comboBox1.SelectedIndex = 0;
            monitorGrid = new DataGridView { Bounds = new Rectangle(10, monitorTop, 340, 470 - monitorTop), ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            Controls.AddRange(texts);
            Controls.AddRange(new Control[] { comboBox1, monitorGrid });
            ClientSize = new Size(360, 480);
            comboBox1.SelectedIndexChanged += (sender, e) => stepRateChanged();
            textBox1.TextChanged += (sender, e) => prescalerChanged();
            textBox2.TextChanged += (sender, e) => Module1.OemDroChange(0, window);
            textBox3.TextChanged += (sender, e) => Module1.OemDroChange(1, window);
            textBox4.TextChanged += (sender, e) => Module1.OemDroChange(4, window);
            textBox5.TextChanged += (sender, e) => Module1.OemDroChange(5, window);
            FormClosing += BoardWindow_FormClosing;
        }

        private void BoardWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;
            Visible = false;
        }
    }
}
