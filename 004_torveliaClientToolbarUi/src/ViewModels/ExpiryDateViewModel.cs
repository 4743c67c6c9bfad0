/*
 * Backs an expiry date-and-time picker that keeps the date apart from a 12-hour clock made of
 * Hour, Minute and an IsAfternoon flag. SetDateAndTime splits a DateTime into those parts, and
 * GetDateAndTime joins them back. The increment and toggle commands built in the constructor work
 * on Hour, Minute and the picker visibility flags through this view model.
 */
using torvelia.Client.ToolbarUi.Commands;
using torvelia.Client.ToolbarUi.ViewModels.SubModels;
using System;
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi.ViewModels
{
	public class ExpiryDateViewModel : ViewModelBase
	{
		public ExpiryDateViewModel(DateTime dateTime)
		{
			this.SetDateAndTime(dateTime);

            this.HourPickerCmd		= new HourPickerCommand(this);
            this.MinutePickerCmd	= new MinutePickerCommand(this);

			// The hour commands receive 1 and 12 and the minute commands receive 0 and 59. The +1
			// or -1 argument separates increase from decrease.
			this.IncHourCmd			= new IncrementCommand<int>(() => Hour, this, 1, 12, +1, true);
            this.DecHourCmd			= new IncrementCommand<int>(() => Hour, this, 1, 12, -1, true);
            this.IncMinuteCmd		= new IncrementCommand<int>(() => Minute, this, 0, 59, +1, true);
            this.DecMinuteCmd		= new IncrementCommand<int>(() => Minute, this, 0, 59, -1, true);
            this.OpenHourPickerCmd	= new ToggleBoolCommand(() => ShowHourPickers, this);
            this.OpenMinutePickerCmd= new ToggleBoolCommand(() => ShowMinutePickers, this);
            
			// DisplayHour is computed from Hour and has no setter, so its change notification has
			// to be raised whenever Hour changes.
			this.React(() => Hour, () => RaisePropertyChangedEvent(()=>DisplayHour));
        }

        public DateTime Date
        {
            get { return Get<DateTime>(DateTime.Now); }
            set { Set(value); }
        }

        public DateTime MinimumDate
        {
            get { return Get<DateTime>(DateTime.Today); }
            set { Set(value); }
        }

        public DateTime MaximumDate
        {
            get { return Get<DateTime>(DateTime.Today.AddYears(1)); }
            set { Set(value); }
        }

        public int Hour
        {
            get { return Get<int>(0); }
            set { Set(value); }
        }

        public int DisplayHour { get { return Hour; } }

        public int Minute
        {
            get { return Get<int>(0); }
            set { Set(value); }
        }

        public bool IsAfternoon
        {
            get { return Get<bool>(false); }
            set { Set(value); }
        }

        /// <summary>
        /// Each call resets MinimumDate to today and MaximumDate to ten years ahead, replacing the
        /// one-year value the MaximumDate getter passes to Get.
        /// </summary>
        public void SetDateAndTime(DateTime d)
        {
            Date            = d.Date;
            IsAfternoon     = d.Hour > 11;			            // 12 o'clock is a bit special and was throwing things
            // Only hours 13 to 23 lose 12. Noon stays 12 with IsAfternoon true, and midnight stays
            // 0 with IsAfternoon false. For example, 15:30 becomes Hour 3, IsAfternoon true,
            // Minute 30.
            Hour            = d.Hour - ((IsAfternoon && d.Hour != 12) ? 12 : 0);

            Minute          = d.Minute;
            MinimumDate     = DateTime.Today;
            MaximumDate     = DateTime.Today.AddYears(10);
        }

        public DateTime GetDateAndTime()
        {
            DateTime dt = Date;

            // Hour 12 counts as zero before the afternoon offset is added. So 12 with IsAfternoon
            // true gives 12:00, and 12 with IsAfternoon false gives 00:00. Hour 3 in the afternoon
            // with Minute 30 gives 15:30.
            dt = dt.AddHours((IsAfternoon ? 12 : 0) + (Hour == 12 ? 0 : Hour));
            dt = dt.AddMinutes(Minute);

            return dt;
        }

        #region Hour & Minute Pickers

        public bool ShowHourPickers
        {
            get { return Get<bool>(false); }
            set { Set(value); }
        }

        public bool ShowMinutePickers
        {
            get { return Get<bool>(false); }
            set { Set(value); }
        }

		#endregion

		public string RemoveCaption
		{
			get { return Get<string>(); }
			set { Set(value); }
		}

		public string SetCaption
		{
			get { return Get<string>(); }
			set { Set(value); }
		}

		public ICommand HourPickerCmd { get; private set; }
        public ICommand MinutePickerCmd { get; private set; }
        public ICommand IncHourCmd { get; private set; }
        public ICommand DecHourCmd { get; private set; }
        public ICommand IncMinuteCmd { get; private set; }
        public ICommand DecMinuteCmd { get; private set; }
        public ICommand OpenHourPickerCmd { get; private set; }
        public ICommand OpenMinutePickerCmd { get; private set; }
        public ICommand CloseCmd { get; set; }
    }
}
