/*
 * Most check box states and several combo box indices on this form are copied straight into
 * matching static fields on Module1, and text edits and other selections call Module1 methods such
 * as Klikk, OemDroChange, IndexChange and EncPortPin. Those calls pass no control values, or only
 * a position number. Closing the window just hides it, so the same instance keeps its control
 * values between showings. In the grid, column 3 shows the result of Module1.CheckNegate, and the
 * choice in column 4 goes to Module1.CellFunctionChange as a list index. Module1.GridEnabledLook
 * is shared state that records how the grid is currently painted.
 */
namespace TELVATIX
{
    using System;
    using System.Drawing;
    using System.Resources;
    using System.Windows.Forms;

    public partial class XYZDemoDialog : Form
    {
        private void XYZDemoDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling the close and then hiding keeps the form object alive, so it can be shown
            // again with its settings intact; without the cancel, a user close would dispose the
            // form.
            e.Cancel = true;
            Visible = false;
        }

        public void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            Module1.Klikk();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Visible = false;
        }

        private void WindowsAlwaysOnTop_CheckedChanged(object sender, EventArgs e)
        {
            // The setting takes effect on this form at once and is also stored in
            // Module1.WinAlwOnTop, so code outside the form can read it.
            TopMost = WindowsAlwaysOnTop.Checked;
            Module1.WinAlwOnTop = WindowsAlwaysOnTop.Checked;
        }

        private void XYZDemoDialog_Load(object sender, EventArgs e)
        {
        }

        private void comboBox1_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            Module1.Klikk();
        }

        private void checkBox3_CheckedChanged(object sender, EventArgs e)
        {
            Module1.SpindleAnalogOut = checkBox3.Checked;
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            Module1.SROIn = checkBox1.Checked;
        }

        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            Module1.FROIn = checkBox2.Checked;
        }

        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so this field and the UnitAnIn and
            // UnitAnOut fields below can receive -1 as well as a list position.
            Module1.UnitAnIn1 = comboBox2.SelectedIndex;
        }

        private void comboBox3_SelectedIndexChanged(object sender, EventArgs e)
        {
            Module1.UnitAnIn2 = comboBox3.SelectedIndex;
        }

        private void comboBox4_SelectedIndexChanged(object sender, EventArgs e)
        {
            Module1.UnitAnIn3 = comboBox4.SelectedIndex;
        }

        private void comboBox5_SelectedIndexChanged(object sender, EventArgs e)
        {
            Module1.UnitAnIn4 = comboBox5.SelectedIndex;
        }

        private void comboBox6_SelectedIndexChanged(object sender, EventArgs e)
        {
            Module1.UnitAnOut1 = comboBox6.SelectedIndex;
        }

        private void comboBox7_SelectedIndexChanged(object sender, EventArgs e)
        {
            Module1.UnitAnOut2 = comboBox7.SelectedIndex;
        }

        private void comboBox8_SelectedIndexChanged(object sender, EventArgs e)
        {
            Module1.UnitAnOut3 = comboBox8.SelectedIndex;
        }

        private void comboBox9_SelectedIndexChanged(object sender, EventArgs e)
        {
            Module1.UnitAnOut4 = comboBox9.SelectedIndex;
        }

        private void textBox2_TextChanged(object sender, EventArgs e)
        {
            // The first argument is the box's position: textBox2 through textBox9 pass 0 through 7
            // in order, and the second argument is always 0 in these handlers.
            Module1.OemDroChange(0, 0);
        }

        private void textBox3_TextChanged(object sender, EventArgs e)
        {
            Module1.OemDroChange(1, 0);
        }

        private void textBox4_TextChanged(object sender, EventArgs e)
        {
            Module1.OemDroChange(2, 0);
        }

        private void textBox5_TextChanged(object sender, EventArgs e)
        {
            Module1.OemDroChange(3, 0);
        }

        private void textBox6_TextChanged(object sender, EventArgs e)
        {
            Module1.OemDroChange(4, 0);
        }

        private void textBox7_TextChanged(object sender, EventArgs e)
        {
            Module1.OemDroChange(5, 0);
        }

        private void textBox8_TextChanged(object sender, EventArgs e)
        {
            Module1.OemDroChange(6, 0);
        }

        private void textBox9_TextChanged(object sender, EventArgs e)
        {
            Module1.OemDroChange(7, 0);
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            // No text is passed, so Module1.IndexChange has to read what it needs itself;
            // textBox1_TextChanged_1 makes the same call.
            Module1.IndexChange();
        }

        private void checkBox5_CheckedChanged(object sender, EventArgs e)
        {
            Module1.DereferenceAxisOnEstop = checkBox5.Checked;
        }

        private void checkBox4_CheckedChanged(object sender, EventArgs e)
        {
            Module1.IPFE = checkBox4.Checked;
        }

        private void dataGridView1_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // The null check matters because the disabled look sets CurrentCell to null, and only
            // clicks in column 3 are handled here.
            if (dataGridView1.CurrentCell != null && dataGridView1.CurrentCell.ColumnIndex == 3)
            {
                // The boolean returned for this row decides whether the cell shows Bekapcs (true)
                // or Kikapcs (false).
                if (Module1.CheckNegate(dataGridView1.CurrentCell.RowIndex))
                {
                    dataGridView1.Rows[dataGridView1.CurrentCell.RowIndex].Cells[3].Value = Bekapcs;
                }
                else
                {
                    dataGridView1.Rows[dataGridView1.CurrentCell.RowIndex].Cells[3].Value = Kikapcs;
                }
            }
        }

        private void dataGridView1_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // RowIndex -1 is the header row, which has no cell to read.
            if (e.ColumnIndex == 4 && e.RowIndex != -1)
            {
                // IndexOf returns the position of the cell's value in the Oszlop5 item list, or -1
                // if it is not there. For example, a value equal to the third item passes 2.
                Module1.CellFunctionChange(e.RowIndex, Oszlop5.Items.IndexOf(dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Value));
            }
        }

        /// <summary>
        /// Module1.GridEnabledLook records whether the grid is drawn in its enabled look. Only a
        /// change to enabled while it is false restores normal colours; every other case,
        /// including an enable while it is already true, paints the grey disabled look and clears
        /// it.
        /// </summary>
        private void dataGridView1_EnabledChanged(object sender, EventArgs e)
        {
            if (!Module1.GridEnabledLook && dataGridView1.Enabled)
            {
                dataGridView1.DefaultCellStyle.BackColor = SystemColors.Window;
                dataGridView1.DefaultCellStyle.ForeColor = SystemColors.ControlText;
                dataGridView1.ColumnHeadersDefaultCellStyle.BackColor = SystemColors.Control;
                dataGridView1.ColumnHeadersDefaultCellStyle.ForeColor = SystemColors.ControlText;
                dataGridView1.EnableHeadersVisualStyles = true;
                Module1.GridEnabledLook = true;
            }
            else
            {
                dataGridView1.DefaultCellStyle.BackColor = SystemColors.Control;
                dataGridView1.DefaultCellStyle.ForeColor = SystemColors.GrayText;
                dataGridView1.ColumnHeadersDefaultCellStyle.BackColor = SystemColors.Control;
                dataGridView1.ColumnHeadersDefaultCellStyle.ForeColor = SystemColors.GrayText;
                dataGridView1.EnableHeadersVisualStyles = false;
                // Clearing CurrentCell removes the selection highlight while the grid is greyed
                // out, which is also why the click handler checks for null.
                dataGridView1.CurrentCell = null;
                Module1.GridEnabledLook = false;
            }
        }
        private void AdatHiba(object sender, DataGridViewDataErrorEventArgs e)
        {
            // In column 4 a rejected value is replaced by the literal "None"; errors in other
            // columns are left to the grid's default handling.
            if (e.ColumnIndex == 4)
            {
                dataGridView1.Rows[e.RowIndex].Cells[4].Value = "None";
            }
        }

        private void comboBox1_SelectedIndexChanged_2(object sender, EventArgs e)
        {
            // Klikk takes no arguments, so this handler and the other combo box handlers that call
            // it all trigger the same routine, whichever box changed.
            Module1.Klikk();
        }

        private void comboBox10_SelectedIndexChanged(object sender, EventArgs e)
        {
            Module1.Klikk();
        }

        private void checkBox7_CheckedChanged(object sender, EventArgs e)
        {
            Module1.THCDwellEnable = checkBox7.Checked;
        }

        /// <summary>
        /// This writes the same field as checkBox5_CheckedChanged, so either handler gives the same
        /// result for the same check state.
        /// </summary>
        private void checkBox5_CheckedChanged_1(object sender, EventArgs e)
        {
            Module1.DereferenceAxisOnEstop = checkBox5.Checked;
        }

        private void checkBox6_CheckedChanged(object sender, EventArgs e)
        {
            // EncPortPin also takes no arguments, and checkBox6, textBox10, comboBox11 and
            // comboBox12 all call it; any values it needs from these controls must be read by
            // Module1 itself.
            Module1.EncPortPin();
        }

        private void textBox10_TextChanged(object sender, EventArgs e)
        {
            Module1.EncPortPin();
        }

        private void textBox1_TextChanged_1(object sender, EventArgs e)
        {
            Module1.IndexChange();
        }

        private void comboBox12_SelectedIndexChanged(object sender, EventArgs e)
        {
            Module1.EncPortPin();
        }

        private void comboBox11_SelectedIndexChanged(object sender, EventArgs e)
        {
            Module1.EncPortPin();
        }

        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// When disposing managed resources, base.Dispose(true) runs in finally so the form is
        /// released even if DisposeComponents throws.
        /// </summary>
        protected override void Dispose(bool e)
        {
            if (e)
            {
                try
                {
                    DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                // A false argument means the call came from the finalizer, where other managed
                // objects must not be touched, so only the base cleanup runs.
                base.Dispose(false);
            }
        }
    }
}
