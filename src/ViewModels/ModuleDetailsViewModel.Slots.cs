/*
 * Builds the slot-based display state for one module's details view. There are thirteen numbered
 * slots, each with a path label, a label visibility flag, a cycle-count text and a cycle-count
 * visibility flag, plus a shared cycles heading. The constructor stores the module and immediately
 * copies its path aliases and cycle counts into those slots, so the view has filled values from
 * the first binding. Every property setter stores its value and raises PropertyChanged through
 * ReactiveUI, so each slot assignment made during population notifies the view. Labels are filled
 * through a mapping from path index to slot that depends on module type, while cycle counts are
 * filled by index through reflection on property names.
 */
using ReactiveUI;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Platform;
using Avalonia.Threading;
using System;
using System.Collections.Concurrent;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media.TextFormatting;
using RcmxGui.Models;

namespace RcmxGui.ViewModels;

public partial class ModuleDetailsViewModel
{
    /// <summary>
    /// The module whose paths and cycle counts feed the slots. Its values are copied into the slots
    /// once, during construction; nothing in this file reads it again, so later changes to the
    /// module do not reach the slot properties through this code.
    /// </summary>
    public readonly Module ThisModule;

    /// <summary>
    /// Label text for slots 0 to 12. Slots that population does not assign stay null, and their
    /// matching IndexVisible flags stay false.
    /// </summary>
    private string label0;
    private string label1;
    private string label2;
    private string label3;
    private string label4;
    private string label5;
    private string label6;
    private string label7;
    private string label8;
    private string label9;
    private string label10;
    private string label11;
    private string label12;

    /// <summary>
    /// Heading above the cycle-count column and whether it is shown; population makes it visible
    /// only when the module has at least one cycle count. cycles0 to cycles12 hold each slot's
    /// count already converted to text.
    /// </summary>
    private bool cyclesLabelVisible;
    private string cyclesLabel;
    private string cycles0;
    private string cycles1;
    private string cycles2;
    private string cycles3;
    private string cycles4;
    private string cycles5;
    private string cycles6;
    private string cycles7;
    private string cycles8;
    private string cycles9;
    private string cycles10;
    private string cycles11;
    private string cycles12;

    /// <summary>
    /// Per-slot label visibility; false by default and set to true only for slots that population
    /// fills.
    /// </summary>
    private bool indexVisible0;
    private bool indexVisible1;
    private bool indexVisible2;
    private bool indexVisible3;
    private bool indexVisible4;
    private bool indexVisible5;
    private bool indexVisible6;
    private bool indexVisible7;
    private bool indexVisible8;
    private bool indexVisible9;
    private bool indexVisible10;
    private bool indexVisible11;
    private bool indexVisible12;

    /// <summary>
    /// Per-slot cycle-count visibility, set to true for indices 0 through CycleCounts.Count - 1.
    /// </summary>
    private bool cyclesVisible0;
    private bool cyclesVisible1;
    private bool cyclesVisible2;
    private bool cyclesVisible3;
    private bool cyclesVisible4;
    private bool cyclesVisible5;
    private bool cyclesVisible6;
    private bool cyclesVisible7;
    private bool cyclesVisible8;
    private bool cyclesVisible9;
    private bool cyclesVisible10;
    private bool cyclesVisible11;
    private bool cyclesVisible12;

    /// <summary>
    /// Like every property here, the setter raises PropertyChanged even when the new value equals
    /// the old one, so a repeated assignment still notifies bindings.
    /// </summary>
    public bool CyclesLabelVisible
    {
        get => cyclesLabelVisible;
        set
        {
            cyclesLabelVisible = value;
            this.RaisePropertyChanged();
        }
    }
    /// <summary>
    /// Cycles0 to Cycles12 and CyclesVisible0 to CyclesVisible12 are also set by name through
    /// reflection in populateFieldsInitial. Renaming any of them therefore breaks that lookup at
    /// run time rather than at compile time.
    /// </summary>
    public string Cycles0
    {
        get => cycles0;
        set
        {
            cycles0 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Cycles1
    {
        get => cycles1;
        set
        {
            cycles1 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Cycles2
    {
        get => cycles2;
        set
        {
            cycles2 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Cycles3
    {
        get => cycles3;
        set
        {
            cycles3 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Cycles4
    {
        get => cycles4;
        set
        {
            cycles4 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Cycles5
    {
        get => cycles5;
        set
        {
            cycles5 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Cycles6
    {
        get => cycles6;
        set
        {
            cycles6 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Cycles7
    {
        get => cycles7;
        set
        {
            cycles7 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Cycles8
    {
        get => cycles8;
        set
        {
            cycles8 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Cycles9
    {
        get => cycles9;
        set
        {
            cycles9 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Cycles10
    {
        get => cycles10;
        set
        {
            cycles10 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Cycles11
    {
        get => cycles11;
        set
        {
            cycles11 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Cycles12
    {
        get => cycles12;
        set
        {
            cycles12 = value;
            this.RaisePropertyChanged();
        }
    }
    public string CyclesLabel
    {
        get => cyclesLabel;
        set
        {
            cyclesLabel = value;
            this.RaisePropertyChanged();
        }
    }
    /// <summary>
    /// Label0 to Label12 are assigned through the explicit switch in populateFieldsInitial. Label12
    /// is not among its cases, so population leaves it unset.
    /// </summary>
    public string Label0
    {
        get => label0;
        set
        {
            label0 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Label1
    {
        get => label1;
        set
        {
            label1 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Label2
    {
        get => label2;
        set
        {
            label2 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Label3
    {
        get => label3;
        set
        {
            label3 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Label4
    {
        get => label4;
        set
        {
            label4 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Label5
    {
        get => label5;
        set
        {
            label5 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Label6
    {
        get => label6;
        set
        {
            label6 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Label7
    {
        get => label7;
        set
        {
            label7 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Label8
    {
        get => label8;
        set
        {
            label8 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Label9
    {
        get => label9;
        set
        {
            label9 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Label10
    {
        get => label10;
        set
        {
            label10 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Label11
    {
        get => label11;
        set
        {
            label11 = value;
            this.RaisePropertyChanged();
        }
    }
    public string Label12
    {
        get => label12;
        set
        {
            label12 = value;
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Population sets each IndexVisibleN together with LabelN, so label text and its visibility
    /// stay in step for every filled slot.
    /// </summary>
    public bool IndexVisible0
    {
        get => indexVisible0;
        set
        {
            indexVisible0 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool IndexVisible1
    {
        get => indexVisible1;
        set
        {
            indexVisible1 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool IndexVisible2
    {
        get => indexVisible2;
        set
        {
            indexVisible2 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool IndexVisible3
    {
        get => indexVisible3;
        set
        {
            indexVisible3 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool IndexVisible4
    {
        get => indexVisible4;
        set
        {
            indexVisible4 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool IndexVisible5
    {
        get => indexVisible5;
        set
        {
            indexVisible5 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool IndexVisible6
    {
        get => indexVisible6;
        set
        {
            indexVisible6 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool IndexVisible7
    {
        get => indexVisible7;
        set
        {
            indexVisible7 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool IndexVisible8
    {
        get => indexVisible8;
        set
        {
            indexVisible8 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool IndexVisible9
    {
        get => indexVisible9;
        set
        {
            indexVisible9 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool IndexVisible10
    {
        get => indexVisible10;
        set
        {
            indexVisible10 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool IndexVisible11
    {
        get => indexVisible11;
        set
        {
            indexVisible11 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool IndexVisible12
    {
        get => indexVisible12;
        set
        {
            indexVisible12 = value;
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// CyclesVisibleN receives a boxed true through PropertyInfo.SetValue, which still runs this
    /// setter and raises its notification.
    /// </summary>
    public bool CyclesVisible0
    {
        get => cyclesVisible0;
        set
        {
            cyclesVisible0 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool CyclesVisible1
    {
        get => cyclesVisible1;
        set
        {
            cyclesVisible1 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool CyclesVisible2
    {
        get => cyclesVisible2;
        set
        {
            cyclesVisible2 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool CyclesVisible3
    {
        get => cyclesVisible3;
        set
        {
            cyclesVisible3 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool CyclesVisible4
    {
        get => cyclesVisible4;
        set
        {
            cyclesVisible4 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool CyclesVisible5
    {
        get => cyclesVisible5;
        set
        {
            cyclesVisible5 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool CyclesVisible6
    {
        get => cyclesVisible6;
        set
        {
            cyclesVisible6 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool CyclesVisible7
    {
        get => cyclesVisible7;
        set
        {
            cyclesVisible7 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool CyclesVisible8
    {
        get => cyclesVisible8;
        set
        {
            cyclesVisible8 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool CyclesVisible9
    {
        get => cyclesVisible9;
        set
        {
            cyclesVisible9 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool CyclesVisible10
    {
        get => cyclesVisible10;
        set
        {
            cyclesVisible10 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool CyclesVisible11
    {
        get => cyclesVisible11;
        set
        {
            cyclesVisible11 = value;
            this.RaisePropertyChanged();
        }
    }
    public bool CyclesVisible12
    {
        get => cyclesVisible12;
        set
        {
            cyclesVisible12 = value;
            this.RaisePropertyChanged();
        }
    }

    public ModuleDetailsViewModel(Module module)
    {
        ThisModule = module;

        // Must come after the ThisModule assignment, because population reads every value from
        // that field.
        populateFieldsInitial();
    }

    /// <summary>
    /// Fills label slots from path aliases and cycle slots from cycle counts. For MTS and SPDT,
    /// path 0 goes to slot 0 and path 1 to slot 1. For every other type, path 0 is skipped and path
    /// i lands in slot i - 1, for i from 1 to 12. Example: a module with five paths fills Label0 to
    /// Label3 from paths 1 to 4 and sets IndexVisible0 to IndexVisible3 true, leaving the later
    /// slots hidden.
    /// </summary>
    private void populateFieldsInitial()
    {
        // MTS and SPDT modules show paths 0 and 1 directly in slots 0 and 1. This branch assumes
        // Paths has at least two entries and reads no further than index 1.
        if (ThisModule.Type == ModuleType.MTS || ThisModule.Type == ModuleType.SPDT) 
        {
            Label0 = ThisModule.Paths[0].Alias;
            Label1 = ThisModule.Paths[1].Alias;
            IndexVisible0 = true;
            IndexVisible1 = true;
        }
        else
        {
            // With zero or one path, this loop fills no slot. Paths past index 12 match no case
            // and are passed over.
            for (int i = 0; i < ThisModule.Paths.Count; i++)
            {
                // These module types give path 0 no slot, so the switch moves each remaining path
                // down by one slot.
                if (i == 0) continue;
                switch(i)
                {
                    case 1:
                        Label0 = ThisModule.Paths[1].Alias;
                        IndexVisible0 = true;
                        break;
                    case 2:
                        Label1 = ThisModule.Paths[2].Alias;
                        IndexVisible1 = true;
                        break;
                    case 3:
                        Label2 = ThisModule.Paths[3].Alias;
                        IndexVisible2 = true;
                        break;
                    case 4:
                        Label3 = ThisModule.Paths[4].Alias;
                        IndexVisible3 = true;
                        break;
                    case 5:
                        Label4 = ThisModule.Paths[5].Alias;
                        IndexVisible4 = true;
                        break;
                    case 6:
                        Label5 = ThisModule.Paths[6].Alias;
                        IndexVisible5 = true;
                        break;
                    case 7:
                        Label6 = ThisModule.Paths[7].Alias;
                        IndexVisible6 = true;
                        break;
                    case 8:
                        Label7 = ThisModule.Paths[8].Alias;
                        IndexVisible7 = true;
                        break;
                    case 9:
                        Label8 = ThisModule.Paths[9].Alias;
                        IndexVisible8 = true;
                        break;
                    case 10:
                        Label9 = ThisModule.Paths[10].Alias;
                        IndexVisible9 = true;
                        break;
                    case 11:
                        Label10 = ThisModule.Paths[11].Alias;
                        IndexVisible10 = true;
                        break;
                    case 12:
                        Label11 = ThisModule.Paths[12].Alias;
                        IndexVisible11 = true;
                        break;
                }
            }
        }
        // Slot i shows the count of port i+1, as with the labels.
        CyclesLabel = "Cycles";
        // With no cycle counts the heading stays hidden and the loop body never runs, so every
        // cycle slot keeps its default null text and false visibility.
        CyclesLabelVisible = ThisModule.CycleCounts.Count > 0;
        // Example: three counts whose ToString gives "5", "0" and "12" set Cycles0 = "5", Cycles1
        // = "0" and Cycles2 = "12", and set CyclesVisible0 to CyclesVisible2 true. Only the names
        // Cycles0 to Cycles12 exist, so this loop relies on CycleCounts having at most 13 entries.
        for (int i = 0; i < ThisModule.CycleCounts.Count; i++)
        {
            // GetProperty finds the public instance property by its exact name. SetValue runs that
            // property's setter, so each assignment raises PropertyChanged just as a direct
            // assignment would.
            GetType().GetProperty($"Cycles{i}").SetValue(this, ThisModule.CycleCounts[i].ToString());
            GetType().GetProperty($"CyclesVisible{i}").SetValue(this, true);
        }
    }
}
