/*
 * Shows a message box and native save and open file dialogs on behalf of view-model interactions.
 * Each handler sets the interaction's output so the waiting caller can resume. The file handlers
 * return the chosen path, or null when the dialog is dismissed.
 */
using System.Reactive;
using Microsoft.Win32;
using ReactiveUI;

using CForce2.ViewModels;

namespace CForce2.Gui;

public static class InteractionHandlers
{
    public static void ShowMessage(IInteractionContext<string, Unit> context)
    {
        System.Windows.MessageBox.Show
            (context.Input, "CO2LINK");
        context.SetOutput(Unit.Default);
    }

    public static void SaveFile(
        IInteractionContext<SelectFileOptions, string> context)
    {
        SaveFileDialog saveFileDialog = new()
        {
            Title = context.Input.Title,
            Filter = context.Input.Filter,
        };

        var result = saveFileDialog.ShowDialog();

        // ShowDialog returns a nullable bool, so only an explicit true counts as confirmation;
        // false or null yields a null path.
        context.SetOutput(result == true
            ? saveFileDialog.FileName : null);
    }

    public static void OpenFile(
        IInteractionContext<SelectFileOptions, string> context)
    {
        OpenFileDialog openFileDialog = new()
        {
            Title = context.Input.Title,
            Filter = context.Input.Filter,
            Multiselect = false
        };

        var result = openFileDialog.ShowDialog();

        context.SetOutput(result == true
            ? openFileDialog.FileName : null);
    }
}
