// Replaces the ReactiveUI.Fody package (its helpers assembly): the attributes that the ReactiveUI weaver
// (../ReactiveUI.Fody) acts on, and ToPropertyEx for [ObservableAsProperty] get-only auto-properties.
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reflection;

namespace ReactiveUI.Fody.Helpers;

/// <summary>The weaver makes the setter of this auto-property raise PropertyChanging/PropertyChanged.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ReactiveAttribute : Attribute { }

/// <summary>A get-only auto-property that ToPropertyEx fills from an observable.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ObservableAsPropertyAttribute : Attribute { }

public static class ObservableAsPropertyExtensions
{
    /// <summary>
    /// Sets the get-only auto-property named by <paramref name="property"/> (through its backing field) to
    /// <paramref name="initialValue"/> and then to each new value of <paramref name="item"/>, raising
    /// PropertyChanged each time. Dispose the result to stop following the observable.
    /// </summary>
    public static IDisposable ToPropertyEx<TObj, TRet>(this IObservable<TRet> item, TObj source,
        Expression<Func<TObj, TRet>> property, TRet initialValue = default)
        where TObj : ReactiveObject
    {
        var prop = (PropertyInfo)((MemberExpression)property.Body).Member;
        var field = prop.DeclaringType.GetField($"<{prop.Name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)
            ?? throw new ArgumentException($"{prop.Name} is not an auto-property", nameof(property));
        return item.StartWith(initialValue).DistinctUntilChanged().Subscribe(v =>
        {
            field.SetValue(source, v);
            source.RaisePropertyChanged(prop.Name);
        });
    }
}
