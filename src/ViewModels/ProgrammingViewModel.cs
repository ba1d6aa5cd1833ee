/*
 * Backs a console that sends text commands to the active instrument and shows a log of its
 * replies. Choosing an entry from any of the three picklists copies it into Command. SendCommand
 * writes Command to the instrument, prepends a tab-separated entry of time, command and response
 * to the instrument's CommandHistory, and rebuilds StatusLine from that history in padded columns.
 * The history is stored on the instrument rather than here, so changing the active service or
 * reselecting tab index 1 clears the shown text and reloads it from the instrument. Failures are
 * reported through the Error event instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using RcmxGui.Models;
using ReactiveUI;
using Avalonia.Threading;
using Avalonia;

namespace RcmxGui.ViewModels;

public class ProgrammingViewModel : ReactiveObject
{
    /// <summary>
    /// Handlers receive only the error text. This nested delegate hides System.EventHandler inside
    /// the class.
    /// </summary>
    public delegate void EventHandler(string message);
    public event EventHandler Error;
    public ICommand SendCommand { get; }
    public ICommand ClearText { get; }

    private string command;
    public string Command
    {
        get => command;
        set
        {
            command = value;
            this.RaisePropertyChanged();
        }
    }

    private List<string> switchCommands;
    public List<string> SwitchCommands
    {
        get => switchCommands;
        set
        {
            switchCommands = value;
            this.RaisePropertyChanged();
        }
    }

    private List<string> switchQueries;
    public List<string> SwitchQueries
    {
        get => switchQueries;
        set
        {
            switchQueries = value;
            this.RaisePropertyChanged();
        }
    }

    private List<string> systemQueries;
    public List<string> SystemQueries
    {
        get => systemQueries;
        set
        {
            systemQueries = value;
            this.RaisePropertyChanged();
        }
    }

    private string switchQuery;
    public string SwitchQuery
    {
        get => switchQuery;
        set
        {
            switchQuery = value;
            this.RaisePropertyChanged();
            // Choosing an entry also replaces the command text, so setting this property to
            // string.Empty clears Command as well; the same holds for the other two picklist
            // properties.
            Command = value;
        }
    }

    private string systemQuery;
    public string SystemQuery
    {
        get => systemQuery;
        set
        {
            systemQuery = value;
            this.RaisePropertyChanged();
            Command = value;
        }
    }

    private string switchCommand;
    public string SwitchCommand
    {
        get => switchCommand;
        set
        {
            switchCommand = value;
            this.RaisePropertyChanged();
            Command = value;
        }
    }

    private string statusLine;

    public string StatusLine
    {
        get => statusLine;
        set
        {
            statusLine = value;
            this.RaisePropertyChanged();
        }
    }

    private InstrumentService instrument;
    public InstrumentService Instrument
    {
        get => instrument;
        set
        {
            // Raises a notification only when the reference actually changes.
            if (instrument != value)
            {
                instrument = value;
                this.RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// Column widths for the history display. PadRight adds spaces to shorter text up to the width
    /// but leaves longer text whole, so a long command pushes the response column to the right.
    /// Example: a command "ABC" becomes "ABC" followed by 39 spaces.
    /// </summary>
    private const int TIME_TOTAL_WIDTH = 14;
    private const int COMMAND_TOTAL_WIDTH = 42;

    public ProgrammingViewModel(MainViewModel mainViewModel)
    {
        SendCommand = ReactiveCommand.Create(OnSendCommand);
        ClearText = ReactiveCommand.Create(OnClearText);

        mainViewModel.PropertyChanged += (sender, e) =>
        {
            // The order matters here. The picklists are replaced first, then the selections are
            // reset, which also empties Command. clearText must run before OnLoadCommandHistory
            // because loading appends to StatusLine.
            if (e.PropertyName == nameof(MainViewModel.ActiveService))
            {
                Instrument = mainViewModel.ActiveService;

                SwitchCommands = Instrument.SwitchCommands;
                SwitchQueries = Instrument.SwitchQueries;
                SystemQueries = Instrument.SystemQueries;

                SwitchCommand = string.Empty;
                SwitchQuery = string.Empty;
                SystemQuery = string.Empty;

                clearText();
                OnLoadCommandHistory();
            }
        };

        mainViewModel.PropertyChanged += (sender, e) =>
        {
            if (e.PropertyName == nameof(MainViewModel.SelectedTabIndex))
            {
                // Reselecting tab index 1 rebuilds the log from the stored history, which picks up
                // entries added while another tab was shown.
                if (mainViewModel.SelectedTabIndex == 1)
                {
                    clearText();
                    OnLoadCommandHistory();

                    SwitchCommand = string.Empty;
                    SwitchQuery = string.Empty;
                    SystemQuery = string.Empty;
                }
            }
        };
    }

    public void RaiseError(string message)
    {
        Error?.Invoke(message);
    }

    /// <summary>
    /// Because this method is async void, exceptions cannot reach the caller. The surrounding try
    /// routes any failure, including a failed write, to the Error event. An empty or null Command
    /// sends nothing.
    /// </summary>
    private async void OnSendCommand()
    {
        try
        {
            if (Instrument != null)
            {
                string time = DateTime.Now.ToLongTimeString();
                string command = string.Empty;
              if (Command != null && Command != string.Empty) {
                command = Command.PadRight(COMMAND_TOTAL_WIDTH);
                string response = await Instrument.WriteToDevice(Command);
                // An empty reply counts as a communication failure. The throw lands in the catch
                // below, and no history entry is added.
                if (response == string.Empty) {
                  throw new Exception ("Unable to communicate with instrument");
                }
                // The newest entry goes first, so the rebuilt log lists replies with the newest at
                // the top.
                Instrument.CommandHistory.Insert (0, $"{time}\t{Command}\t{response}");

                string history = string.Empty;
                // Rebuilds the whole log in the same column layout as OnLoadCommandHistory, but
                // replaces StatusLine instead of appending to it. An entry with fewer than three
                // tab-separated fields leaves the missing columns empty.
                foreach (string entry in Instrument.CommandHistory)
                {
                    string[] fields = entry.Split('\t');
                    time = string.Empty;
                    command = string.Empty;
                    response = string.Empty;

                    if (fields.Length > 0)
                    {
                        time = fields[0].PadRight(TIME_TOTAL_WIDTH);
                    }

                    if (fields.Length > 1)
                    {
                        command = fields[1].PadRight(COMMAND_TOTAL_WIDTH);
                    }

                    if (fields.Length > 2)
                    {
                        response = fields[2];
                    }

                    history += $"{time}{command}{response}\n";
                }

                StatusLine = history;
              }
            }
        }
        catch (Exception ex)
        {
            RaiseError("An unexpected error occurred: " + ex.Message);
        }
    }

    /// <summary>
    /// Clears only the visible log and the command box. The history is kept so it can be loaded
    /// again.
    /// </summary>
    private void clearText()
    {
        StatusLine = string.Empty;
        Command = string.Empty;
    }

    /// <summary>
    /// Unlike clearText, this also empties the instrument's stored history, so later reloads show
    /// nothing.
    /// </summary>
    private void OnClearText()
    {
        StatusLine = string.Empty;
        Command = string.Empty;

        Instrument?.CommandHistory.Clear();
    }

    /// <summary>
    /// Appends to StatusLine rather than replacing it, so callers clear it first. With no active
    /// instrument there is no history, and nothing is added.
    /// </summary>
    private void OnLoadCommandHistory()
    {
        if (Instrument == null)
        {
            return;
        }
        // Entries are read in stored order, which is newest first.
        foreach (string msg in Instrument.CommandHistory)
        {
            string[] msgdata = msg.Split('\t');
            string time = string.Empty;
            string command = string.Empty;
            string response = string.Empty;

            if (msgdata.Length > 0)
            {
                time = msgdata[0].PadRight(TIME_TOTAL_WIDTH);
            }

            if (msgdata.Length > 1)
            {
                command = msgdata[1].PadRight(COMMAND_TOTAL_WIDTH);
            }

            if (msgdata.Length > 2)
            {
                response = msgdata[2];
            }

            StatusLine += $"{time}{command}{response}\n";
        }
    }
}
