/*
 * Backs a panel of up to twelve switch-module rows, each tied by position to one entry of the
 * active instrument's ModuleList, so row 1 maps to index 0 and so on. The instrument comes from
 * MainViewModel whenever its ActiveService changes. Whenever tab 0 is selected, the current switch
 * paths are read from the device and then copied into the bound properties: row visibility, module
 * aliases, path alias lists and the current path. Setting an alias or a selected path from the UI
 * sends a device command, and the model changes only after the write returns. A refresh goes
 * through those same setters, and equality checks in HandleAliasChangedAsync and onSwitchRaised
 * keep it from sending commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using RcmxGui.Models;
using ReactiveUI;

namespace RcmxGui.ViewModels;

/// <summary>
/// Every per-row member below is repeated twelve times, so a change to one row's logic must be made
/// in all twelve copies and in updateUiBoundProperties.
/// </summary>
public class SwitchControlViewModel : ReactiveObject
{
	/// <summary>
	/// Signature of the Error event. Inside this class the name hides System.EventHandler, so Error
	/// carries only a message string.
	/// </summary>
	public delegate void EventHandler(string message);

	/// <summary>
	/// Signature of EditedModule, which hands out the module whose row's ShowCycles command ran.
	/// </summary>
	public delegate void ModuleEventHandler(Module module);

	/// <summary>
	/// Signature of the private switch event: the module and the alias of the path to switch to.
	/// </summary>
	public delegate void SwitchHandler(Module module, string pathAlias);

	/// <summary>
	/// Backing field of Instrument. It is null until MainViewModel reports an ActiveService change,
	/// and most members below index into it without a null check.
	/// </summary>
	private InstrumentService instrument;

	/// <summary>
	/// Row visibility flags, written by updateUiBoundProperties from the module count.
	/// </summary>
	private bool row1_Visible;

	private bool row2_Visible;

	private bool row3_Visible;

	private bool row4_Visible;

	private bool row5_Visible;

	private bool row6_Visible;

	private bool row7_Visible;

	private bool row8_Visible;

	private bool row9_Visible;

	private bool row10_Visible;

	private bool row11_Visible;

	private bool row12_Visible;

	/// <summary>
	/// Last selection per row, stored before the device is asked to switch. It can differ from the
	/// module's CurrentPath until that write succeeds or the next refresh overwrites it.
	/// </summary>
	private string module1_SelectedPathAlias;

	private string module2_SelectedPathAlias;

	private string module3_SelectedPathAlias;

	private string module4_SelectedPathAlias;

	private string module5_SelectedPathAlias;

	private string module6_SelectedPathAlias;

	private string module7_SelectedPathAlias;

	private string module8_SelectedPathAlias;

	private string module9_SelectedPathAlias;

	private string module10_SelectedPathAlias;

	private string module11_SelectedPathAlias;

	private string module12_SelectedPathAlias;

	/// <summary>
	/// Path alias lists for each row's selector. updateUiBoundProperties clears and refills these
	/// same instances rather than assigning new ones, so bound controls keep their collection.
	/// </summary>
	public ObservableCollection<string> Module1_PathAliases { get; set; } = new ObservableCollection<string>();

	public ObservableCollection<string> Module2_PathAliases { get; set; } = new ObservableCollection<string>();

	public ObservableCollection<string> Module3_PathAliases { get; set; } = new ObservableCollection<string>();

	public ObservableCollection<string> Module4_PathAliases { get; set; } = new ObservableCollection<string>();

	public ObservableCollection<string> Module5_PathAliases { get; set; } = new ObservableCollection<string>();

	public ObservableCollection<string> Module6_PathAliases { get; set; } = new ObservableCollection<string>();

	public ObservableCollection<string> Module7_PathAliases { get; set; } = new ObservableCollection<string>();

	public ObservableCollection<string> Module8_PathAliases { get; set; } = new ObservableCollection<string>();

	public ObservableCollection<string> Module9_PathAliases { get; set; } = new ObservableCollection<string>();

	public ObservableCollection<string> Module10_PathAliases { get; set; } = new ObservableCollection<string>();

	public ObservableCollection<string> Module11_PathAliases { get; set; } = new ObservableCollection<string>();

	public ObservableCollection<string> Module12_PathAliases { get; set; } = new ObservableCollection<string>();

	/// <summary>
	/// Only a different reference triggers the notification and the refresh; assigning the same
	/// service again does nothing.
	/// </summary>
	public InstrumentService Instrument
	{
		get
		{
			return instrument;
		}
		set
		{
			if (instrument != value)
			{
				instrument = value;
				this.RaisePropertyChanged("Instrument");
				// Rebuilds every row from what the service already holds, without asking the
				// device for its switch state first.
				updateUiBoundProperties();
			}
		}
	}

	/// <summary>
	/// Per-row commands that hand that row's module to EditedModule listeners.
	/// </summary>
	public ICommand Switch1ShowCycles { get; }

	public ICommand Switch2ShowCycles { get; }

	public ICommand Switch3ShowCycles { get; }

	public ICommand Switch4ShowCycles { get; }

	public ICommand Switch5ShowCycles { get; }

	public ICommand Switch6ShowCycles { get; }

	public ICommand Switch7ShowCycles { get; }

	public ICommand Switch8ShowCycles { get; }

	public ICommand Switch9ShowCycles { get; }

	public ICommand Switch10ShowCycles { get; }

	public ICommand Switch11ShowCycles { get; }

	public ICommand Switch12ShowCycles { get; }

	/// <summary>
	/// Each row setter raises its notification on every write, even when the value has not changed.
	/// </summary>
	public bool Row1_Visible
	{
		get
		{
			return row1_Visible;
		}
		set
		{
			row1_Visible = value;
			this.RaisePropertyChanged("Row1_Visible");
		}
	}

	public bool Row2_Visible
	{
		get
		{
			return row2_Visible;
		}
		set
		{
			row2_Visible = value;
			this.RaisePropertyChanged("Row2_Visible");
		}
	}

	public bool Row3_Visible
	{
		get
		{
			return row3_Visible;
		}
		set
		{
			row3_Visible = value;
			this.RaisePropertyChanged("Row3_Visible");
		}
	}

	public bool Row4_Visible
	{
		get
		{
			return row4_Visible;
		}
		set
		{
			row4_Visible = value;
			this.RaisePropertyChanged("Row4_Visible");
		}
	}

	public bool Row5_Visible
	{
		get
		{
			return row5_Visible;
		}
		set
		{
			row5_Visible = value;
			this.RaisePropertyChanged("Row5_Visible");
		}
	}

	public bool Row6_Visible
	{
		get
		{
			return row6_Visible;
		}
		set
		{
			row6_Visible = value;
			this.RaisePropertyChanged("Row6_Visible");
		}
	}

	public bool Row7_Visible
	{
		get
		{
			return row7_Visible;
		}
		set
		{
			row7_Visible = value;
			this.RaisePropertyChanged("Row7_Visible");
		}
	}

	public bool Row8_Visible
	{
		get
		{
			return row8_Visible;
		}
		set
		{
			row8_Visible = value;
			this.RaisePropertyChanged("Row8_Visible");
		}
	}

	public bool Row9_Visible
	{
		get
		{
			return row9_Visible;
		}
		set
		{
			row9_Visible = value;
			this.RaisePropertyChanged("Row9_Visible");
		}
	}

	public bool Row10_Visible
	{
		get
		{
			return row10_Visible;
		}
		set
		{
			row10_Visible = value;
			this.RaisePropertyChanged("Row10_Visible");
		}
	}

	public bool Row11_Visible
	{
		get
		{
			return row11_Visible;
		}
		set
		{
			row11_Visible = value;
			this.RaisePropertyChanged("Row11_Visible");
		}
	}

	public bool Row12_Visible
	{
		get
		{
			return row12_Visible;
		}
		set
		{
			row12_Visible = value;
			this.RaisePropertyChanged("Row12_Visible");
		}
	}

	/// <summary>
	/// Alias getters read the model directly and return an empty string while no instrument is set
	/// or the list is too short for this row.
	/// </summary>
	public string Module1_Alias
	{
		get
		{
			if (Instrument != null && Instrument.ModuleList.Count > 0)
			{
				return Instrument.ModuleList[0].Alias;
			}
			return string.Empty;
		}
		set
		{
			// The returned task is not awaited. The property-changed notification therefore fires
			// before the alias is stored, and again once it is; errors arrive later through Error.
			// Instrument must be set, and the list must have at least this many modules, or the
			// indexer throws.
			HandleAliasChangedAsync(Instrument.ModuleList[0], value);
			this.RaisePropertyChanged("Module1_Alias");
		}
	}

	public string Module2_Alias
	{
		get
		{
			if (Instrument != null && Instrument.ModuleList.Count > 1)
			{
				return Instrument.ModuleList[1].Alias;
			}
			return string.Empty;
		}
		set
		{
			HandleAliasChangedAsync(Instrument.ModuleList[1], value);
			this.RaisePropertyChanged("Module2_Alias");
		}
	}

	public string Module3_Alias
	{
		get
		{
			if (Instrument != null && Instrument.ModuleList.Count > 2)
			{
				return Instrument.ModuleList[2].Alias;
			}
			return string.Empty;
		}
		set
		{
			HandleAliasChangedAsync(Instrument.ModuleList[2], value);
			this.RaisePropertyChanged("Module3_Alias");
		}
	}

	public string Module4_Alias
	{
		get
		{
			if (Instrument != null && Instrument.ModuleList.Count > 3)
			{
				return Instrument.ModuleList[3].Alias;
			}
			return string.Empty;
		}
		set
		{
			HandleAliasChangedAsync(Instrument.ModuleList[3], value);
			this.RaisePropertyChanged("Module4_Alias");
		}
	}

	public string Module5_Alias
	{
		get
		{
			if (Instrument != null && Instrument.ModuleList.Count > 4)
			{
				return Instrument.ModuleList[4].Alias;
			}
			return string.Empty;
		}
		set
		{
			HandleAliasChangedAsync(Instrument.ModuleList[4], value);
			this.RaisePropertyChanged("Module5_Alias");
		}
	}

	public string Module6_Alias
	{
		get
		{
			if (Instrument != null && Instrument.ModuleList.Count > 5)
			{
				return Instrument.ModuleList[5].Alias;
			}
			return string.Empty;
		}
		set
		{
			HandleAliasChangedAsync(Instrument.ModuleList[5], value);
			this.RaisePropertyChanged("Module6_Alias");
		}
	}

	public string Module7_Alias
	{
		get
		{
			if (Instrument != null && Instrument.ModuleList.Count > 6)
			{
				return Instrument.ModuleList[6].Alias;
			}
			return string.Empty;
		}
		set
		{
			HandleAliasChangedAsync(Instrument.ModuleList[6], value);
			this.RaisePropertyChanged("Module7_Alias");
		}
	}

	public string Module8_Alias
	{
		get
		{
			if (Instrument != null && Instrument.ModuleList.Count > 7)
			{
				return Instrument.ModuleList[7].Alias;
			}
			return string.Empty;
		}
		set
		{
			HandleAliasChangedAsync(Instrument.ModuleList[7], value);
			this.RaisePropertyChanged("Module8_Alias");
		}
	}

	public string Module9_Alias
	{
		get
		{
			if (Instrument != null && Instrument.ModuleList.Count > 8)
			{
				return Instrument.ModuleList[8].Alias;
			}
			return string.Empty;
		}
		set
		{
			HandleAliasChangedAsync(Instrument.ModuleList[8], value);
			this.RaisePropertyChanged("Module9_Alias");
		}
	}

	public string Module10_Alias
	{
		get
		{
			if (Instrument != null && Instrument.ModuleList.Count > 9)
			{
				return Instrument.ModuleList[9].Alias;
			}
			return string.Empty;
		}
		set
		{
			HandleAliasChangedAsync(Instrument.ModuleList[9], value);
			this.RaisePropertyChanged("Module10_Alias");
		}
	}

	public string Module11_Alias
	{
		get
		{
			if (Instrument != null && Instrument.ModuleList.Count > 10)
			{
				return Instrument.ModuleList[10].Alias;
			}
			return string.Empty;
		}
		set
		{
			HandleAliasChangedAsync(Instrument.ModuleList[10], value);
			this.RaisePropertyChanged("Module11_Alias");
		}
	}

	public string Module12_Alias
	{
		get
		{
			if (Instrument != null && Instrument.ModuleList.Count > 11)
			{
				return Instrument.ModuleList[11].Alias;
			}
			return string.Empty;
		}
		set
		{
			HandleAliasChangedAsync(Instrument.ModuleList[11], value);
			this.RaisePropertyChanged("Module12_Alias");
		}
	}

	/// <summary>
	/// Order in each selection setter: the field is stored, the switch event is raised, then the
	/// notification. The catch covers the lookup of the row's module, which throws when Instrument
	/// is null or the list is too short; the field already holds the new value then, but no
	/// notification is raised. The device write runs in onSwitchRaised, which reports its own
	/// errors.
	/// </summary>
	public string Module1_SelectedPathAlias
	{
		get
		{
			return module1_SelectedPathAlias;
		}
		set
		{
			try
			{
				module1_SelectedPathAlias = value;
				raiseSwitchHandler(Instrument.ModuleList[0], value);
				this.RaisePropertyChanged("Module1_SelectedPathAlias");
			}
			catch (Exception ex)
			{
				RaiseError("An unexpected error occurred: " + ex.Message);
			}
		}
	}

	public string Module2_SelectedPathAlias
	{
		get
		{
			return module2_SelectedPathAlias;
		}
		set
		{
			try
			{
				module2_SelectedPathAlias = value;
				raiseSwitchHandler(Instrument.ModuleList[1], value);
				this.RaisePropertyChanged("Module2_SelectedPathAlias");
			}
			catch (Exception ex)
			{
				RaiseError("An unexpected error occurred: " + ex.Message);
			}
		}
	}

	public string Module3_SelectedPathAlias
	{
		get
		{
			return module3_SelectedPathAlias;
		}
		set
		{
			try
			{
				module3_SelectedPathAlias = value;
				raiseSwitchHandler(Instrument.ModuleList[2], value);
				this.RaisePropertyChanged("Module3_SelectedPathAlias");
			}
			catch (Exception ex)
			{
				RaiseError("An unexpected error occurred: " + ex.Message);
			}
		}
	}

	public string Module4_SelectedPathAlias
	{
		get
		{
			return module4_SelectedPathAlias;
		}
		set
		{
			try
			{
				module4_SelectedPathAlias = value;
				raiseSwitchHandler(Instrument.ModuleList[3], value);
				this.RaisePropertyChanged("Module4_SelectedPathAlias");
			}
			catch (Exception ex)
			{
				RaiseError("An unexpected error occurred: " + ex.Message);
			}
		}
	}

	public string Module5_SelectedPathAlias
	{
		get
		{
			return module5_SelectedPathAlias;
		}
		set
		{
			try
			{
				module5_SelectedPathAlias = value;
				raiseSwitchHandler(Instrument.ModuleList[4], value);
				this.RaisePropertyChanged("Module5_SelectedPathAlias");
			}
			catch (Exception ex)
			{
				RaiseError("An unexpected error occurred: " + ex.Message);
			}
		}
	}

	public string Module6_SelectedPathAlias
	{
		get
		{
			return module6_SelectedPathAlias;
		}
		set
		{
			try
			{
				module6_SelectedPathAlias = value;
				raiseSwitchHandler(Instrument.ModuleList[5], value);
				this.RaisePropertyChanged("Module6_SelectedPathAlias");
			}
			catch (Exception ex)
			{
				RaiseError("An unexpected error occurred: " + ex.Message);
			}
		}
	}

	public string Module7_SelectedPathAlias
	{
		get
		{
			return module7_SelectedPathAlias;
		}
		set
		{
			try
			{
				module7_SelectedPathAlias = value;
				raiseSwitchHandler(Instrument.ModuleList[6], value);
				this.RaisePropertyChanged("Module7_SelectedPathAlias");
			}
			catch (Exception ex)
			{
				RaiseError("An unexpected error occurred: " + ex.Message);
			}
		}
	}

	public string Module8_SelectedPathAlias
	{
		get
		{
			return module8_SelectedPathAlias;
		}
		set
		{
			try
			{
				module8_SelectedPathAlias = value;
				raiseSwitchHandler(Instrument.ModuleList[7], value);
				this.RaisePropertyChanged("Module8_SelectedPathAlias");
			}
			catch (Exception ex)
			{
				RaiseError("An unexpected error occurred: " + ex.Message);
			}
		}
	}

	public string Module9_SelectedPathAlias
	{
		get
		{
			return module9_SelectedPathAlias;
		}
		set
		{
			try
			{
				module9_SelectedPathAlias = value;
				raiseSwitchHandler(Instrument.ModuleList[8], value);
				this.RaisePropertyChanged("Module9_SelectedPathAlias");
			}
			catch (Exception ex)
			{
				RaiseError("An unexpected error occurred: " + ex.Message);
			}
		}
	}

	public string Module10_SelectedPathAlias
	{
		get
		{
			return module10_SelectedPathAlias;
		}
		set
		{
			try
			{
				module10_SelectedPathAlias = value;
				raiseSwitchHandler(Instrument.ModuleList[9], value);
				this.RaisePropertyChanged("Module10_SelectedPathAlias");
			}
			catch (Exception ex)
			{
				RaiseError("An unexpected error occurred: " + ex.Message);
			}
		}
	}

	public string Module11_SelectedPathAlias
	{
		get
		{
			return module11_SelectedPathAlias;
		}
		set
		{
			try
			{
				module11_SelectedPathAlias = value;
				raiseSwitchHandler(Instrument.ModuleList[10], value);
				this.RaisePropertyChanged("Module11_SelectedPathAlias");
			}
			catch (Exception ex)
			{
				RaiseError("An unexpected error occurred: " + ex.Message);
			}
		}
	}

	public string Module12_SelectedPathAlias
	{
		get
		{
			return module12_SelectedPathAlias;
		}
		set
		{
			try
			{
				module12_SelectedPathAlias = value;
				raiseSwitchHandler(Instrument.ModuleList[11], value);
				this.RaisePropertyChanged("Module12_SelectedPathAlias");
			}
			catch (Exception ex)
			{
				RaiseError("An unexpected error occurred: " + ex.Message);
			}
		}
	}

	/// <summary>
	/// Raised with a readable message when a device command or a module lookup fails.
	/// </summary>
	public event EventHandler Error;

	/// <summary>
	/// Raised by the ShowCycles commands with the chosen module.
	/// </summary>
	public event ModuleEventHandler EditedModule;

	/// <summary>
	/// Private, so outside code cannot subscribe. raiseSwitchHandler invokes it without a null
	/// check and relies on the constructor attaching onSwitchRaised.
	/// </summary>
	private event SwitchHandler OnSwitchHandler;

	/// <summary>
	/// mainViewModel must not be null. Its current ActiveService is not read here, so Instrument
	/// stays null until that property next raises a change.
	/// </summary>
	public SwitchControlViewModel(MainViewModel mainViewModel)
	{
		Switch1ShowCycles = ReactiveCommand.Create(OnSwitch1ShowCycles);
		Switch2ShowCycles = ReactiveCommand.Create(OnSwitch2ShowCycles);
		Switch3ShowCycles = ReactiveCommand.Create(OnSwitch3ShowCycles);
		Switch4ShowCycles = ReactiveCommand.Create(OnSwitch4ShowCycles);
		Switch5ShowCycles = ReactiveCommand.Create(OnSwitch5ShowCycles);
		Switch6ShowCycles = ReactiveCommand.Create(OnSwitch6ShowCycles);
		Switch7ShowCycles = ReactiveCommand.Create(OnSwitch7ShowCycles);
		Switch8ShowCycles = ReactiveCommand.Create(OnSwitch8ShowCycles);
		Switch9ShowCycles = ReactiveCommand.Create(OnSwitch9ShowCycles);
		Switch10ShowCycles = ReactiveCommand.Create(OnSwitch10ShowCycles);
		Switch11ShowCycles = ReactiveCommand.Create(OnSwitch11ShowCycles);
		Switch12ShowCycles = ReactiveCommand.Create(OnSwitch12ShowCycles);
		OnSwitchHandler += onSwitchRaised;
		// Follows the active service; the assignment goes through Instrument, which refreshes the
		// rows.
		mainViewModel.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ActiveService")
			{
				Instrument = mainViewModel.ActiveService;
			}
		};
		// Each time tab 0 becomes selected, the switch paths are reread from the device. Selecting
		// any other tab does nothing here.
		mainViewModel.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedTabIndex" && mainViewModel.SelectedTabIndex == 0)
			{
				updateSwitchStatus();
			}
		};
	}

	/// <summary>
	/// Invokes Error only when something has subscribed; otherwise the message is dropped.
	/// </summary>
	public void RaiseError(string message)
	{
		this.Error?.Invoke(message);
	}

	public void RaiseModule(Module module)
	{
		this.EditedModule?.Invoke(module);
	}

	/// <summary>
	/// Row 1 handler. It and the eleven below index ModuleList without a check, so Instrument must
	/// be set and hold at least that many modules.
	/// </summary>
	private void OnSwitch1ShowCycles()
	{
		RaiseModule(Instrument.ModuleList[0]);
	}

	private void OnSwitch2ShowCycles()
	{
		RaiseModule(Instrument.ModuleList[1]);
	}

	private void OnSwitch3ShowCycles()
	{
		RaiseModule(Instrument.ModuleList[2]);
	}

	private void OnSwitch4ShowCycles()
	{
		RaiseModule(Instrument.ModuleList[3]);
	}

	private void OnSwitch5ShowCycles()
	{
		RaiseModule(Instrument.ModuleList[4]);
	}

	private void OnSwitch6ShowCycles()
	{
		RaiseModule(Instrument.ModuleList[5]);
	}

	private void OnSwitch7ShowCycles()
	{
		RaiseModule(Instrument.ModuleList[6]);
	}

	private void OnSwitch8ShowCycles()
	{
		RaiseModule(Instrument.ModuleList[7]);
	}

	private void OnSwitch9ShowCycles()
	{
		RaiseModule(Instrument.ModuleList[8]);
	}

	private void OnSwitch10ShowCycles()
	{
		RaiseModule(Instrument.ModuleList[9]);
	}

	private void OnSwitch11ShowCycles()
	{
		RaiseModule(Instrument.ModuleList[10]);
	}

	private void OnSwitch12ShowCycles()
	{
		RaiseModule(Instrument.ModuleList[11]);
	}

	/// <summary>
	/// Sends each path label from the edited details to the device, one command per port, in port
	/// order. Because it is async void, the caller regains control at the first await and cannot
	/// observe completion; failures go to Error. A null result sends nothing and leaves the rows
	/// untouched.
	/// </summary>
	public async void UpdateModule(Module module, ModuleDetailsViewModel result)
	{
		if (result == null)
		{
			return;
		}
		string response = string.Empty;
		// Labels are gathered by position, so labels[i] is the text for port i + 1.
		List<string> labels = new List<string>();
		labels.Add(result.Label0);
		labels.Add(result.Label1);
		labels.Add(result.Label2);
		labels.Add(result.Label3);
		labels.Add(result.Label4);
		labels.Add(result.Label5);
		labels.Add(result.Label6);
		labels.Add(result.Label7);
		labels.Add(result.Label8);
		labels.Add(result.Label9);
		labels.Add(result.Label10);
		labels.Add(result.Label11);
		int i = 0;
		int j = 0;
		// Only the first twelve labels exist, so labels[i] throws once labelCount exceeds 12.
		int labelCount = module.Paths.Count;
		// Modules whose Type is neither SPDT nor MTS have one extra leading entry in
		// Paths that is not labelled. That entry is skipped by starting j at 1, and one fewer
		// label is sent. Example: with 5 paths, ports 1 to 4 get labels 0 to 3, and those labels
		// are stored on Paths[1] to Paths[4].
		if (module.Type != ModuleType.SPDT && module.Type != ModuleType.MTS)
		{
			j++;
			labelCount--;
		}
		try
		{
			while (i < labelCount)
			{
				// Example: module address 3, i = 0 and label "A" give ":UNIT:3:PORT:1:PLABEL:A".
				string cmd = $":UNIT:{module.Address}:PORT:{i + 1}:PLABEL:{labels[i]}";
				// Each label waits for the previous reply, so commands never overlap.
				response = await Instrument.WriteToDevice(cmd);
				// The local alias is set only once the device has taken the label, so a failed
				// write leaves it as it was and is reported through Error.
				module.Paths[j].Alias = labels[i];
				// Newest entry first: local long time, command and device reply, separated by
				// tabs.
				Instrument.CommandHistory.Insert(0, $"{DateTime.Now.ToLongTimeString()}\t{cmd}\t{response}");
				i++;
				j++;
			}
		}
		catch (Exception e)
		{
			// The first failed write ends the loop. Labels sent before it stay applied on the
			// device and in Paths.
			RaiseError("An unexpected error occurred: " + e.Message);
		}
		// Runs after success and after failure, so the path lists show whichever labels were
		// stored.
		updateUiBoundProperties();
	}

	/// <summary>
	/// Triggered by selecting tab 0. Asks the service for the current paths, then refreshes the
	/// rows. If reading fails, the rows keep their previous values and the message goes to Error.
	/// </summary>
	private async void updateSwitchStatus()
	{
		if (Instrument == null)
		{
			return;
		}
		try
		{
			// Must finish before the refresh, because updateUiBoundProperties reads CurrentPath
			// from the model.
			await Instrument.GetCurrentSwitchPaths();
			updateUiBoundProperties();
		}
		catch (Exception e)
		{
			RaiseError("An unexpected error occurred: " + e.Message);
		}
	}

	/// <summary>
	/// Copies model state into every bound property. Example: with 3 modules, Row1 to Row3 become
	/// visible and Row4 to Row12 hidden. Rows past the count are only hidden, and their lists and
	/// selections keep their earlier contents.
	/// </summary>
	private void updateUiBoundProperties()
	{
		if (Instrument == null)
		{
			return;
		}
		Row1_Visible = Instrument.ModuleList.Count > 0;
		Row2_Visible = Instrument.ModuleList.Count > 1;
		Row3_Visible = Instrument.ModuleList.Count > 2;
		Row4_Visible = Instrument.ModuleList.Count > 3;
		Row5_Visible = Instrument.ModuleList.Count > 4;
		Row6_Visible = Instrument.ModuleList.Count > 5;
		Row7_Visible = Instrument.ModuleList.Count > 6;
		Row8_Visible = Instrument.ModuleList.Count > 7;
		Row9_Visible = Instrument.ModuleList.Count > 8;
		Row10_Visible = Instrument.ModuleList.Count > 9;
		Row11_Visible = Instrument.ModuleList.Count > 10;
		Row12_Visible = Instrument.ModuleList.Count > 11;
		if (Instrument != null && Instrument.ModuleList.Count > 0)
		{
			// Goes through the alias setter. The value equals the model's alias, so
			// HandleAliasChangedAsync sends nothing, but the setter still raises its notification.
			Module1_Alias = Instrument.ModuleList[0].Alias;
			// Rebuilt in Paths order, so a position in the list matches a position in Paths.
			Module1_PathAliases.Clear();
			for (int j = 0; j < Instrument.ModuleList[0].Paths.Count; j++)
			{
				Module1_PathAliases.Add(Instrument.ModuleList[0].Paths[j].Alias);
			}
			// Goes through the selection setter. onSwitchRaised returns at once because the alias
			// matches CurrentPath, so no switch command is sent.
			Module1_SelectedPathAlias = Instrument.ModuleList[0].CurrentPath.Alias;
		}
		if (Instrument != null && Instrument.ModuleList.Count > 1)
		{
			Module2_Alias = Instrument.ModuleList[1].Alias;
			Module2_PathAliases.Clear();
			for (int j = 0; j < Instrument.ModuleList[1].Paths.Count; j++)
			{
				Module2_PathAliases.Add(Instrument.ModuleList[1].Paths[j].Alias);
			}
			Module2_SelectedPathAlias = Instrument.ModuleList[1].CurrentPath.Alias;
		}
		if (Instrument != null && Instrument.ModuleList.Count > 2)
		{
			Module3_Alias = Instrument.ModuleList[2].Alias;
			Module3_PathAliases.Clear();
			for (int j = 0; j < Instrument.ModuleList[2].Paths.Count; j++)
			{
				Module3_PathAliases.Add(Instrument.ModuleList[2].Paths[j].Alias);
			}
			Module3_SelectedPathAlias = Instrument.ModuleList[2].CurrentPath.Alias;
		}
		if (Instrument != null && Instrument.ModuleList.Count > 3)
		{
			Module4_Alias = Instrument.ModuleList[3].Alias;
			Module4_PathAliases.Clear();
			for (int j = 0; j < Instrument.ModuleList[3].Paths.Count; j++)
			{
				Module4_PathAliases.Add(Instrument.ModuleList[3].Paths[j].Alias);
			}
			Module4_SelectedPathAlias = Instrument.ModuleList[3].CurrentPath.Alias;
		}
		if (Instrument != null && Instrument.ModuleList.Count > 4)
		{
			Module5_Alias = Instrument.ModuleList[4].Alias;
			Module5_PathAliases.Clear();
			for (int j = 0; j < Instrument.ModuleList[4].Paths.Count; j++)
			{
				Module5_PathAliases.Add(Instrument.ModuleList[4].Paths[j].Alias);
			}
			Module5_SelectedPathAlias = Instrument.ModuleList[4].CurrentPath.Alias;
		}
		if (Instrument != null && Instrument.ModuleList.Count > 5)
		{
			Module6_Alias = Instrument.ModuleList[5].Alias;
			Module6_PathAliases.Clear();
			for (int j = 0; j < Instrument.ModuleList[5].Paths.Count; j++)
			{
				Module6_PathAliases.Add(Instrument.ModuleList[5].Paths[j].Alias);
			}
			Module6_SelectedPathAlias = Instrument.ModuleList[5].CurrentPath.Alias;
		}
		if (Instrument != null && Instrument.ModuleList.Count > 6)
		{
			Module7_Alias = Instrument.ModuleList[6].Alias;
			Module7_PathAliases.Clear();
			for (int j = 0; j < Instrument.ModuleList[6].Paths.Count; j++)
			{
				Module7_PathAliases.Add(Instrument.ModuleList[6].Paths[j].Alias);
			}
			Module7_SelectedPathAlias = Instrument.ModuleList[6].CurrentPath.Alias;
		}
		if (Instrument != null && Instrument.ModuleList.Count > 7)
		{
			Module8_Alias = Instrument.ModuleList[7].Alias;
			Module8_PathAliases.Clear();
			for (int j = 0; j < Instrument.ModuleList[7].Paths.Count; j++)
			{
				Module8_PathAliases.Add(Instrument.ModuleList[7].Paths[j].Alias);
			}
			Module8_SelectedPathAlias = Instrument.ModuleList[7].CurrentPath.Alias;
		}
		if (Instrument != null && Instrument.ModuleList.Count > 8)
		{
			Module9_Alias = Instrument.ModuleList[8].Alias;
			Module9_PathAliases.Clear();
			for (int j = 0; j < Instrument.ModuleList[8].Paths.Count; j++)
			{
				Module9_PathAliases.Add(Instrument.ModuleList[8].Paths[j].Alias);
			}
			Module9_SelectedPathAlias = Instrument.ModuleList[8].CurrentPath.Alias;
		}
		if (Instrument != null && Instrument.ModuleList.Count > 9)
		{
			Module10_Alias = Instrument.ModuleList[9].Alias;
			Module10_PathAliases.Clear();
			for (int j = 0; j < Instrument.ModuleList[9].Paths.Count; j++)
			{
				Module10_PathAliases.Add(Instrument.ModuleList[9].Paths[j].Alias);
			}
			Module10_SelectedPathAlias = Instrument.ModuleList[9].CurrentPath.Alias;
		}
		if (Instrument != null && Instrument.ModuleList.Count > 10)
		{
			Module11_Alias = Instrument.ModuleList[10].Alias;
			Module11_PathAliases.Clear();
			for (int j = 0; j < Instrument.ModuleList[10].Paths.Count; j++)
			{
				Module11_PathAliases.Add(Instrument.ModuleList[10].Paths[j].Alias);
			}
			Module11_SelectedPathAlias = Instrument.ModuleList[10].CurrentPath.Alias;
		}
		if (Instrument != null && Instrument.ModuleList.Count > 11)
		{
			Module12_Alias = Instrument.ModuleList[11].Alias;
			Module12_PathAliases.Clear();
			for (int j = 0; j < Instrument.ModuleList[11].Paths.Count; j++)
			{
				Module12_PathAliases.Add(Instrument.ModuleList[11].Paths[j].Alias);
			}
			Module12_SelectedPathAlias = Instrument.ModuleList[11].CurrentPath.Alias;
		}
	}

	/// <summary>
	/// Writes the module's current Alias to the device as "UNIT:{address}:LABEL:{alias}". The model
	/// is not changed and no history line is added; errors go to Error with the bare message.
	/// </summary>
	public async void UpdateAlias(Module module)
	{
		try
		{
			await Instrument.WriteToDevice($"UNIT:{module.Address}:LABEL:{module.Alias}");
		}
		catch (Exception e)
		{
			RaiseError(e.Message);
		}
	}

	/// <summary>
	/// Performs the device write behind the ModuleN_Alias setters. The module is looked up by
	/// reference in the current list; if it is no longer there, Find returns null and the resulting
	/// exception is reported through Error. An unchanged alias sends nothing.
	/// </summary>
	private async Task HandleAliasChangedAsync(Module module, string value)
	{
		try
		{
			Module myModule = Instrument.ModuleList.Find(x => ReferenceEquals(x, module));
			if (myModule.Alias != value)
			{
				// The alias is stored only after the service call completes, so a failure leaves
				// the old alias in place.
				await Instrument.UpdateSwitchAlias(myModule, value);
				myModule.Alias = value;
				// Maps the list index back to the property name; for example, index 2 gives
				// "Module3_Alias".
				this.RaisePropertyChanged($"Module{Instrument.ModuleList.IndexOf(myModule) + 1}_Alias");
			}
		}
		catch (Exception e)
		{
			RaiseError("An unexpected error occurred: " + e.Message);
		}
	}

	/// <summary>
	/// Handler of the private switch event. It returns without a command when the alias is null or
	/// already the current path, which is what keeps refreshes from switching. Because it is async
	/// void, the selection setter finishes before the write does.
	/// </summary>
	private async void onSwitchRaised(Module module, string pathAlias)
	{
		if (pathAlias == null || module.CurrentPath.Alias == pathAlias)
		{
			return;
		}
		Path thisPath = module.GetPathFromAlias(pathAlias);
		try
		{
			// The command carries the chosen path's state number, not its alias. Example: Type
			// SPDT, address 2 and a State that converts to 1 give "SPDT:2:STATE:1"; Type prints as
			// its enum name.
			string cmd = $"{module.Type}:{module.Address}:STATE:{(int)thisPath.State}";
			string response = await Instrument.WriteToDevice(cmd);
			// CurrentPath moves only after the device replies, so a failed write keeps the old
			// path.
			module.CurrentPath = thisPath;
			Instrument.CommandHistory.Insert(0, $"{DateTime.Now.ToLongTimeString()}\t{cmd}\t{response}");
		}
		catch (Exception e)
		{
			RaiseError(e.Message);
		}
	}

	/// <summary>
	/// Invokes the private event synchronously. Because onSwitchRaised is async void, this returns
	/// as soon as the write has started.
	/// </summary>
	private void raiseSwitchHandler(Module module, string pathAlias)
	{
		this.OnSwitchHandler(module, pathAlias);
	}
}
