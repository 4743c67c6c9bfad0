using System;
using System.Linq.Expressions;
using System.Reflection;
using galvadex.client.OL.OutlookToolbar.Wpf;

namespace torvelia.Client.ToolbarUi.ViewModels.SubModels
{
    /// <summary>Takes the hour picked (the command parameter) and closes the hour pickers.</summary>
    public class HourPickerCommand : BasicCommand
    {
        private readonly ExpiryDateViewModel vm;

        public HourPickerCommand(ExpiryDateViewModel vm)
        {
            this.vm = vm;
        }

        public override void OnExecute(object parameter)
        {
            vm.Hour = Convert.ToInt32(parameter);
            vm.ShowHourPickers = false;
        }
    }

    /// <summary>Takes the minute picked (the command parameter) and closes the minute pickers.</summary>
    public class MinutePickerCommand : BasicCommand
    {
        private readonly ExpiryDateViewModel vm;

        public MinutePickerCommand(ExpiryDateViewModel vm)
        {
            this.vm = vm;
        }

        public override void OnExecute(object parameter)
        {
            vm.Minute = Convert.ToInt32(parameter);
            vm.ShowMinutePickers = false;
        }
    }

    /// <summary>
    /// Adds step to a number property, within min and max; past an end it wraps to the other end,
    /// or stays at the end without wrap.
    /// </summary>
    public class IncrementCommand<T> : BasicCommand where T : struct, IConvertible
    {
        private readonly PropertyInfo property;
        private readonly ViewModelBase owner;
        private readonly double min, max, step;
        private readonly bool wrap;

        public IncrementCommand(Expression<Func<T>> property, ViewModelBase owner, T min, T max, T step, bool wrap)
        {
            this.property = (PropertyInfo)((MemberExpression)property.Body).Member;
            this.owner = owner;
            this.min = Convert.ToDouble(min);
            this.max = Convert.ToDouble(max);
            this.step = Convert.ToDouble(step);
            this.wrap = wrap;
        }

        public override void OnExecute(object parameter)
        {
            var value = Convert.ToDouble(property.GetValue(owner, null)) + step;
            if (value > max)
                value = wrap ? min : max;
            else if (value < min)
                value = wrap ? max : min;
            property.SetValue(owner, Convert.ChangeType(value, typeof(T)), null);
        }
    }

    /// <summary>Turns a bool property over.</summary>
    public class ToggleBoolCommand : BasicCommand
    {
        private readonly PropertyInfo property;
        private readonly ViewModelBase owner;

        public ToggleBoolCommand(Expression<Func<bool>> property, ViewModelBase owner)
        {
            this.property = (PropertyInfo)((MemberExpression)property.Body).Member;
            this.owner = owner;
        }

        public override void OnExecute(object parameter)
        {
            property.SetValue(owner, !(bool)property.GetValue(owner, null), null);
        }
    }
}
