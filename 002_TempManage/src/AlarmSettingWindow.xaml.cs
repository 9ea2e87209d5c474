/*
 * Edits up to two sets of low and high alarm limits held in a list of AlarmSetting entries. Each
 * limit has an enable box, a value, an alarm type index and a delay picked as hours, minutes and
 * seconds. The constructor fills the pickers and disables the second row, then ShowConfig copies
 * the first one or two entries into the controls. The second row is enabled only when the list has
 * two entries. On submit, GetConfig checks every field and writes back into the same list objects,
 * and the dialog closes with a true result only when that succeeds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TempManage.Model;

namespace TempManage
{
    /// <summary>
    /// AlarmSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AlarmSettingWindow : Window
    {
        /// <summary>
        /// Read only by GetConfig, where the value 0 turns on the -60..160 range check for all four
        /// limit boxes.
        /// </summary>
        public int TemperatureUnit { get; set; }
        /// <summary>
        /// Compared with "Humidity" in the constructor, where it only changes the unit label; no
        /// other logic reads it.
        /// </summary>
        public string TempRH { get; set; }
        /// <summary>
        /// Holds the caller's own list when it has entries, so GetConfig edits the caller's
        /// AlarmSetting objects in place. Entry 0 maps to the L1/H1 row and entry 1 to the L2/H2
        /// row; any further entries are neither shown nor edited.
        /// </summary>
        public List<AlarmSetting> _AlarmSettingList { get; private set; }

        public AlarmSettingWindow(string tempRH, int temperatureUnit, List<AlarmSetting> alarmList)
        {
            InitializeComponent();
            TemperatureUnit = temperatureUnit;
            TempRH = tempRH;
            if (TempRH == "Humidity")
                labTemperatureUnit.Content = Properties.Resources.l_076;
            // A null or empty list is replaced by a new list with one default AlarmSetting, so
            // ShowConfig and GetConfig always have a first entry. The caller's reference is not
            // updated in that case, so the edits are reachable only through _AlarmSettingList.
            if (alarmList == null || alarmList.Count == 0)
            {
                _AlarmSettingList = new List<AlarmSetting>();
                _AlarmSettingList.Add(new AlarmSetting());
            }
            else
            {
                _AlarmSettingList = alarmList;
            }

            // Each alarm type box gets the same two items. The selected index is what gets stored
            // as L_AlarmType or H_AlarmType, so the item order must match the stored values.
            cbbAlarmTypeHT2.ItemsSource = new string[] { Properties.Resources.l_285, Properties.Resources.l_286 };
            cbbAlarmTypeHT2.SelectedIndex = 0;
            cbbAlarmTypeHT.ItemsSource = new string[] { Properties.Resources.l_285, Properties.Resources.l_286 };
            cbbAlarmTypeHT.SelectedIndex = 0;
            cbbAlarmTypeLT.ItemsSource = new string[] { Properties.Resources.l_285, Properties.Resources.l_286 };
            cbbAlarmTypeLT.SelectedIndex = 0;
            cbbAlarmTypeLT2.ItemsSource = new string[] { Properties.Resources.l_285, Properties.Resources.l_286 };
            cbbAlarmTypeLT2.SelectedIndex = 0;

            // Hour pickers hold 00..99 and minute and second pickers hold 00..59. Because each
            // item's index equals its number, ShowConfig can set SelectedIndex straight from
            // GetTime, and GetConfig can parse the Text back.
            SetComboBox(cbbHT_h, 99);
            SetComboBox(cbbHT_m, 59);
            SetComboBox(cbbHT_s, 59);

            SetComboBox(cbbHT2_h, 99);
            SetComboBox(cbbHT2_m, 59);
            SetComboBox(cbbHT2_s, 59);

            SetComboBox(cbbLT_h, 99);
            SetComboBox(cbbLT_m, 59);
            SetComboBox(cbbLT_s, 59);

            SetComboBox(cbbLT2_h, 99);
            SetComboBox(cbbLT2_m, 59);
            SetComboBox(cbbLT2_s, 59);

            // Both second-row groups are disabled and unchecked before ShowConfig runs, so they
            // stay off unless the list has a second entry.
            LT2(false);
            HT2(false);
            ShowConfig();
        }
        /// <summary>
        /// Copies entry 0 into the L1/H1 controls. When entry 1 exists, it first enables that row
        /// and then copies it into the L2/H2 controls. First-row enable boxes are only ever set to
        /// checked here, never cleared.
        /// </summary>
        public void ShowConfig()
        {
            if (_AlarmSettingList.Count > 0)
            {
                AlarmSetting asg = _AlarmSettingList[0];
                if (asg.L_Enable)
                    ccbLT.IsChecked = true;
                txtLT.Text = asg.L.ToString();
                cbbAlarmTypeLT.SelectedIndex = asg.L_AlarmType;
                // GetTime splits the stored seconds into hours, minutes and seconds. For example,
                // 3725 gives 1, 2 and 5, which selects 01, 02 and 05. The stored delay is cast to
                // int first.
                cbbLT_h.SelectedIndex = GetTime((int)asg.L_DelayTime)[0];
                cbbLT_m.SelectedIndex = GetTime((int)asg.L_DelayTime)[1];
                cbbLT_s.SelectedIndex = GetTime((int)asg.L_DelayTime)[2];

                if (asg.H_Enable)
                    ccbHT.IsChecked = true;
                txtHT.Text = asg.H.ToString();
                cbbAlarmTypeHT.SelectedIndex = asg.H_AlarmType;
                cbbHT_h.SelectedIndex = GetTime((int)asg.H_DelayTime)[0];
                cbbHT_m.SelectedIndex = GetTime((int)asg.H_DelayTime)[1];
                cbbHT_s.SelectedIndex = GetTime((int)asg.H_DelayTime)[2];
            }
            if (_AlarmSettingList.Count > 1)
            {
                // Enabling the row also unchecks its boxes, so the checks below then set them from
                // entry 1.
                LT2(true);
                HT2(true);
                AlarmSetting asg = _AlarmSettingList[1];
                if (asg.L_Enable)
                    ccbLT2.IsChecked = true;
                txtLT2.Text = asg.L.ToString();
                cbbAlarmTypeLT2.SelectedIndex = asg.L_AlarmType;
                cbbLT2_h.SelectedIndex = GetTime((int)asg.L_DelayTime)[0];
                cbbLT2_m.SelectedIndex = GetTime((int)asg.L_DelayTime)[1];
                cbbLT2_s.SelectedIndex = GetTime((int)asg.L_DelayTime)[2];

                if (asg.H_Enable)
                    ccbHT2.IsChecked = true;
                txtHT2.Text = asg.H.ToString();
                cbbAlarmTypeHT2.SelectedIndex = asg.H_AlarmType;
                cbbHT2_h.SelectedIndex = GetTime((int)asg.H_DelayTime)[0];
                cbbHT2_m.SelectedIndex = GetTime((int)asg.H_DelayTime)[1];
                cbbHT2_s.SelectedIndex = GetTime((int)asg.H_DelayTime)[2];
            }
        }
        /// <summary>
        /// Validates every field first and writes into _AlarmSettingList only after all checks
        /// pass, so a rejected submit leaves the entries untouched. A blank or non-numeric field
        /// makes Convert throw; the catch below tells the user and returns false.
        /// </summary>
        public bool GetConfig()
        {
            try
            {
                // The range check runs only when TemperatureUnit is 0. It covers all four boxes,
                // including a disabled second row, so those boxes must still hold numbers in
                // range.
                if (TemperatureUnit == 0)
                {
                    if (!(Convert.ToDouble(txtLT.Text) >= -60 && Convert.ToDouble(txtLT.Text) <= 160
                    && Convert.ToDouble(txtHT.Text) >= -60 && Convert.ToDouble(txtHT.Text) <= 160
                    && Convert.ToDouble(txtLT2.Text) >= -60 && Convert.ToDouble(txtLT2.Text) <= 160
                    && Convert.ToDouble(txtHT2.Text) >= -60 && Convert.ToDouble(txtHT2.Text) <= 160)
                    )
                    {
                        MessageBox.Show(Properties.Resources.l_157 + " [-60-160]℃!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
                // Within a row, the low limit must sit below the high limit by at least 0.5. L 20
                // with H 20.4 is rejected because the gap is 0.4, while 20 with 20.5 passes.
                if (ccbLT.IsChecked == true && ccbHT.IsChecked == true)
                    {
                        if (Convert.ToDouble(txtLT.Text) >= Convert.ToDouble(txtHT.Text) || Math.Abs(Convert.ToDouble(txtLT.Text) - Convert.ToDouble(txtHT.Text)) < 0.5)
                        {
                            MessageBox.Show(Properties.Resources.l_290, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                    }
                    if (ccbLT2.IsChecked == true && ccbHT2.IsChecked == true)
                    {
                        if (Convert.ToDouble(txtLT2.Text) >= Convert.ToDouble(txtHT2.Text) || Math.Abs(Convert.ToDouble(txtLT2.Text) - Convert.ToDouble(txtHT2.Text)) < 0.5)
                        {
                            MessageBox.Show(Properties.Resources.l_290, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                    }
                    // Across rows, L1 must exceed L2 by at least 0.5 and H1 must sit below H2 by
                    // at least 0.5. With all four enabled, the limits therefore nest as L2 < L1 <
                    // H1 < H2.
                    if (ccbLT.IsChecked == true && ccbLT2.IsChecked == true)
                    {
                        if (Convert.ToDouble(txtLT.Text) <= Convert.ToDouble(txtLT2.Text) || Math.Abs(Convert.ToDouble(txtLT.Text) - Convert.ToDouble(txtLT2.Text)) < 0.5)
                        {
                            MessageBox.Show(Properties.Resources.l_291, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                    }
                    if (ccbHT.IsChecked == true && ccbHT2.IsChecked == true)
                    {
                        if (Convert.ToDouble(txtHT.Text) >= Convert.ToDouble(txtHT2.Text) || Math.Abs(Convert.ToDouble(txtHT.Text) - Convert.ToDouble(txtHT2.Text)) < 0.5)
                        {
                            MessageBox.Show(Properties.Resources.l_292, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                    }
                    // Delay in seconds built from the three pickers; for example, 01:30:00 gives
                    // 5400. The sum is computed even when the limit is unchecked, and it is stored
                    // either way.
                    int HT_DelayTime = Convert.ToInt32(cbbHT_h.Text) * 60 * 60 + Convert.ToInt32(cbbHT_m.Text) * 60 + Convert.ToInt32(cbbHT_s.Text);
                    if (ccbHT.IsChecked == true)
                    {
                        // An enabled delay must be 0 or lie between 10 and 65530 seconds, so 5 is
                        // rejected and 0 passes. GetTimeString shows the range in the message as
                        // 00:00:10 to 18:12:10, although the pickers allow up to 99:59:59.
                        if ((HT_DelayTime > 0 && HT_DelayTime < 10) || HT_DelayTime > 65530)
                        {
                            MessageBox.Show("H1 " + Properties.Resources.l_159 + " [" + GetTimeString(10) + "," + GetTimeString(65530) + "]", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                    }
                    int HT2_DelayTime = Convert.ToInt32(cbbHT2_h.Text) * 60 * 60 + Convert.ToInt32(cbbHT2_m.Text) * 60 + Convert.ToInt32(cbbHT2_s.Text);
                    if (ccbHT2.IsChecked == true)
                    {
                        if ((HT2_DelayTime > 0 && HT2_DelayTime < 10) || HT2_DelayTime > 65530)
                        {
                            MessageBox.Show("H2 " + Properties.Resources.l_159 + " [" + GetTimeString(10) + "," + GetTimeString(65530) + "]", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                    }
                    int LT_DelayTime = Convert.ToInt32(cbbLT_h.Text) * 60 * 60 + Convert.ToInt32(cbbLT_m.Text) * 60 + Convert.ToInt32(cbbLT_s.Text);
                    if (ccbLT.IsChecked == true)
                    {
                        if ((LT_DelayTime > 0 && LT_DelayTime < 10) || LT_DelayTime > 65530)
                        {
                            MessageBox.Show("L1 " + Properties.Resources.l_159 + " [" + GetTimeString(10) + "," + GetTimeString(65530) + "]", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                    }
                    int LT2_DelayTime = Convert.ToInt32(cbbLT2_h.Text) * 60 * 60 + Convert.ToInt32(cbbLT2_m.Text) * 60 + Convert.ToInt32(cbbLT2_s.Text);
                    if (ccbLT2.IsChecked == true)
                    {
                        if ((LT2_DelayTime > 0 && LT2_DelayTime < 10) || LT2_DelayTime > 65530)
                        {
                            MessageBox.Show("L2 " + Properties.Resources.l_159 + " [" + GetTimeString(10) + "," + GetTimeString(65530) + "]", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                    }

                    // Writes into the list passed to the constructor, so the caller sees the
                    // changes even if it ignores the dialog result. The limits are parsed before
                    // anything is written, so a box that does not parse leaves the list as it was.
                    double L1 = Convert.ToDouble(txtLT.Text), H1 = Convert.ToDouble(txtHT.Text);
                    // The second-row limits are parsed only when a second entry exists. Otherwise
                    // they are set to 0 and never written.
                    double L2 = _AlarmSettingList.Count > 1 ? Convert.ToDouble(txtLT2.Text) : 0;
                    double H2 = _AlarmSettingList.Count > 1 ? Convert.ToDouble(txtHT2.Text) : 0;
                    if (_AlarmSettingList.Count > 0)
                    {
                        AlarmSetting asg = _AlarmSettingList[0];
                        // The enable flag follows the checkbox. An unchecked limit still has its
                        // value, type and delay written.
                        if (ccbLT.IsChecked == true) asg.L_Enable = true; else asg.L_Enable = false;
                        asg.L = L1;
                        asg.L_AlarmType = cbbAlarmTypeLT.SelectedIndex;
                        asg.L_DelayTime = LT_DelayTime;

                        if (ccbHT.IsChecked == true) asg.H_Enable = true; else asg.H_Enable = false;
                        asg.H = H1;
                        asg.H_AlarmType = cbbAlarmTypeHT.SelectedIndex;
                        asg.H_DelayTime = HT_DelayTime;
                    }
                    if (_AlarmSettingList.Count > 1)
                    {
                        AlarmSetting asg = _AlarmSettingList[1];
                        if (ccbLT2.IsChecked == true) asg.L_Enable = true; else asg.L_Enable = false;
                        asg.L = L2;
                        asg.L_AlarmType = cbbAlarmTypeLT2.SelectedIndex;
                        asg.L_DelayTime = LT2_DelayTime;

                        if (ccbHT2.IsChecked == true) asg.H_Enable = true; else asg.H_Enable = false;
                        asg.H = H2;
                        asg.H_AlarmType = cbbAlarmTypeHT2.SelectedIndex;
                        asg.H_DelayTime = HT2_DelayTime;
                    }
                    return true;
            }
            catch (Exception)
            {
                // Reached when a limit box or picker text does not parse. GetConfig then returns
                // false and the dialog stays open.
                MessageBox.Show(Properties.Resources.l_169, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return false;

        }

        /// <summary>
        /// Fills the years begin..end, each padded to four digits; for example, 2020..2022 gives
        /// three items. The first item is selected.
        /// </summary>
        private void SetComboBoxYear(ComboBox cbb, int begin, int end)
        {
            string[] sz = new string[end - begin + 1];
            for (int i = 0; i <= end - begin; i++)
            {
                sz[i] = (begin + i).ToString().PadLeft(4, '0');
            }
            cbb.ItemsSource = sz;
            cbb.SelectedIndex = 0;
        }
        /// <summary>
        /// Items run 01..12, so index i stands for month i+1.
        /// </summary>
        private void SetComboBoxMonth(ComboBox cbb)
        {
            string[] sz = new string[12];
            for (int i = 0; i < 12; i++)
            {
                sz[i] = (i + 1).ToString().PadLeft(2, '0');
            }
            cbb.ItemsSource = sz;
            cbb.SelectedIndex = 0;
        }
        /// <summary>
        /// Always lists 01..31, whatever the month.
        /// </summary>
        private void SetComboBoxDay(ComboBox cbb)
        {
            string[] sz = new string[31];
            for (int i = 0; i < 31; i++)
            {
                sz[i] = (i + 1).ToString().PadLeft(2, '0');
            }
            cbb.ItemsSource = sz;
            cbb.SelectedIndex = 0;
        }
        /// <summary>
        /// Items run 00..max padded to two digits, so index i equals value i; max 99 gives 100
        /// items. A value above 99 would print three digits.
        /// </summary>
        private void SetComboBox(ComboBox cbb, int max)
        {
            string[] sz = new string[max + 1];
            for (int i = 0; i <= max; i++)
            {
                sz[i] = (i).ToString().PadLeft(2, '0');
            }
            cbb.ItemsSource = sz;
            cbb.SelectedIndex = 0;
        }
        /// <summary>
        /// Changing the enabled state also clears the check. A caller that enables the row must
        /// therefore restore the checked state afterwards, as ShowConfig does.
        /// </summary>
        public void HT2(bool enable)
        {
            ccbHT2.IsEnabled = enable;
            ccbHT2.IsChecked = false;
            txtHT2.IsEnabled = enable;
            cbbAlarmTypeHT2.IsEnabled = enable;

            cbbHT2_h.IsEnabled = enable;
            cbbHT2_m.IsEnabled = enable;
            cbbHT2_s.IsEnabled = enable;
        }
        public void LT2(bool enable)
        {
            ccbLT2.IsEnabled = enable;
            ccbLT2.IsChecked = false;
            txtLT2.IsEnabled = enable;
            cbbAlarmTypeLT2.IsEnabled = enable;

            cbbLT2_h.IsEnabled = enable;
            cbbLT2_m.IsEnabled = enable;
            cbbLT2_s.IsEnabled = enable;
        }

        private void ccbHT_Click(object sender, RoutedEventArgs e)
        {
            // The low and high boxes of the first row toggle together, so checking one checks the
            // other.
            ccbLT.IsChecked = ccbHT.IsChecked;
            // The second row is offered only when the list has an entry for it.
            if (ccbHT.IsChecked == true && _AlarmSettingList.Count > 1)
            {
                ccbHT2.IsEnabled = true;
                ccbLT2.IsEnabled = true;
            }
            else
            {
                ccbHT2.IsChecked = false;
                ccbHT2.IsEnabled = false;
                ccbLT2.IsChecked = false;
                ccbLT2.IsEnabled = false;
            }
        }

        /// <summary>
        /// Mirrors ccbHT_Click, keeping the first-row low and high boxes in step.
        /// </summary>
        private void ccbLT_Click(object sender, RoutedEventArgs e)
        {
            ccbHT.IsChecked = ccbLT.IsChecked;
            if (ccbLT.IsChecked == true && _AlarmSettingList.Count > 1)
            {
                ccbHT2.IsEnabled = true;
                ccbLT2.IsEnabled = true;
            }
            else
            {
                ccbHT2.IsChecked = false;
                ccbHT2.IsEnabled = false;
                ccbLT2.IsChecked = false;
                ccbLT2.IsEnabled = false;
            }
        }

        /// <summary>
        /// H2 cannot be checked while H1 is unchecked; the click is undone.
        /// </summary>
        private void ccbHT2_Click(object sender, RoutedEventArgs e)
        {
            if (ccbHT2.IsChecked == true)
            {
                if (ccbHT.IsChecked == false)
                    ccbHT2.IsChecked = false;
            }
        }

        /// <summary>
        /// L2 cannot be checked while L1 is unchecked.
        /// </summary>
        private void ccbLT2_Click(object sender, RoutedEventArgs e)
        {
            if (ccbLT2.IsChecked == true)
            {
                if (ccbLT.IsChecked == false)
                    ccbLT2.IsChecked = false;
            }
        }
        /// <summary>
        /// The hour part includes whole days, so 90000 seconds gives 25, 0, 0 rather than wrapping
        /// to 1. Negative input gives negative parts.
        /// </summary>
        public int[] GetTime(int seconds)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            int[] time = new int[3];
            time[0] = span.Hours + span.Days * 24;
            time[1] = span.Minutes;
            time[2] = span.Seconds;
            return time;
        }
        /// <summary>
        /// Joins the parts as hh:mm:ss with two-digit padding. An hour count of 100 or more prints
        /// three digits.
        /// </summary>
        public string GetTimeString(int seconds)
        {
            int[] time=GetTime(seconds);
            return time[0].ToString().PadLeft(2,'0')+":"+time[1].ToString().PadLeft(2,'0')+":"+ time[2].ToString().PadLeft(2,'0');
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // The dialog closes only when checking and write-back both succeed. On failure,
            // GetConfig has already shown a message.
            if (GetConfig())
                this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without calling GetConfig, so the list keeps the values it came in with.
            this.DialogResult = false;
        }
    }
}
