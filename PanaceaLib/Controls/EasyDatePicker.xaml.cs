using System;
using System.Windows;
using System.Windows.Controls;

namespace PanaceaLib.Controls
{
    /// <summary>
    ///     The date keyboard: day, month and year are picked with their own buttons.
    /// </summary>
    public partial class EasyDatePicker : UserControl
    {
        private TextBox _target;
        private DateTime _date;

        public EasyDatePicker()
        {
            InitializeComponent();
            Target = null;
        }

        /// <summary>
        ///     The box the picked date is written to: the date's text to Text, the DateTime to Tag.
        /// </summary>
        public TextBox Target
        {
            get { return _target; }
            set
            {
                _target = value;
                SetDate(value?.Tag as DateTime? ?? new DateTime(1980, 1, 1));
            }
        }

        private void SetDate(DateTime date)
        {
            _date = date;
            day.Text = date.Day.ToString();
            month.Text = date.ToString("MMMM");
            year.Text = date.Year.ToString();
        }

        private void Change_Click(object sender, RoutedEventArgs e)
        {
            var tag = (string)((FrameworkElement)sender).Tag;
            var step = int.Parse(tag.Substring(1));
            SetDate(tag[0] == 'd' ? _date.AddDays(step) : tag[0] == 'm' ? _date.AddMonths(step) : _date.AddYears(step));
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (_target != null)
            {
                _target.Text = _date.ToShortDateString();
                _target.Tag = _date;
            }
            Host.ThemeManager.HideKeyboard();
        }

        private void Hide_Click(object sender, RoutedEventArgs e)
        {
            Host.ThemeManager.HideKeyboard();
        }
    }
}
