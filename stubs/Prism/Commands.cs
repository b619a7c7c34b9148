// Stand-in for Prism's DelegateCommand (Prism is not served): only the members this code base
// calls.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        private Func<bool> _canExecute = () => true;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute();

        public abstract void Execute(object parameter);

        /// <summary>
        /// CanExecute reads the property; CanExecuteChanged is raised whenever its owner raises
        /// PropertyChanged for it.
        /// </summary>
        protected void Observe(Expression<Func<bool>> canExecuteExpression)
        {
            _canExecute = canExecuteExpression.Compile();
            var member = (MemberExpression)canExecuteExpression.Body;
            if (Expression.Lambda(member.Expression).Compile().DynamicInvoke() is INotifyPropertyChanged owner)
                owner.PropertyChanged += (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == member.Member.Name)
                        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                };
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;

        /// <summary>
        /// A null execute is accepted here and fails only when Execute runs, while Prism's
        /// constructor throws ArgumentNullException; the generic form behaves the same.
        /// </summary>
        public DelegateCommand(Action execute) => _execute = execute;

        public override void Execute(object parameter) => _execute();

        public DelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            Observe(canExecuteExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute) => _execute = execute;

        public override void Execute(object parameter) => _execute((T)parameter);

        public DelegateCommand<T> ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            Observe(canExecuteExpression);
            return this;
        }
    }
}
