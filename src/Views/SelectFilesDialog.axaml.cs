/*
 * User control bound to a ConfigurationViewModel that can show the platform's file picker for an
 * interaction whose input is a title string.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.ReactiveUI;
using Avalonia.Reactive;
using ReactiveUI;
using RcmxGui.ViewModels;
using Avalonia.Platform.Storage;
using Avalonia.Markup.Xaml;
using Avalonia;
using Avalonia.Styling;

namespace RcmxGui.Views;

public partial class SelectFilesDialog : ReactiveUserControl<ConfigurationViewModel>
{
    public SelectFilesDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Interaction handler shape: it takes a string prompt and is typed to answer with an array of
    /// paths.
    /// </summary>
    private async Task InteractionHandler(
        IInteractionContext<string, string[]> context)
    {
        // The storage provider comes from the top-level window hosting this control, and multiple
        // files may be picked.
        var result = await TopLevel.GetTopLevel(this).StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = context.Input,
            AllowMultiple = true
        });
    }
}
