/*
 * Combines commands into one ICommand: Execute passes the same parameter to each added command in
 * turn, CanExecute asks every one, and each member's CanExecuteChanged is re-raised with the
 * composite as sender. Having both Add and IEnumerable lets it be filled with a collection
 * initializer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    /// <summary>
    /// Runs its commands in the order they were added; it can execute when every one of them can.
    /// </summary>
    public class CompositeCommand : ICommand, IEnumerable<ICommand>
    {
        private readonly List<ICommand> commands = new List<ICommand>();

        public event EventHandler CanExecuteChanged;

        public void Add(ICommand command)
        {
            commands.Add(command);
            command.CanExecuteChanged += (s, e) => CanExecuteChanged?.Invoke(this, e);
        }

        public bool CanExecute(object parameter)
        {
            // With no commands added, All returns true.
            return commands.All(c => c.CanExecute(parameter));
        }

        public void Execute(object parameter)
        {
            // Runs over a copy, so a command that calls Add while running does not break the loop.
            foreach (var command in commands.ToList())
            {
                command.Execute(parameter);
            }
        }

        public IEnumerator<ICommand> GetEnumerator()
        {
            return commands.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
