namespace CForce2.ViewModels;

/// <summary>
/// What the file dialog of Interactions.OpenFile / SaveFile shows: its title and file filter.
/// </summary>
public record SelectFileOptions(string Title, string Filter, string InitialDirectory);
