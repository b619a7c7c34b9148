// Stand-in for ReactiveUI.Fody's helpers (the package is not served): only the members this
// code base calls. [Reactive] setters are rewritten by the weaver in Weaver/; an
// [ObservableAsProperty] is set by ToPropertyEx.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>The weaver makes this auto-property's setter raise PropertyChanged on a change.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute { }

    /// <summary>A property fed by ToPropertyEx.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ObservableAsPropertyAttribute : Attribute { }

    public static class ObservableAsPropertyExtensions
    {
        /// <summary>
        /// Each value the observable gives that differs from the property's is stored in it and
        /// source raises PropertyChanged for it. Disposing the result stops this.
        /// </summary>
        public static IDisposable ToPropertyEx<TObj, TRet>(this IObservable<TRet> item, TObj source, Expression<Func<TObj, TRet>> property)
            where TObj : IReactiveObject
        {
            var info = (PropertyInfo)((MemberExpression)property.Body).Member;
            return item.Subscribe(value =>
            {
                if (EqualityComparer<TRet>.Default.Equals((TRet)info.GetValue(source), value)) return;
                info.SetValue(source, value);
                source.RaisePropertyChanged(info.Name);
            });
        }
    }
}
