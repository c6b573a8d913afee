/*
 * Static ReactiveUI interactions let view models ask a view to show a message, or to pick a file
 * to open or save and return a possibly null path.
 */
using ReactiveUI;
using System.Reactive;

namespace CForce2.ViewModels;

public static class Interactions
{

    public static readonly Interaction<string, Unit> ShowMessage =
    new();

    public static readonly Interaction<SelectFileOptions, string?> SaveFile = new();

    public static readonly Interaction<SelectFileOptions, string?> OpenFile = new();
}
