namespace TELVATIX
{
    using System.Windows.Forms;

    /// <summary>
    /// The stepper board's window: step rate, index prescaler, the four DRO numbers, the four
    /// motors' settings (saved by piStopPlug) and the pin monitor.
    /// </summary>
    public partial class UC300StepperIO : BoardWindow
    {
        internal ComboBox comboBox2, comboBox3, comboBox4, comboBox5, comboBox6, comboBox7, comboBox8, comboBox9, comboBox10, comboBox11, comboBox12, comboBox13, comboBox14, comboBox15, comboBox16, comboBox17, comboBox18, comboBox19, comboBox20, comboBox21;

        public UC300StepperIO()
            : base(180, Module1.KlikkStepper, Module1.IndexChange2, 2)
        {
            // A row a motor: axis, direction, step mode, current, resting current, in the boxes
            // piStopPlug saves as Motor*1 to Motor*4.
            ComboBox[] motorBoxes = { comboBox2 = new ComboBox(), comboBox21 = new ComboBox(), comboBox3 = new ComboBox(), comboBox4 = new ComboBox(), comboBox5 = new ComboBox(), comboBox9 = new ComboBox(), comboBox20 = new ComboBox(), comboBox8 = new ComboBox(), comboBox7 = new ComboBox(), comboBox6 = new ComboBox(), comboBox13 = new ComboBox(), comboBox19 = new ComboBox(), comboBox12 = new ComboBox(), comboBox11 = new ComboBox(), comboBox10 = new ComboBox(), comboBox17 = new ComboBox(), comboBox18 = new ComboBox(), comboBox16 = new ComboBox(), comboBox15 = new ComboBox(), comboBox14 = new ComboBox() };
            object[][] motorItems = { new object[] { "X", "Y", "Z", "A", "B", "C" }, new object[] { "Normal", "Negated" }, new object[] { "Full step", "Half step", "1/4 step", "1/8 step", "1/16 step" }, new object[] { "0.5 A", "1.0 A", "1.5 A", "2.0 A", "2.5 A", "3.0 A" }, new object[] { "Full", "Half", "Off" } };
            for (int i = 0; i < 20; i++)
            {
                motorBoxes[i].DropDownStyle = ComboBoxStyle.DropDownList;
                motorBoxes[i].SetBounds(10 + i % 5 * 70, 70 + i / 5 * 26, 64, 21);
                motorBoxes[i].Items.AddRange(motorItems[i % 5]);
                motorBoxes[i].SelectedIndex = i % 5 == 0 ? i / 5 : 0;
            }
            Controls.AddRange(motorBoxes);
        }
    }
}
