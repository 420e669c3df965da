/*
 * Connects a UC300 motion board to a host motion engine whose state is read and written through
 * raw pointers at fixed offsets from MainPlanner and Engine. The host drives it through the pi*
 * callbacks: piNotify turns numeric event ids into flags such as Stop, SpindleOn and ParamLoad,
 * piDoDwell sets a pending dwell, and piStopPlug disconnects and saves the settings to an XML
 * profile. MBNUM selects one of four board layouts (5, 10, 4 or any other value), and that same
 * choice picks the input decoding in GetInp, the window refreshed by InOutMonitor and the monitor
 * window opened from the menu. The dialog handlers check text box and combo box values, clamp
 * them, and then store them in shared fields such as MaxStepRate, IndexPrescale and the UserDRO
 * values that piStopPlug later writes out. The *Konv* tables translate a port and pin pair into a
 * single signal number, with 0 meaning no mapping.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using TELVATIX;

internal partial class Module1
{
    /// <summary>
    /// Win32 Sleep blocks the calling thread for the given number of milliseconds; piStopPlug uses
    /// it for a fixed 100 ms pause.
    /// </summary>
    [DllImport("kernel32.dll")]
    public static extern void Sleep(uint milliseconds);

    /// <summary>
    /// Win32 GetTickCount returns milliseconds since system start as an unsigned 32-bit count that
    /// wraps about every 49.7 days; piDoDwell stores it as an int start stamp.
    /// </summary>
    [DllImport("kernel32.dll")]
    public static extern uint GetTickCount();

    #region user functions
    /// <summary>
    /// Stops the plugin. It clears two planner fields and sets the Engine flag byte at 166367 to 1,
    /// which makes piNotify ignore spindle-on and spindle-speed events. It zeroes the four PWM
    /// channels, drops the enable and connect flags, waits, and refreshes the I/O status. It then
    /// saves the dialog settings into the "UC300" section of the profile.
    /// </summary>
    internal static void piStopPlug()
    {
        unsafe
        {
            *(double*)((int)MainPlanner + 1176624) = 0.0;
            *(sbyte*)((int)MainPlanner + 1175696) = 0;
            // USBout(6) is issued while USBconnect is still true. The connection flags are only
            // cleared a few steps later.
            Module1.USBout(6);
            // All four PWM channels are set to 0 so that no PWM value remains set once the board
            // is disconnected.
            Module1.PWM1 = 0;
            Module1.PWM2 = 0;
            Module1.PWM3 = 0;
            Module1.PWM4 = 0;
            *(sbyte*)((int)Engine + 166367) = 1;
            // Once USBconnect is false, InOutMonitor replaces INPA..INPD and OutS1..OutS3 with
            // 65535, so the monitor windows stop showing live states.
            Module1.UC300enable = false;
            Module1.USBconnect = false;
            // The 100 ms pause comes between clearing the flags and calling InpOutStatus, so the
            // status refresh sees the disconnected state.
            Module1.Sleep(100u);
            Module1.InpOutStatus();

            // The profile is named by ProfileName and uses the section "UC300". If Load returns
            // false, none of the writes below happen and nothing is saved.
            XMLNetProfile xMLNetProfile = new XMLNetProfile(new string(ProfileName), "UC300", true);
            if (xMLNetProfile.Load())
            {
                // MaxStepRate is stored plus one. When it is set by the Klikk handlers it is
                // clamped to 0..2, so the stored value is 1..3. Example: combo index 1 (50000) is
                // saved as 2.
                xMLNetProfile.WriteInt("MaxStepRate", MaxStepRate + 1);
                xMLNetProfile.WriteInt("IndexPrescale", IndexPrescale);
                // The motor settings always come from MG.UC300stepperio, whatever MBNUM is, so
                // that dialog must exist at this point because it is used without a null check.
                // The combo boxes are not in numeric order: axes 1 to 4 use comboBox2, 9, 13 and
                // 17.
                xMLNetProfile.WriteInt("MotorAxis1", MG.UC300stepperio.comboBox2.SelectedIndex);
                xMLNetProfile.WriteInt("MotorAxis2", MG.UC300stepperio.comboBox9.SelectedIndex);
                xMLNetProfile.WriteInt("MotorAxis3", MG.UC300stepperio.comboBox13.SelectedIndex);
                xMLNetProfile.WriteInt("MotorAxis4", MG.UC300stepperio.comboBox17.SelectedIndex);
                // The direction-negate boxes run downward, comboBox21 to comboBox18, for motors 1
                // to 4. Keep this pairing if the dialog layout changes.
                xMLNetProfile.WriteInt("MotorDirNegate1", MG.UC300stepperio.comboBox21.SelectedIndex);
                xMLNetProfile.WriteInt("MotorDirNegate2", MG.UC300stepperio.comboBox20.SelectedIndex);
                xMLNetProfile.WriteInt("MotorDirNegate3", MG.UC300stepperio.comboBox19.SelectedIndex);
                xMLNetProfile.WriteInt("MotorDirNegate4", MG.UC300stepperio.comboBox18.SelectedIndex);
                // Step mode, current and resting settings each come from their own set of four
                // combo boxes. Only the SelectedIndex is stored, not the item text, and an index
                // of -1 (no selection) is written as -1.
                xMLNetProfile.WriteInt("MotorStepMode1", MG.UC300stepperio.comboBox3.SelectedIndex);
                xMLNetProfile.WriteInt("MotorStepMode2", MG.UC300stepperio.comboBox8.SelectedIndex);
                xMLNetProfile.WriteInt("MotorStepMode3", MG.UC300stepperio.comboBox12.SelectedIndex);
                xMLNetProfile.WriteInt("MotorStepMode4", MG.UC300stepperio.comboBox16.SelectedIndex);
                xMLNetProfile.WriteInt("MotorCurrent1", MG.UC300stepperio.comboBox4.SelectedIndex);
                xMLNetProfile.WriteInt("MotorCurrent2", MG.UC300stepperio.comboBox7.SelectedIndex);
                xMLNetProfile.WriteInt("MotorCurrent3", MG.UC300stepperio.comboBox11.SelectedIndex);
                xMLNetProfile.WriteInt("MotorCurrent4", MG.UC300stepperio.comboBox15.SelectedIndex);
                xMLNetProfile.WriteInt("MotorResting1", MG.UC300stepperio.comboBox5.SelectedIndex);
                xMLNetProfile.WriteInt("MotorResting2", MG.UC300stepperio.comboBox6.SelectedIndex);
                xMLNetProfile.WriteInt("MotorResting3", MG.UC300stepperio.comboBox10.SelectedIndex);
                xMLNetProfile.WriteInt("MotorResting4", MG.UC300stepperio.comboBox14.SelectedIndex);
                // The window, feed-override and spindle options are saved as booleans, and the
                // eight analog unit selectors as integers.
                xMLNetProfile.WriteBool("WindowsAlwaysOnTop", WinAlwOnTop);
                xMLNetProfile.WriteBool("SROIn", SROIn);
                xMLNetProfile.WriteBool("FROIn", FROIn);
                xMLNetProfile.WriteBool("SPindleAnalogOut", SpindleAnalogOut);
                xMLNetProfile.WriteInt("UnitAnIn1", UnitAnIn1);
                xMLNetProfile.WriteInt("UnitAnIn2", UnitAnIn2);
                xMLNetProfile.WriteInt("UnitAnIn3", UnitAnIn3);
                xMLNetProfile.WriteInt("UnitAnIn4", UnitAnIn4);
                xMLNetProfile.WriteInt("UnitAnOut1", UnitAnOut1);
                xMLNetProfile.WriteInt("UnitAnOut2", UnitAnOut2);
                xMLNetProfile.WriteInt("UnitAnOut3", UnitAnOut3);
                xMLNetProfile.WriteInt("UnitAnOut4", UnitAnOut4);
                // The UserDRO values are written only when they are non-zero. OemDroChange sets a
                // field to 0 when its input is rejected, so a rejected entry leaves the value
                // already in the profile instead of replacing it with 0.
                if (UserDROAnIn1 != 0)
                {
                    xMLNetProfile.WriteInt("UserDROAnIn1", UserDROAnIn1);
                }
                if (UserDROAnIn2 != 0)
                {
                    xMLNetProfile.WriteInt("UserDROAnIn2", UserDROAnIn2);
                }
                if (UserDROAnIn3 != 0)
                {
                    xMLNetProfile.WriteInt("UserDROAnIn3", UserDROAnIn3);
                }
                if (UserDROAnIn4 != 0)
                {
                    xMLNetProfile.WriteInt("UserDROAnIn4", UserDROAnIn4);
                }
                if (UserDROAnOut1 != 0)
                {
                    xMLNetProfile.WriteInt("UserDROAnOut1", UserDROAnOut1);
                }
                if (UserDROAnOut2 != 0)
                {
                    xMLNetProfile.WriteInt("UserDROAnOut2", UserDROAnOut2);
                }
                if (UserDROAnOut3 != 0)
                {
                    xMLNetProfile.WriteInt("UserDROAnOut3", UserDROAnOut3);
                }
                if (UserDROAnOut4 != 0)
                {
                    xMLNetProfile.WriteInt("UserDROAnOut4", UserDROAnOut4);
                }
                // Save runs once, after all writes. An exception in any earlier write skips it,
                // and none of the changes reach the file.
                xMLNetProfile.Save();
            }
        }
    }

    /// <summary>
    /// Handles host notifications by id. The first block, for stop-like ids, is independent of the
    /// if/else-if chain that follows. The menuStart test at the end is also a separate if, so an id
    /// equal to menuStart still opens a window even if it matched an earlier branch.
    /// </summary>
    internal static void piNotify(int id)
    {
        unsafe
        {
            // 65535 is the 16-bit pattern of -1, and both are accepted along with 19. All three
            // run the same stop sequence.
            if (id == 19 || id == UInt16.MaxValue || id == (-1))
            {
                // If the Engine field is non-zero, PRGRUN is raised; if not, PRGNRUN is set to 20.
                // The field is then cleared together with the Engine field at 166476, where
                // piDoDwell stores the pending dwell, so any dwell in progress is dropped.
                if (*(int*)((int)Engine + 166492) != 0)
                {
                    PRGRUN = true;
                }
                else
                {
                    PRGNRUN = 20;
                }
                // While ProbeJB is set, this stop ends the probe (ProbeDecLoad = 1, ProbeEnd) and
                // does not raise Stop. Otherwise Stop is raised as usual.
                if (ProbeJB)
                {
                    ProbeDecLoad = 1;
                    ProbeEnd = true;
                }
                else
                {
                    Stop = true;
                }
                *(long*)((int)MainPlanner + 2384616) = 0L;
                *(int*)((int)Engine + 166492) = 0;
                *(int*)((int)Engine + 166476) = 0;
            }
            // Spindle-on is acted on only while the Engine byte at 166367 is zero. piStopPlug and
            // the Klikk handlers set that byte to 1, which blocks this event and the speed event
            // until something clears it again.
            if (id == 3)
            {
                if (*(byte*)((int)Engine + 166367) == 0)
                {
                    // A dwell is added only when the spindle is already on (SPon) and the
                    // requested direction differs from SpindleDir. A non-zero direction uses the
                    // planner value at 1176952, and zero uses the one at 1176944.
                    int direction = *(int*)((int)MainPlanner + 1176604);
                    if (SpindleDir != direction && SPon)
                    {
                        if (direction != 0)
                        {
                            piDoDwell(*(double*)((int)MainPlanner + 1176952));
                        }
                        else
                        {
                            piDoDwell(*(double*)((int)MainPlanner + 1176944));
                        }
                    }
                    // SpindleOn is raised whether or not a direction-change dwell was started.
                    SpindleOn = true;
                }
            }
            else if (id == 4)
            {
                // Spindle-off only sets a flag. Unlike spindle-on, it is not blocked by the Engine
                // byte.
                SpindleOff = true;
            }
            else if (id == 5)
            {
                if (*(byte*)((int)Engine + 166367) == 0)
                {
                    // The speed update uses the same Engine-byte guard as spindle-on, so it is
                    // ignored after a stop or a step-rate change.
                    SpindleSpeed = true;
                }
            }
            else if (id == 10)
            {
                // Id 10 raises Stop directly. It skips the probe handling and field clearing that
                // the first block does.
                Stop = true;
            }
            else if (id == 6)
            {
                // Ids 6 and 7 have the same effect: both request a parameter reload.
                ParamLoad = true;
            }
            else if (id == 7)
            {
                ParamLoad = true;
            }
            else if (id == 12)
            {
                // A rewind request is ignored while HRUN is true.
                if (!HRUN)
                {
                    Rew = true;
                }
            }
            // The window shown follows the same MBNUM choice as GetInp and InOutMonitor: 5, 10, 4,
            // or any other value. Each window is made visible and raised; none is created here, so
            // the MG instance must already exist.
            if (id == menuStart)
            {
                if (MBNUM == 5)
                {
                    UC300StepperIO stepper = MG.UC300stepperio;
                    // Adding char literals to a string appends them one by one, so the title
                    // becomes "UC300 Stepper V1.034".
                    stepper.Text = ("UC300 Stepper V" + '1' + '.' + '0' + '3' + '4');
                    stepper.Visible = true;
                    stepper.BringToFront();
                }
                else if (MBNUM == 10)
                {
                    // MBNUM 10 opens the 5LPT window, with the same version suffix built from
                    // chars.
                    UC3005LPT lpt = MG.UC3005lpt;
                    lpt.Text = ("UC300 5LPT V" + '1' + '.' + '0' + '3' + '4');
                    lpt.Visible = true;
                    lpt.BringToFront();
                }
                else if (MBNUM == 4)
                {
                    // MBNUM 4 opens the MK44 in/out monitor.
                    MK44 mk44 = MG.MK44A;
                    mk44.Text = ("UC300-MK44 In/Out monitor  V" + '1' + '.' + '0' + '3' + '4');
                    mk44.Visible = true;
                    mk44.BringToFront();
                }
                else
                {
                    // Every other MBNUM value falls back to xyzDemoDialog as the general in/out
                    // monitor.
                    XYZDemoDialog xyzDemoDialog = MG.xyzDemoDialog;
                    xyzDemoDialog.Text = ("UC300  In/Out monitor  V" + '1' + '.' + '0' + '3' + '4');
                    xyzDemoDialog.Visible = true;
                    xyzDemoDialog.BringToFront();
                }
            }
        }
    }

    /// <summary>
    /// Sets a pending dwell in milliseconds, less 200. When the planner byte at 1171517 is zero,
    /// time is multiplied by 1000 first; otherwise it is taken as it is. Example: 1.5 with the byte
    /// zero gives 1500, and DwellTime is 1300. 0.1 gives 100, then -100, which is clamped to 0.
    /// </summary>
    internal static void piDoDwell(double time)
    {
        unsafe
        {
            if (*(byte*)((int)MainPlanner + 1171517) == 0)
            {
                time *= 1000.0;
            }
            // The cast truncates toward zero before the 200 is subtracted, so 1234.9 becomes 1034.
            DwellTime = (int)time - 200;
            if (DwellTime < 0)
            {
                DwellTime = 0;
            }
            // The start stamp and the remaining time are kept in Module1. The time is also copied
            // into the Engine field that piNotify's stop block clears.
            DwellStartTime = (int)GetTickCount();
            *(int*)((int)Engine + 166476) = DwellTime;
        }
    }

    /// <summary>
    /// A reset requests a parameter reload and raises Stop. It does not run the field clearing in
    /// piNotify's stop block.
    /// </summary>
    internal static void piReset()
    {
        ParamLoad = true;
        Stop = true;
    }

    /// <summary>
    /// Passes the jog request to JogOnAxis unchanged; no range checks are done here.
    /// </summary>
    internal static void piJogOn(short axis, short dir, double speed)
    {
        JogOnAxis(axis, dir, speed);
    }

    /// <summary>
    /// Updates every one of the 52 input signals from the raw words INPA..INPD. Signal n is a
    /// 16-byte record at Engine+164592+n*16: byte 0 is an enable flag, byte 1 is the pin and byte 2
    /// is the port. SetInp receives the masked word, which is 0 or the bit's own value, not 0 or 1.
    /// Example: INPB = 0x0140 with pin 2 on MBNUM 5 gives SetInp(n, 0x100). A record with no
    /// matching case is skipped, and SetInp is not called for it.
    /// </summary>
    internal static unsafe void GetInp()
    {
        // MBNUM 5 uses only port 1 and pins 1..8. Each pin reads one bit of INPB or INPD; any
        // other port or pin leaves the signal unchanged.
        if (MBNUM == 5)
        {
            // The do-while always visits records 0..51, since its first pass needs no condition.
            int num = 0;
            do
            {
                // Example: record 3 has its enable byte at Engine+164640, its pin at 164641 and
                // its port at 164642.
                if (*(byte*)((int)Engine + 164592 + num * 16) != 0 && *(sbyte*)((int)Engine + 164594 + num * 16) == 1)
                {
                    switch (*(sbyte*)((int)Engine + 164593 + num * 16))
                    {
                        case 1:
                            SetInp(num, INPB & 0x40);
                            break;
                        case 2:
                            SetInp(num, INPB & 0x100);
                            break;
                        case 3:
                            SetInp(num, INPB & 0x400);
                            break;
                        case 4:
                            SetInp(num, INPB & 0x1000);
                            break;
                        case 5:
                            SetInp(num, INPB & 0x4000);
                            break;
                        case 6:
                            SetInp(num, INPD & 1);
                            break;
                        case 7:
                            SetInp(num, INPD & 0x800);
                            break;
                        case 8:
                            SetInp(num, INPD & 0x2000);
                            break;
                    }
                }
            }
            while (++num < 52);
            // Each board branch returns here so that the generic port-1 decoding at the end does
            // not run as well.
            return;
        }
        // MBNUM 10 accepts ports 1..5 with pins up to 15. No port has a case for pin 1 or pin 14,
        // and ports 2 and 3 only map pins 10..13 and 15.
        if (MBNUM == 10)
        {
            int num2 = 0;
            do
            {
                if (*(byte*)((int)Engine + 164592 + num2 * 16) == 0)
                {
                    // In a do-while, continue goes straight to the while test, so a skipped record
                    // still advances num2 and the loop still ends after 52 records.
                    continue;
                }
                sbyte port = *(sbyte*)((int)Engine + 164594 + num2 * 16);
                if (port == 0)
                {
                    continue;
                }
                sbyte pin = *(sbyte*)((int)Engine + 164593 + num2 * 16);
                // Only pins 1 to 15 get past this check.
                if (pin < 16 && pin > 0)
                {
                    // A port outside 1..5 matches no case and the record is left unchanged.
                    switch (port)
                    {
                        // Port 1 takes pins 2..13 from INPB's top bits and from INPD, and pin 15
                        // from INPB 0x2000. These are the same pins LPTPinCheck accepts for port
                        // 1.
                        case 1:
                            switch (pin)
                            {
                                case 2:
                                    SetInp(num2, INPB & 0x4000);
                                    break;
                                case 3:
                                    SetInp(num2, INPD & 1);
                                    break;
                                case 4:
                                    SetInp(num2, INPB & 0x8000);
                                    break;
                                case 5:
                                    SetInp(num2, INPD & 2);
                                    break;
                                case 6:
                                    SetInp(num2, INPD & 0x800);
                                    break;
                                case 7:
                                    SetInp(num2, INPD & 0x1000);
                                    break;
                                case 8:
                                    SetInp(num2, INPD & 0x2000);
                                    break;
                                case 9:
                                    SetInp(num2, INPD & 0x4000);
                                    break;
                                case 10:
                                    SetInp(num2, INPD & 0x8000);
                                    break;
                                case 11:
                                    SetInp(num2, INPD & 8);
                                    break;
                                case 12:
                                    SetInp(num2, INPD & 4);
                                    break;
                                case 13:
                                    SetInp(num2, INPD & 16);
                                    break;
                                case 15:
                                    SetInp(num2, INPB & 0x2000);
                                    break;
                            }
                            break;
                        // Ports 2 and 3 read only pins 10..13 and 15, from INPB, with port 3's pin
                        // 15 taken from INPC bit 0.
                        case 2:
                            switch (pin)
                            {
                                case 10:
                                    SetInp(num2, INPB & 0x80);
                                    break;
                                case 11:
                                    SetInp(num2, INPB & 0x200);
                                    break;
                                case 12:
                                    SetInp(num2, INPB & 0x1000);
                                    break;
                                case 13:
                                    SetInp(num2, INPB & 0x800);
                                    break;
                                case 15:
                                    SetInp(num2, INPB & 0x400);
                                    break;
                            }
                            break;
                        case 3:
                            switch (pin)
                            {
                                case 10:
                                    SetInp(num2, INPB & 8);
                                    break;
                                case 11:
                                    SetInp(num2, INPB & 0x40);
                                    break;
                                case 12:
                                    SetInp(num2, INPB & 0x20);
                                    break;
                                case 13:
                                    SetInp(num2, INPB & 0x100);
                                    break;
                                case 15:
                                    SetInp(num2, INPC & 1);
                                    break;
                            }
                            break;
                        // Port 4 reads from INPA, skipping bits 0x10, 0x20, 0x400 and 0x800. Its
                        // pin 15 comes from INPC 0x2.
                        case 4:
                            switch (pin)
                            {
                                case 2:
                                    SetInp(num2, INPA & 0x1000);
                                    break;
                                case 3:
                                    SetInp(num2, INPA & 0x2000);
                                    break;
                                case 4:
                                    SetInp(num2, INPA & 0x4000);
                                    break;
                                case 5:
                                    SetInp(num2, INPA & 0x8000);
                                    break;
                                case 6:
                                    SetInp(num2, INPA & 0x200);
                                    break;
                                case 7:
                                    SetInp(num2, INPA & 0x100);
                                    break;
                                case 8:
                                    SetInp(num2, INPA & 0x80);
                                    break;
                                case 9:
                                    SetInp(num2, INPA & 0x40);
                                    break;
                                case 10:
                                    SetInp(num2, INPA & 8);
                                    break;
                                case 11:
                                    SetInp(num2, INPA & 4);
                                    break;
                                case 12:
                                    SetInp(num2, INPA & 2);
                                    break;
                                case 13:
                                    SetInp(num2, INPA & 1);
                                    break;
                                case 15:
                                    SetInp(num2, INPC & 2);
                                    break;
                            }
                            break;
                        // Port 5 takes every pin from INPC, with pin 15 on INPC 0x4.
                        case 5:
                            switch (pin)
                            {
                                case 2:
                                    SetInp(num2, INPC & 0x8000);
                                    break;
                                case 3:
                                    SetInp(num2, INPC & 0x4000);
                                    break;
                                case 4:
                                    SetInp(num2, INPC & 0x1000);
                                    break;
                                case 5:
                                    SetInp(num2, INPC & 0x2000);
                                    break;
                                case 6:
                                    SetInp(num2, INPC & 0x400);
                                    break;
                                case 7:
                                    SetInp(num2, INPC & 0x800);
                                    break;
                                case 8:
                                    SetInp(num2, INPC & 0x100);
                                    break;
                                case 9:
                                    SetInp(num2, INPC & 0x200);
                                    break;
                                case 10:
                                    SetInp(num2, INPC & 0x40);
                                    break;
                                case 11:
                                    SetInp(num2, INPC & 0x80);
                                    break;
                                case 12:
                                    SetInp(num2, INPC & 0x10);
                                    break;
                                case 13:
                                    SetInp(num2, INPC & 0x20);
                                    break;
                                case 15:
                                    SetInp(num2, INPC & 4);
                                    break;
                            }
                            break;
                    }
                }
            }
            while (++num2 < 52);
            return;
        }
        // MBNUM 4 uses a different pin layout. Its cases use continue rather than break: from
        // inside the switch this goes to the loop test, which has the same effect because nothing
        // follows the switch in the loop body.
        if (MBNUM == 4)
        {
            int num3 = 0;
            do
            {
                if (*(byte*)((int)Engine + 164592 + num3 * 16) != 0)
                {
                    sbyte port = *(sbyte*)((int)Engine + 164594 + num3 * 16);
                    if (port == 0)
                    {
                        continue;
                    }
                    sbyte pin = *(sbyte*)((int)Engine + 164593 + num3 * 16);
                    // Pins 34 and up are skipped; only port 4 has cases above 15, up to 33.
                    if (pin >= 34 || pin <= 0)
                    {
                        continue;
                    }
                    switch (port)
                    {
                        // Port 1 on this board reads only pins 10..13 and 15, all from INPD.
                        case 1:
                            switch (pin)
                            {
                                case 10:
                                    SetInp(num3, INPD & 0x10);
                                    continue;
                                case 11:
                                    SetInp(num3, INPD & 4);
                                    continue;
                                case 12:
                                    SetInp(num3, INPD & 8);
                                    continue;
                                case 13:
                                    SetInp(num3, INPD & 0x8000);
                                    continue;
                                case 15:
                                    SetInp(num3, INPD & 0x4000);
                                    continue;
                            }
                            // An unmatched pin breaks out of the inner switch, then out of the
                            // port switch, and reaches the loop test just as a matched pin does.
                            break;
                        // Port 2 maps pins 2..13 and 15 to INPD bits and then INPB bits from
                        // 0x8000 downward.
                        case 2:
                            switch (pin)
                            {
                                case 2:
                                    SetInp(num3, INPD & 0x1000);
                                    continue;
                                case 3:
                                    SetInp(num3, INPD & 0x800);
                                    continue;
                                case 4:
                                    SetInp(num3, INPD & 2);
                                    continue;
                                case 5:
                                    SetInp(num3, INPD & 1);
                                    continue;
                                case 6:
                                    SetInp(num3, INPB & 0x8000);
                                    continue;
                                case 7:
                                    SetInp(num3, INPB & 0x4000);
                                    continue;
                                case 8:
                                    SetInp(num3, INPB & 0x2000);
                                    continue;
                                case 9:
                                    SetInp(num3, INPB & 0x1000);
                                    continue;
                                case 10:
                                    SetInp(num3, INPB & 0x800);
                                    continue;
                                case 11:
                                    SetInp(num3, INPB & 0x400);
                                    continue;
                                case 12:
                                    SetInp(num3, INPB & 0x200);
                                    continue;
                                case 13:
                                    SetInp(num3, INPB & 0x100);
                                    continue;
                                case 15:
                                    SetInp(num3, INPB & 0x80);
                                    continue;
                            }
                            break;
                        // Port 3 mixes INPD, INPB, INPC and INPA. For example, pin 12 reads INPA
                        // 0x8 and pin 15 reads INPA 0x1.
                        case 3:
                            switch (pin)
                            {
                                case 2:
                                    SetInp(num3, INPD & 0x2000);
                                    continue;
                                case 3:
                                    SetInp(num3, INPB & 0x40);
                                    continue;
                                case 4:
                                    SetInp(num3, INPB & 0x20);
                                    continue;
                                case 5:
                                    SetInp(num3, INPB & 0x10);
                                    continue;
                                case 6:
                                    SetInp(num3, INPB & 8);
                                    continue;
                                case 7:
                                    SetInp(num3, INPB & 4);
                                    continue;
                                case 8:
                                    SetInp(num3, INPB & 2);
                                    continue;
                                case 9:
                                    SetInp(num3, INPB & 1);
                                    continue;
                                case 10:
                                    SetInp(num3, INPC & 0x4000);
                                    continue;
                                case 11:
                                    SetInp(num3, INPC & 0x8000);
                                    continue;
                                case 12:
                                    SetInp(num3, INPA & 8);
                                    continue;
                                case 13:
                                    SetInp(num3, INPC & 4);
                                    continue;
                                case 15:
                                    SetInp(num3, INPA & 1);
                                    continue;
                            }
                            break;
                        // Port 4 maps pins 5..16 and 25..33 to INPC and INPA bits. Pins 17..24
                        // have no case and are left unchanged.
                        case 4:
                            switch (pin)
                            {
                                case 5:
                                    SetInp(num3, INPC & 0x2000);
                                    continue;
                                case 6:
                                    SetInp(num3, INPC & 2);
                                    continue;
                                case 7:
                                    SetInp(num3, INPC & 0x1000);
                                    continue;
                                case 8:
                                    SetInp(num3, INPC & 1);
                                    continue;
                                case 9:
                                    SetInp(num3, INPC & 0x800);
                                    continue;
                                case 10:
                                    SetInp(num3, INPA & 0x8000);
                                    continue;
                                case 11:
                                    SetInp(num3, INPC & 0x400);
                                    continue;
                                case 12:
                                    SetInp(num3, INPA & 0x4000);
                                    continue;
                                case 13:
                                    SetInp(num3, INPC & 0x200);
                                    continue;
                                case 14:
                                    SetInp(num3, INPA & 0x2000);
                                    continue;
                                case 15:
                                    SetInp(num3, INPC & 0x100);
                                    continue;
                                case 16:
                                    SetInp(num3, INPA & 0x1000);
                                    continue;
                                case 25:
                                    SetInp(num3, INPC & 0x80);
                                    continue;
                                case 26:
                                    SetInp(num3, INPA & 0x200);
                                    continue;
                                case 27:
                                    SetInp(num3, INPC & 0x40);
                                    continue;
                                case 28:
                                    SetInp(num3, INPA & 0x100);
                                    continue;
                                case 29:
                                    SetInp(num3, INPC & 0x20);
                                    continue;
                                case 30:
                                    SetInp(num3, INPA & 0x80);
                                    continue;
                                case 31:
                                    SetInp(num3, INPC & 0x10);
                                    continue;
                                case 32:
                                    SetInp(num3, INPA & 0x40);
                                    continue;
                                case 33:
                                    SetInp(num3, INPC & 8);
                                    continue;
                            }
                            break;
                    }
                }
            }
            while (++num3 < 52);
            return;
        }
        // Any other MBNUM value decodes port 1 only, with pins 1..54 laid out in order. Pins 1..12
        // read INPA (without 0x10, 0x20, 0x400, 0x800), 13..28 read all of INPC, 29..44 read all
        // of INPB, and 45..54 read INPD bits 0, 1 and 11..15, then 2, 3 and 4.
        int num4 = 0;
        do
        {
            // As in the MBNUM 5 branch, a record counts only when it is enabled and its port byte
            // is exactly 1.
            if (*(byte*)((int)Engine + 164592 + num4 * 16) != 0 && *(sbyte*)((int)Engine + 164594 + num4 * 16) == 1)
            {
                switch (*(sbyte*)((int)Engine + 164593 + num4 * 16))
                {
                    case 1:
                        SetInp(num4, INPA & 1);
                        break;
                    case 2:
                        SetInp(num4, INPA & 2);
                        break;
                    case 3:
                        SetInp(num4, INPA & 4);
                        break;
                    case 4:
                        SetInp(num4, INPA & 8);
                        break;
                    case 5:
                        SetInp(num4, INPA & 0x40);
                        break;
                    case 6:
                        SetInp(num4, INPA & 0x80);
                        break;
                    case 7:
                        SetInp(num4, INPA & 0x100);
                        break;
                    case 8:
                        SetInp(num4, INPA & 0x200);
                        break;
                    case 9:
                        SetInp(num4, INPA & 0x1000);
                        break;
                    case 10:
                        SetInp(num4, INPA & 0x2000);
                        break;
                    case 11:
                        SetInp(num4, INPA & 0x4000);
                        break;
                    case 12:
                        SetInp(num4, INPA & 0x8000);
                        break;
                    case 13:
                        SetInp(num4, INPC & 1);
                        break;
                    case 14:
                        SetInp(num4, INPC & 2);
                        break;
                    case 15:
                        SetInp(num4, INPC & 4);
                        break;
                    case 16:
                        SetInp(num4, INPC & 8);
                        break;
                    case 17:
                        SetInp(num4, INPC & 0x10);
                        break;
                    case 18:
                        SetInp(num4, INPC & 0x20);
                        break;
                    case 19:
                        SetInp(num4, INPC & 0x40);
                        break;
                    case 20:
                        SetInp(num4, INPC & 0x80);
                        break;
                    case 21:
                        SetInp(num4, INPC & 0x100);
                        break;
                    case 22:
                        SetInp(num4, INPC & 0x200);
                        break;
                    case 23:
                        SetInp(num4, INPC & 0x400);
                        break;
                    case 24:
                        SetInp(num4, INPC & 0x800);
                        break;
                    case 25:
                        SetInp(num4, INPC & 0x1000);
                        break;
                    case 26:
                        SetInp(num4, INPC & 0x2000);
                        break;
                    case 27:
                        SetInp(num4, INPC & 0x4000);
                        break;
                    case 28:
                        SetInp(num4, INPC & 0x8000);
                        break;
                    case 29:
                        SetInp(num4, INPB & 1);
                        break;
                    case 30:
                        SetInp(num4, INPB & 2);
                        break;
                    case 31:
                        SetInp(num4, INPB & 4);
                        break;
                    case 32:
                        SetInp(num4, INPB & 8);
                        break;
                    case 33:
                        SetInp(num4, INPB & 0x10);
                        break;
                    case 34:
                        SetInp(num4, INPB & 0x20);
                        break;
                    case 35:
                        SetInp(num4, INPB & 0x40);
                        break;
                    case 36:
                        SetInp(num4, INPB & 0x80);
                        break;
                    case 37:
                        SetInp(num4, INPB & 0x100);
                        break;
                    case 38:
                        SetInp(num4, INPB & 0x200);
                        break;
                    case 39:
                        SetInp(num4, INPB & 0x400);
                        break;
                    case 40:
                        SetInp(num4, INPB & 0x800);
                        break;
                    case 41:
                        SetInp(num4, INPB & 0x1000);
                        break;
                    case 42:
                        SetInp(num4, INPB & 0x2000);
                        break;
                    case 43:
                        SetInp(num4, INPB & 0x4000);
                        break;
                    case 44:
                        SetInp(num4, INPB & 0x8000);
                        break;
                    case 45:
                        SetInp(num4, INPD & 1);
                        break;
                    case 46:
                        SetInp(num4, INPD & 2);
                        break;
                    case 47:
                        SetInp(num4, INPD & 0x800);
                        break;
                    case 48:
                        SetInp(num4, INPD & 0x1000);
                        break;
                    case 49:
                        SetInp(num4, INPD & 0x2000);
                        break;
                    case 50:
                        SetInp(num4, INPD & 0x4000);
                        break;
                    case 51:
                        SetInp(num4, INPD & 0x8000);
                        break;
                    case 52:
                        SetInp(num4, INPD & 4);
                        break;
                    case 53:
                        SetInp(num4, INPD & 8);
                        break;
                    case 54:
                        SetInp(num4, INPD & 0x10);
                        break;
                }
            }
        }
        while (++num4 < 52);
    }

    /// <summary>
    /// Refreshes the monitor window for the board type. When USBconnect is false, the three output
    /// words and four input words are first set to 65535 (all 16 bits set), so the window routines
    /// see that value; any later GetInp call then gives a non-zero value for every mapped input.
    /// </summary>
    internal static void InOutMonitor()
    {
        unsafe
        {
            if (!USBconnect)
            {
                INPA = 65535;
                INPB = 65535;
                INPC = 65535;
                INPD = 65535;
                OutS1 = 65535;
                OutS2 = 65535;
                OutS3 = 65535;
            }
            // The MBNUM choice matches GetInp and piNotify, with 5, 10 and 4 first and everything
            // else handled by NormalWindows.
            if (MBNUM == 5)
            {
                StepperWindows();
            }
            else if (MBNUM == 10)
            {
                LPTWindows();
            }
            else if (MBNUM == 4)
            {
                MK44Windows();
            }
            else
            {
                NormalWindows();
            }
        }
    }
    /// <summary>
    /// Passes the message to SetString with its length in bytes, counted up to the terminating
    /// zero. A null message gives length 0, and so does a message whose first byte is zero,
    /// because the scan loop is skipped. Example: for the bytes "ABC\0", end stops on the zero
    /// and the length is 3.
    /// </summary>
    internal static unsafe void SetMachError(sbyte* msg)
    {
        // The host's machine error text sits at a fixed offset from MainPlanner and is passed to
        // SetString as an ATL CStringT.
        void* errorText = (void*)((int)MainPlanner + 1161996);
        if (errorText != null)
        {
            int length;
            if (msg == null)
            {
                length = 0;
            }
            else
            {
                sbyte* end = msg;
                // Without this check the do-while would step past a zero in the first byte before
                // testing it.
                if (*msg != 0)
                {
                    do
                    {
                        end++;
                    }
                    while (*end != 0);
                }
                // sbyte is one byte, so the pointer difference is the byte count, which excludes
                // the terminator.
                length = (int)(end - msg);
            }
            SetString((ATL.CStringT*)errorText, msg, length);
        }
    }
    /// <summary>
    /// Applies a new maximum step rate from xyzDemoDialog. Nothing happens if the dialog is null,
    /// and nothing changes unless it is visible; the focus move at the end runs either way. The
    /// message is shown before any value changes.
    /// </summary>
    internal static void Klikk()
    {
        if (MG.xyzDemoDialog == null)
        {
            return;
        }
        unsafe
        {
            XYZDemoDialog xyzDemoDialog = MG.xyzDemoDialog;
            if (xyzDemoDialog.Visible)
            {
                MessageBox.Show("Software must be restarted\nand motors retuned!", "UC300 CNC motion controller", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // SelectedIndex is -1 when nothing is selected. The clamp turns that into 0
                // (100000), and anything above 2 into 2.
                MaxStepRate = xyzDemoDialog.comboBox1.SelectedIndex;
                if (MaxStepRate > 2)
                {
                    MaxStepRate = 2;
                }
                else if (MaxStepRate < 0)
                {
                    MaxStepRate = 0;
                }
                // ParamLoad requests a reload. Setting the Engine byte at 166367 to 1 then blocks
                // piNotify's spindle-on and spindle-speed handling.
                ParamLoad = true;
                *(sbyte*)((int)Engine + 166367) = 1;

                double stepRate;
                // Index 0 gives 100000, 1 gives 50000 and 2 gives 25000. After the clamp the
                // default branch cannot be reached, and it repeats the index-0 value.
                switch (MaxStepRate)
                {
                    case 0:
                        {
                            stepRate = 100000;
                            break;
                        }
                    case 1:
                        {
                            stepRate = 50000;
                            break;
                        }
                    case 2:
                        {
                            stepRate = 25000;
                            break;
                        }
                    default:
                        {
                            stepRate = 100000;
                            break;
                        }
                }
                *(double*)((int)MainPlanner + 2384280) = stepRate;
                *(double*)((int)MainPlanner + 2384288) = stepRate;
                *(double*)((int)MainPlanner + 2384296) = stepRate;
                *(double*)((int)MainPlanner + 2384304) = stepRate;
                *(double*)((int)MainPlanner + 2384312) = stepRate;
                *(double*)((int)MainPlanner + 2384320) = stepRate;
                *(double*)((int)MainPlanner + 2384328) = stepRate;
            }
            // textBox1 gets focus even when the dialog is hidden, because this call is outside the
            // Visible test.
            xyzDemoDialog.textBox1.Focus();
        }
    }
    /// <summary>
    /// Does the same step-rate update as Klikk but reads UC300stepperio.comboBox1. The seven
    /// planner doubles it writes are 8 bytes apart, from 2384280 to 2384328.
    /// </summary>
    internal static void KlikkStepper()
    {
        if (MG.UC300stepperio == null)
        {
            return;
        }
        unsafe
        {
            UC300StepperIO stepper = MG.UC300stepperio;
            if (stepper.Visible)
            {
                MessageBox.Show("Software must be restarted\nand motors retuned!", "UC300 CNC motion controller", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // A missing selection (-1) becomes index 0 here as well. The resulting MaxStepRate
                // is what piStopPlug later saves plus one.
                MaxStepRate = stepper.comboBox1.SelectedIndex;
                if (MaxStepRate > 2)
                {
                    MaxStepRate = 2;
                }
                else if (MaxStepRate < 0)
                {
                    MaxStepRate = 0;
                }
                // The reload request and the Engine-byte write come before the rates are stored,
                // in the same order as Klikk.
                ParamLoad = true;
                *(sbyte*)((int)Engine + 166367) = 1;

                double stepRate;
                // Example: index 2 writes 25000 to all seven planner slots.
                switch (MaxStepRate)
                {
                    case 0:
                        {
                            stepRate = 100000;
                            break;
                        }
                    case 1:
                        {
                            stepRate = 50000;
                            break;
                        }
                    case 2:
                        {
                            stepRate = 25000;
                            break;
                        }
                    default:
                        {
                            stepRate = 100000;
                            break;
                        }
                }
                *(double*)((int)MainPlanner + 2384280) = stepRate;
                *(double*)((int)MainPlanner + 2384288) = stepRate;
                *(double*)((int)MainPlanner + 2384296) = stepRate;
                *(double*)((int)MainPlanner + 2384304) = stepRate;
                *(double*)((int)MainPlanner + 2384312) = stepRate;
                *(double*)((int)MainPlanner + 2384320) = stepRate;
                *(double*)((int)MainPlanner + 2384328) = stepRate;
            }
            // Focus moves to the prescaler box whether or not the window is visible.
            stepper.textBox1.Focus();
        }
    }
    /// <summary>
    /// Does the step-rate update for the 5LPT window, reading its comboBox1.
    /// </summary>
    internal static void Klikk5LPT()
    {
        if (MG.UC3005lpt == null)
        {
            return;
        }
        unsafe
        {
            UC3005LPT lpt = MG.UC3005lpt;
            if (lpt.Visible)
            {
                MessageBox.Show("Software must be restarted\nand motors retuned!", "UC300 CNC motion controller", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // Values outside 0..2 are clamped before the table lookup, so the seven slots
                // always receive one of the three listed rates.
                MaxStepRate = lpt.comboBox1.SelectedIndex;
                if (MaxStepRate > 2)
                {
                    MaxStepRate = 2;
                }
                else if (MaxStepRate < 0)
                {
                    MaxStepRate = 0;
                }
                // After this, spindle events in piNotify are ignored until the Engine byte is
                // cleared again.
                ParamLoad = true;
                *(sbyte*)((int)Engine + 166367) = 1;

                double stepRate;
                switch (MaxStepRate)
                {
                    case 0:
                        {
                            stepRate = 100000;
                            break;
                        }
                    case 1:
                        {
                            stepRate = 50000;
                            break;
                        }
                    case 2:
                        {
                            stepRate = 25000;
                            break;
                        }
                    default:
                        {
                            stepRate = 100000;
                            break;
                        }
                }
                *(double*)((int)MainPlanner + 2384280) = stepRate;
                *(double*)((int)MainPlanner + 2384288) = stepRate;
                *(double*)((int)MainPlanner + 2384296) = stepRate;
                *(double*)((int)MainPlanner + 2384304) = stepRate;
                *(double*)((int)MainPlanner + 2384312) = stepRate;
                *(double*)((int)MainPlanner + 2384320) = stepRate;
                *(double*)((int)MainPlanner + 2384328) = stepRate;
            }
            // Focus moves to the 5LPT window's textBox1 whether or not the window is visible.
            lpt.textBox1.Focus();
        }
    }
    /// <summary>
    /// Does the step-rate update for the MK44 window, reading its comboBox1.
    /// </summary>
    internal static void KlikkMK44()
    {
        if (MG.MK44A == null)
        {
            return;
        }
        unsafe
        {
            MK44 mk44 = MG.MK44A;
            if (mk44.Visible)
            {
                MessageBox.Show("Software must be restarted\nand motors retuned!", "UC300 CNC motion controller", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // SelectedIndex is clamped to 0..2, so -1 gives 100000 and any higher index gives
                // 25000.
                MaxStepRate = mk44.comboBox1.SelectedIndex;
                if (MaxStepRate > 2)
                {
                    MaxStepRate = 2;
                }
                else if (MaxStepRate < 0)
                {
                    MaxStepRate = 0;
                }
                // The reload request and the spindle-blocking Engine byte are set as in the other
                // three handlers.
                ParamLoad = true;
                *(sbyte*)((int)Engine + 166367) = 1;

                double stepRate;
                switch (MaxStepRate)
                {
                    case 0:
                        {
                            stepRate = 100000;
                            break;
                        }
                    case 1:
                        {
                            stepRate = 50000;
                            break;
                        }
                    case 2:
                        {
                            stepRate = 25000;
                            break;
                        }
                    default:
                        {
                            stepRate = 100000;
                            break;
                        }
                }
                *(double*)((int)MainPlanner + 2384280) = stepRate;
                *(double*)((int)MainPlanner + 2384288) = stepRate;
                *(double*)((int)MainPlanner + 2384296) = stepRate;
                *(double*)((int)MainPlanner + 2384304) = stepRate;
                *(double*)((int)MainPlanner + 2384312) = stepRate;
                *(double*)((int)MainPlanner + 2384320) = stepRate;
                *(double*)((int)MainPlanner + 2384328) = stepRate;
            }
            // Focus moves to the MK44 window's textBox1 whether or not the window is visible.
            mk44.textBox1.Focus();
        }
    }
    /// <summary>
    /// Checks one DRO scale box. Ablak picks the window (0 xyzDemoDialog, 1 UC3005lpt, 2
    /// UC300stepperio, 3 MK44A), and Sorsz picks the field. Only window 0 handles Sorsz 0..7; the
    /// others handle 0, 1, 4 and 5 and ignore the rest. A valid value, 1000..2255, is stored and
    /// the box gets the normal window colour; anything else turns the box red and stores 0.
    /// </summary>
    internal static void OemDroChange(int Sorsz, int Ablak)
    {
        switch (Ablak)
        {
            case 0:
                if (MG.xyzDemoDialog != null)
                {
                    XYZDemoDialog xyzDemoDialog = MG.xyzDemoDialog;
                    if (Sorsz == 0)
                    {
                        // The regex also matches an empty string, which the separate check refuses,
                        // and a number too long for an int fails TryParse. Example: "1500" is
                        // accepted, while "999", "2256", "" and "99999999999" are all rejected.
                        if (Regex.IsMatch(xyzDemoDialog.textBox2.Text, "^[0-9]*$") && xyzDemoDialog.textBox2.Text != "" && int.TryParse(xyzDemoDialog.textBox2.Text, out int value) && value > 999 && value < 2256)
                        {
                            xyzDemoDialog.textBox2.BackColor = SystemColors.Window;
                            // int.Parse reads the same text a second time. It cannot throw here,
                            // because TryParse has just succeeded on it.
                            UserDROAnIn1 = int.Parse(xyzDemoDialog.textBox2.Text);
                        }
                        else
                        {
                            xyzDemoDialog.textBox2.BackColor = Color.Red;
                            UserDROAnIn1 = 0;
                        }
                    }
                    if (Sorsz == 1)
                    {
                        // The digit-only regex rejects text that int.TryParse would accept on its
                        // own, such as "+1500" or " 1500", because its default style allows a sign
                        // and surrounding spaces.
                        if (Regex.IsMatch(xyzDemoDialog.textBox3.Text, "^[0-9]*$") && xyzDemoDialog.textBox3.Text != "" && int.TryParse(xyzDemoDialog.textBox3.Text, out int value) && value > 999 && value < 2256)
                        {
                            xyzDemoDialog.textBox3.BackColor = SystemColors.Window;
                            UserDROAnIn2 = int.Parse(xyzDemoDialog.textBox3.Text);
                        }
                        else
                        {
                            xyzDemoDialog.textBox3.BackColor = Color.Red;
                            UserDROAnIn2 = 0;
                        }
                    }
                    if (Sorsz == 2)
                    {
                        if (Regex.IsMatch(xyzDemoDialog.textBox4.Text, "^[0-9]*$") && xyzDemoDialog.textBox4.Text != "" && int.TryParse(xyzDemoDialog.textBox4.Text, out int value) && value > 999 && value < 2256)
                        {
                            xyzDemoDialog.textBox4.BackColor = SystemColors.Window;
                            UserDROAnIn3 = int.Parse(xyzDemoDialog.textBox4.Text);
                        }
                        else
                        {
                            xyzDemoDialog.textBox4.BackColor = Color.Red;
                            UserDROAnIn3 = 0;
                        }
                    }
                    if (Sorsz == 3)
                    {
                        if (Regex.IsMatch(xyzDemoDialog.textBox5.Text, "^[0-9]*$") && xyzDemoDialog.textBox5.Text != "" && int.TryParse(xyzDemoDialog.textBox5.Text, out int value) && value > 999 && value < 2256)
                        {
                            xyzDemoDialog.textBox5.BackColor = SystemColors.Window;
                            UserDROAnIn4 = int.Parse(xyzDemoDialog.textBox5.Text);
                        }
                        else
                        {
                            xyzDemoDialog.textBox5.BackColor = Color.Red;
                            UserDROAnIn4 = 0;
                        }
                    }
                    // Sorsz 4..7 fill the four output fields from textBox6..textBox9 of this
                    // window.
                    if (Sorsz == 4)
                    {
                        if (Regex.IsMatch(xyzDemoDialog.textBox6.Text, "^[0-9]*$") && xyzDemoDialog.textBox6.Text != "" && int.TryParse(xyzDemoDialog.textBox6.Text, out int value) && value > 999 && value < 2256)
                        {
                            xyzDemoDialog.textBox6.BackColor = SystemColors.Window;
                            UserDROAnOut1 = int.Parse(xyzDemoDialog.textBox6.Text);
                        }
                        else
                        {
                            xyzDemoDialog.textBox6.BackColor = Color.Red;
                            UserDROAnOut1 = 0;
                        }
                    }
                    if (Sorsz == 5)
                    {
                        if (Regex.IsMatch(xyzDemoDialog.textBox7.Text, "^[0-9]*$") && xyzDemoDialog.textBox7.Text != "" && int.TryParse(xyzDemoDialog.textBox7.Text, out int value) && value > 999 && value < 2256)
                        {
                            xyzDemoDialog.textBox7.BackColor = SystemColors.Window;
                            UserDROAnOut2 = int.Parse(xyzDemoDialog.textBox7.Text);
                        }
                        else
                        {
                            xyzDemoDialog.textBox7.BackColor = Color.Red;
                            UserDROAnOut2 = 0;
                        }
                    }
                    if (Sorsz == 6)
                    {
                        if (Regex.IsMatch(xyzDemoDialog.textBox8.Text, "^[0-9]*$") && xyzDemoDialog.textBox8.Text != "" && int.TryParse(xyzDemoDialog.textBox8.Text, out int value) && value > 999 && value < 2256)
                        {
                            xyzDemoDialog.textBox8.BackColor = SystemColors.Window;
                            UserDROAnOut3 = int.Parse(xyzDemoDialog.textBox8.Text);
                        }
                        else
                        {
                            xyzDemoDialog.textBox8.BackColor = Color.Red;
                            UserDROAnOut3 = 0;
                        }
                    }
                    if (Sorsz == 7)
                    {
                        if (Regex.IsMatch(xyzDemoDialog.textBox9.Text, "^[0-9]*$") && xyzDemoDialog.textBox9.Text != "" && int.TryParse(xyzDemoDialog.textBox9.Text, out int value) && value > 999 && value < 2256)
                        {
                            xyzDemoDialog.textBox9.BackColor = SystemColors.Window;
                            UserDROAnOut4 = int.Parse(xyzDemoDialog.textBox9.Text);
                        }
                        else
                        {
                            xyzDemoDialog.textBox9.BackColor = Color.Red;
                            UserDROAnOut4 = 0;
                        }
                    }
                }
                break;
            case 1:
                if (MG.UC3005lpt != null)
                {
                    // In windows 1..3, textBox4 and textBox5 hold the first two output fields
                    // (Sorsz 4 and 5). In window 0, textBox4 and textBox5 are the third and fourth
                    // inputs.
                    UC3005LPT lpt = MG.UC3005lpt;
                    if (Sorsz == 0)
                    {
                        if (Regex.IsMatch(lpt.textBox2.Text, "^[0-9]*$") && lpt.textBox2.Text != "" && int.TryParse(lpt.textBox2.Text, out int value) && value > 999 && value < 2256)
                        {
                            lpt.textBox2.BackColor = SystemColors.Window;
                            UserDROAnIn1 = int.Parse(lpt.textBox2.Text);
                        }
                        else
                        {
                            lpt.textBox2.BackColor = Color.Red;
                            UserDROAnIn1 = 0;
                        }
                    }
                    if (Sorsz == 1)
                    {
                        if (Regex.IsMatch(lpt.textBox3.Text, "^[0-9]*$") && lpt.textBox3.Text != "" && int.TryParse(lpt.textBox3.Text, out int value) && value > 999 && value < 2256)
                        {
                            lpt.textBox3.BackColor = SystemColors.Window;
                            UserDROAnIn2 = int.Parse(lpt.textBox3.Text);
                        }
                        else
                        {
                            lpt.textBox3.BackColor = Color.Red;
                            UserDROAnIn2 = 0;
                        }
                    }
                    // Sorsz 4 is checked by the same 1000..2255 rule, using textBox4 of the 5LPT
                    // window.
                    if (Sorsz == 4)
                    {
                        if (Regex.IsMatch(lpt.textBox4.Text, "^[0-9]*$") && lpt.textBox4.Text != "" && int.TryParse(lpt.textBox4.Text, out int value) && value > 999 && value < 2256)
                        {
                            lpt.textBox4.BackColor = SystemColors.Window;
                            UserDROAnOut1 = int.Parse(lpt.textBox4.Text);
                        }
                        else
                        {
                            lpt.textBox4.BackColor = Color.Red;
                            UserDROAnOut1 = 0;
                        }
                    }
                    if (Sorsz == 5)
                    {
                        if (Regex.IsMatch(lpt.textBox5.Text, "^[0-9]*$") && lpt.textBox5.Text != "" && int.TryParse(lpt.textBox5.Text, out int value) && value > 999 && value < 2256)
                        {
                            lpt.textBox5.BackColor = SystemColors.Window;
                            UserDROAnOut2 = int.Parse(lpt.textBox5.Text);
                        }
                        else
                        {
                            lpt.textBox5.BackColor = Color.Red;
                            UserDROAnOut2 = 0;
                        }
                    }
                }
                break;
            case 2:
                if (MG.UC300stepperio != null)
                {
                    // The stepper window follows the 5LPT layout: two inputs and two outputs.
                    UC300StepperIO stepper = MG.UC300stepperio;
                    if (Sorsz == 0)
                    {
                        if (Regex.IsMatch(stepper.textBox2.Text, "^[0-9]*$") && stepper.textBox2.Text != "" && int.TryParse(stepper.textBox2.Text, out int value) && value > 999 && value < 2256)
                        {
                            stepper.textBox2.BackColor = SystemColors.Window;
                            UserDROAnIn1 = int.Parse(stepper.textBox2.Text);
                        }
                        else
                        {
                            stepper.textBox2.BackColor = Color.Red;
                            UserDROAnIn1 = 0;
                        }
                    }
                    if (Sorsz == 1)
                    {
                        if (Regex.IsMatch(stepper.textBox3.Text, "^[0-9]*$") && stepper.textBox3.Text != "" && int.TryParse(stepper.textBox3.Text, out int value) && value > 999 && value < 2256)
                        {
                            stepper.textBox3.BackColor = SystemColors.Window;
                            UserDROAnIn2 = int.Parse(stepper.textBox3.Text);
                        }
                        else
                        {
                            stepper.textBox3.BackColor = Color.Red;
                            UserDROAnIn2 = 0;
                        }
                    }
                    if (Sorsz == 4)
                    {
                        if (Regex.IsMatch(stepper.textBox4.Text, "^[0-9]*$") && stepper.textBox4.Text != "" && int.TryParse(stepper.textBox4.Text, out int value) && value > 999 && value < 2256)
                        {
                            stepper.textBox4.BackColor = SystemColors.Window;
                            UserDROAnOut1 = int.Parse(stepper.textBox4.Text);
                        }
                        else
                        {
                            stepper.textBox4.BackColor = Color.Red;
                            UserDROAnOut1 = 0;
                        }
                    }
                    if (Sorsz == 5)
                    {
                        if (Regex.IsMatch(stepper.textBox5.Text, "^[0-9]*$") && stepper.textBox5.Text != "" && int.TryParse(stepper.textBox5.Text, out int value) && value > 999 && value < 2256)
                        {
                            stepper.textBox5.BackColor = SystemColors.Window;
                            UserDROAnOut2 = int.Parse(stepper.textBox5.Text);
                        }
                        else
                        {
                            stepper.textBox5.BackColor = Color.Red;
                            UserDROAnOut2 = 0;
                        }
                    }
                }
                break;
            case 3:
                if (MG.MK44A != null)
                {
                    // The MK44 window has the same four fields. As everywhere here, a rejected
                    // value sets the field to 0, and piStopPlug then leaves it out of the profile.
                    MK44 mk44 = MG.MK44A;
                    if (Sorsz == 0)
                    {
                        if (Regex.IsMatch(mk44.textBox2.Text, "^[0-9]*$") && mk44.textBox2.Text != "" && int.TryParse(mk44.textBox2.Text, out int value) && value > 999 && value < 2256)
                        {
                            mk44.textBox2.BackColor = SystemColors.Window;
                            UserDROAnIn1 = int.Parse(mk44.textBox2.Text);
                        }
                        else
                        {
                            mk44.textBox2.BackColor = Color.Red;
                            UserDROAnIn1 = 0;
                        }
                    }
                    if (Sorsz == 1)
                    {
                        if (Regex.IsMatch(mk44.textBox3.Text, "^[0-9]*$") && mk44.textBox3.Text != "" && int.TryParse(mk44.textBox3.Text, out int value) && value > 999 && value < 2256)
                        {
                            mk44.textBox3.BackColor = SystemColors.Window;
                            UserDROAnIn2 = int.Parse(mk44.textBox3.Text);
                        }
                        else
                        {
                            mk44.textBox3.BackColor = Color.Red;
                            UserDROAnIn2 = 0;
                        }
                    }
                    if (Sorsz == 4)
                    {
                        if (Regex.IsMatch(mk44.textBox4.Text, "^[0-9]*$") && mk44.textBox4.Text != "" && int.TryParse(mk44.textBox4.Text, out int value) && value > 999 && value < 2256)
                        {
                            mk44.textBox4.BackColor = SystemColors.Window;
                            UserDROAnOut1 = int.Parse(mk44.textBox4.Text);
                        }
                        else
                        {
                            mk44.textBox4.BackColor = Color.Red;
                            UserDROAnOut1 = 0;
                        }
                    }
                    if (Sorsz == 5)
                    {
                        if (Regex.IsMatch(mk44.textBox5.Text, "^[0-9]*$") && mk44.textBox5.Text != "" && int.TryParse(mk44.textBox5.Text, out int value) && value > 999 && value < 2256)
                        {
                            mk44.textBox5.BackColor = SystemColors.Window;
                            UserDROAnOut2 = int.Parse(mk44.textBox5.Text);
                        }
                        else
                        {
                            mk44.textBox5.BackColor = Color.Red;
                            UserDROAnOut2 = 0;
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Reads the index prescaler from xyzDemoDialog.textBox1 into IndexPrescale, which is kept
    /// within 1..999. Non-digit text and out-of-range numbers quietly reset it to 1; empty text
    /// also shows a message. Examples: "250" gives 250, while "0", "5000" and "abc" all give 1.
    /// </summary>
    internal static void IndexChange()
    {
        if (MG.xyzDemoDialog == null)
        {
            return;
        }
        unsafe
        {
            XYZDemoDialog xyzDemoDialog = MG.xyzDemoDialog;
            int prescaler = 0;
            if (Regex.IsMatch(xyzDemoDialog.textBox1.Text, "^[0-9]*$"))
            {
                if (xyzDemoDialog.textBox1.Text != "")
                {
                    // A digit string too long for an int makes TryParse fail and set prescaler to
                    // 0, which the range check then turns into 1.
                    int.TryParse(xyzDemoDialog.textBox1.Text, out prescaler);
                    if (prescaler < 1 || prescaler > 999)
                    {
                        IndexPrescale = 1;
                        // The box is rewritten to "1" so that it shows the value actually in use.
                        xyzDemoDialog.textBox1.Text = "1";
                    }
                    else
                    {
                        IndexPrescale = prescaler;
                    }
                }
                else
                {
                    // Only empty text shows the message. The regex accepts an empty string, so it
                    // comes to this branch and not the silent reset.
                    MessageBox.Show("Invalid Index Prescaler number!", "UC300 CNC motion controller", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    xyzDemoDialog.textBox1.Text = "1";
                    IndexPrescale = 1;
                }
            }
            else
            {
                IndexPrescale = 1;
                xyzDemoDialog.textBox1.Text = "1";
            }
        }
    }
    /// <summary>
    /// Does the same prescaler check for the 5LPT window's textBox1.
    /// </summary>
    internal static void IndexChange1()
    {
        if (MG.UC3005lpt == null)
        {
            return;
        }
        unsafe
        {
            UC3005LPT lpt = MG.UC3005lpt;
            int prescaler = 0;
            if (Regex.IsMatch(lpt.textBox1.Text, "^[0-9]*$"))
            {
                if (lpt.textBox1.Text != "")
                {
                    // The return value is not checked. On failure prescaler becomes 0 and falls
                    // into the reset-to-1 branch.
                    int.TryParse(lpt.textBox1.Text, out prescaler);
                    if (prescaler < 1 || prescaler > 999)
                    {
                        IndexPrescale = 1;
                        lpt.textBox1.Text = "1";
                    }
                    else
                    {
                        IndexPrescale = prescaler;
                    }
                }
                else
                {
                    MessageBox.Show("Invalid Index Prescaler number!", "UC300 CNC motion controller", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    lpt.textBox1.Text = "1";
                    IndexPrescale = 1;
                }
            }
            else
            {
                IndexPrescale = 1;
                lpt.textBox1.Text = "1";
            }
        }
    }
    /// <summary>
    /// Does the same prescaler check for the stepper window's textBox1.
    /// </summary>
    internal static void IndexChange2()
    {
        if (MG.UC300stepperio == null)
        {
            return;
        }
        unsafe
        {
            UC300StepperIO stepper = MG.UC300stepperio;
            int prescaler = 0;
            if (Regex.IsMatch(stepper.textBox1.Text, "^[0-9]*$"))
            {
                if (stepper.textBox1.Text != "")
                {
                    // Example: "999" is accepted, while "1000" gives 1 and the box is rewritten.
                    int.TryParse(stepper.textBox1.Text, out prescaler);
                    if (prescaler < 1 || prescaler > 999)
                    {
                        IndexPrescale = 1;
                        stepper.textBox1.Text = "1";
                    }
                    else
                    {
                        IndexPrescale = prescaler;
                    }
                }
                else
                {
                    MessageBox.Show("Invalid Index Prescaler number!", "UC300 CNC motion controller", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    stepper.textBox1.Text = "1";
                    IndexPrescale = 1;
                }
            }
            else
            {
                IndexPrescale = 1;
                stepper.textBox1.Text = "1";
            }
        }
    }
    /// <summary>
    /// Does the same prescaler check for the MK44 window's textBox1.
    /// </summary>
    internal static void IndexChange3()
    {
        if (MG.MK44A == null)
        {
            return;
        }
        unsafe
        {
            MK44 mk44 = MG.MK44A;
            int prescaler = 0;
            if (Regex.IsMatch(mk44.textBox1.Text, "^[0-9]*$"))
            {
                if (mk44.textBox1.Text != "")
                {
                    // Example: "007" passes the regex and parses to 7, which is stored as 7. The
                    // box keeps its leading zeros because it is only rewritten on reset.
                    int.TryParse(mk44.textBox1.Text, out prescaler);
                    if (prescaler < 1 || prescaler > 999)
                    {
                        IndexPrescale = 1;
                        mk44.textBox1.Text = "1";
                    }
                    else
                    {
                        IndexPrescale = prescaler;
                    }
                }
                else
                {
                    MessageBox.Show("Invalid Index Prescaler number!", "UC300 CNC motion controller", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    mk44.textBox1.Text = "1";
                    IndexPrescale = 1;
                }
            }
            else
            {
                IndexPrescale = 1;
                mk44.textBox1.Text = "1";
            }
        }
    }
    /// <summary>
    /// Maps an LPT port and pin to an output signal number. Ports 1, 4 and 5 map only pins 1, 14,
    /// 16 and 17; ports 2 and 3 also map pins 2..9. Every mapped result is at least 1, so 0 always
    /// means an unmapped pin or port. Example: port 3, pin 5 gives 16.
    /// </summary>
    internal static int LPTKonvOut(int Pin, int Port)
    {
        return Port switch
        {
            1 => Pin switch
            {
                1 => 36,
                14 => 37,
                16 => 35,
                17 => 34,
                _ => 0,
            },
            2 => Pin switch
            {
                1 => 10,
                14 => 11,
                2 => 9,
                3 => 7,
                16 => 8,
                4 => 4,
                17 => 6,
                5 => 2,
                6 => 1,
                7 => 3,
                8 => 5,
                9 => 33,
                _ => 0,
            },
            3 => Pin switch
            {
                1 => 23,
                14 => 22,
                2 => 21,
                3 => 20,
                16 => 19,
                4 => 18,
                17 => 17,
                5 => 16,
                6 => 15,
                7 => 14,
                8 => 13,
                9 => 12,
                _ => 0,
            },
            4 => Pin switch
            {
                1 => 27,
                14 => 29,
                16 => 28,
                17 => 25,
                _ => 0,
            },
            5 => Pin switch
            {
                1 => 38,
                14 => 40,
                16 => 24,
                17 => 26,
                _ => 0,
            },
            _ => 0,
        };
    }
    /// <summary>
    /// Maps stepper output pins 1..8 to their signal numbers, and any other pin to 0. Example: pin
    /// 4 gives 36.
    /// </summary>
    internal static int StepperKonvOut(int Pin)
    {
        return Pin switch
        {
            1 => 2,
            2 => 34,
            3 => 33,
            4 => 36,
            5 => 35,
            6 => 38,
            7 => 37,
            8 => 40,
            _ => 0,
        };
    }
    /// <summary>
    /// Maps an MK44 port and pin to an output signal number, or 0 when there is no mapping. Port 1
    /// pins 1..9 keep their own numbers, and port 4 always gives 0. Port 5 splits by pin: pins 5, 7
    /// … 15 and 25, 27 … 33 give 15..25, while the pins in between give 27..36. Example: pin 7
    /// gives 16 and pin 8 gives 28.
    /// </summary>
    internal static int MK44KonvOut(int Pin, int Port)
    {
        return Port switch
        {
            1 => Pin switch
            {
                1 => 1,
                2 => 2,
                3 => 3,
                4 => 4,
                5 => 5,
                6 => 6,
                7 => 7,
                8 => 8,
                9 => 9,
                14 => 10,
                16 => 11,
                17 => 12,
                _ => 0,
            },
            2 => Pin switch
            {
                1 => 39,
                14 => 13,
                16 => 40,
                17 => 14,
                _ => 0,
            },
            3 => Pin switch
            {
                1 => 41,
                14 => 37,
                16 => 26,
                17 => 38,
                _ => 0,
            },
            4 => 0,
            5 => Pin switch
            {
                5 => 15,
                6 => 27,
                7 => 16,
                8 => 28,
                9 => 17,
                10 => 29,
                11 => 18,
                12 => 30,
                13 => 19,
                14 => 31,
                15 => 20,
                16 => 32,
                25 => 21,
                26 => 33,
                27 => 22,
                28 => 34,
                29 => 23,
                30 => 35,
                31 => 24,
                32 => 36,
                33 => 25,
                _ => 0,
            },
            _ => 0,
        };
    }
    /// <summary>
    /// Maps an LPT input port and pin to a signal number, or 0. The pairs it maps are exactly the
    /// ones LPTPinCheck accepts and GetInp decodes for MBNUM 10. Example: port 1, pin 2 gives 43,
    /// and port 4, pin 13 gives 1.
    /// </summary>
    internal static int LPTKonvInp(int Pin, int Port)
    {
        return Port switch
        {
            1 => Pin switch
            {
                2 => 43,
                15 => 42,
                3 => 45,
                4 => 44,
                5 => 46,
                6 => 47,
                7 => 48,
                8 => 49,
                9 => 50,
                10 => 51,
                11 => 53,
                12 => 52,
                13 => 54,
                _ => 0,
            },
            2 => Pin switch
            {
                15 => 39,
                10 => 36,
                11 => 38,
                12 => 41,
                13 => 40,
                _ => 0,
            },
            3 => Pin switch
            {
                15 => 13,
                10 => 32,
                11 => 35,
                12 => 34,
                13 => 37,
                _ => 0,
            },
            4 => Pin switch
            {
                2 => 9,
                15 => 14,
                3 => 10,
                4 => 11,
                5 => 12,
                6 => 8,
                7 => 7,
                8 => 6,
                9 => 5,
                10 => 4,
                11 => 3,
                12 => 2,
                13 => 1,
                _ => 0,
            },
            5 => Pin switch
            {
                2 => 28,
                15 => 15,
                3 => 27,
                4 => 25,
                5 => 26,
                6 => 23,
                7 => 24,
                8 => 21,
                9 => 22,
                10 => 19,
                11 => 20,
                12 => 17,
                13 => 18,
                _ => 0,
            },
            _ => 0,
        };
    }
    /// <summary>
    /// Maps stepper input pins 1..8 to the odd numbers 35..49, which equals 2*Pin+33. Example: pin
    /// 3 gives 39; any other pin gives 0.
    /// </summary>
    internal static int StepperKonvInp(int Pin)
    {
        return Pin switch
        {
            1 => 35,
            2 => 37,
            3 => 39,
            4 => 41,
            5 => 43,
            6 => 45,
            7 => 47,
            8 => 49,
            _ => 0,
        };
    }
    /// <summary>
    /// Maps an MK44 input port and pin to a signal number, or 0. The accepted pins for each port
    /// match GetInp's MBNUM 4 cases: port 1 takes 10..13 and 15, ports 2 and 3 take 2..13 and 15,
    /// and port 4 takes 5..16 and 25..33.
    /// </summary>
    internal static int MK44KonvInp(int Pin, int Port)
    {
        return Port switch
        {
            1 => Pin switch
            {
                10 => 54,
                11 => 52,
                12 => 53,
                13 => 51,
                15 => 50,
                _ => 0,
            },
            2 => Pin switch
            {
                2 => 48,
                3 => 47,
                4 => 46,
                5 => 45,
                6 => 44,
                7 => 43,
                8 => 42,
                9 => 41,
                10 => 40,
                11 => 39,
                12 => 38,
                13 => 37,
                15 => 36,
                _ => 0,
            },
            3 => Pin switch
            {
                2 => 49,
                3 => 35,
                4 => 34,
                5 => 33,
                6 => 32,
                7 => 31,
                8 => 30,
                9 => 29,
                10 => 27,
                11 => 28,
                12 => 4,
                13 => 15,
                15 => 1,
                _ => 0,
            },
            4 => Pin switch
            {
                5 => 26,
                6 => 14,
                7 => 25,
                8 => 13,
                9 => 24,
                10 => 12,
                11 => 23,
                12 => 11,
                13 => 22,
                14 => 10,
                15 => 21,
                16 => 9,
                25 => 20,
                26 => 8,
                27 => 19,
                28 => 7,
                29 => 18,
                30 => 6,
                31 => 17,
                32 => 5,
                33 => 16,
                _ => 0,
            },
            _ => 0,
        };
    }
    /// <summary>
    /// Tells whether signal record Sign has a port and pin that the LPT input layout can use. The
    /// record is read from the same 16-byte table as GetInp, so Sign should be 0..51 to stay within
    /// the 52 records that GetInp uses.
    /// </summary>
    internal static unsafe bool LPTPinCheck(int Sign)
    {
        sbyte port = *(sbyte*)((int)Engine + 164594 + Sign * 16);
        switch (port)
        {
            case 1:
            case 4:
            case 5:
                {
                    // Ports 1, 4 and 5 accept pins 2..13 and 15; pin 14, pin 1 and higher pins
                    // fall through to false.
                    switch (*(sbyte*)((int)Engine + 164593 + Sign * 16))
                    {
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                        case 9:
                        case 10:
                        case 11:
                        case 12:
                        case 13:
                        case 15:
                            {
                                return true;
                            }
                    }
                    break;
                }
            case 2:
            case 3:
                {
                    // Ports 2 and 3 accept only pins 10..13 and 15, which matches LPTKonvInp and
                    // GetInp for MBNUM 10.
                    switch (*(sbyte*)((int)Engine + 164593 + Sign * 16))
                    {
                        case 10:
                        case 11:
                        case 12:
                        case 13:
                        case 15:
                            {
                                return true;
                            }
                    }
                    break;
                }
        }
        // Any port other than 1..5, including 0, returns false.
        return false;
    }
    #endregion user functions
}
