using HidSharp.Reports;
using ReactiveUI;

namespace RcmxGui.ViewModels
{
    public partial class ModuleDetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// Seeds the first eight labels with the same defaults that the Clear button restores in
        /// the view, so the two lists must change together. Only eight are set here, so the labels
        /// for rows nine to twelve have no default.
        /// </summary>
        public ModuleDetailsViewModel()
        {
            Label0 = "Port 1";
            Label1 = "Port 2";
            Label2 = "Port 3";
            Label3 = "Port 4";
            Label4 = "Port 5";
            Label5 = "Port 6";
            Label6 = "Port 7";
            Label7 = "Port 8";
        }

        /// <summary>
        /// Raises change notifications like the other properties. No binding in the shown window
        /// uses it.
        /// </summary>
        public bool IsRackModule
        {
            get => _isRackModule;
            set => this.RaiseAndSetIfChanged(ref _isRackModule, value);
        }

        /// <summary>
        /// Label0 to Label7 back the editable text boxes in rows one to eight. Each setter raises
        /// PropertyChanged only when the value differs, so assigning the current text again does
        /// not notify the view.
        /// </summary>
        public string Label0
        {
            get => _label0;
            set => this.RaiseAndSetIfChanged(ref _label0, value);
        }
        
        public string Label1
        {
            get => _label1;
            set => this.RaiseAndSetIfChanged(ref _label1, value);
        }
        public string Label2
        {
            get => _label2;
            set => this.RaiseAndSetIfChanged(ref _label2, value);
        }
        public string Label3
        {
            get => _label3;
            set => this.RaiseAndSetIfChanged(ref _label3, value);
        }
        public string Label4
        {
            get => _label4;
            set => this.RaiseAndSetIfChanged(ref _label4, value);
        }
        public string Label5
        {
            get => _label5;
            set => this.RaiseAndSetIfChanged(ref _label5, value);
        }
        public string Label6
        {
            get => _label6;
            set => this.RaiseAndSetIfChanged(ref _label6, value);
        }
        public string Label7
        {
            get => _label7;
            set => this.RaiseAndSetIfChanged(ref _label7, value);
        }
        
        /// <summary>
        /// Controls the header of the third column. The column holds the cycle counts, and this
        /// flag is set apart from the per-row CyclesVisible flags.
        /// </summary>
        public bool CyclesLabelVisible
        {
            get => _cyclesLabelVisible;
            set => this.RaiseAndSetIfChanged(ref _cyclesLabelVisible, value);
        }
        
        /// <summary>
        /// IndexVisible0 to IndexVisible11 each show or hide both the row number and the label box
        /// of one row, so a hidden row hides its label as well. Its cycle count has its own flag.
        /// </summary>
        public bool IndexVisible0
        {
            get => _indexVisible0;
            set => this.RaiseAndSetIfChanged(ref _indexVisible0, value);
        }
        public bool IndexVisible1
        {
            get => _indexVisible1;
            set => this.RaiseAndSetIfChanged(ref _indexVisible1, value);
        }
        public bool IndexVisible2
        {
            get => _indexVisible2;
            set => this.RaiseAndSetIfChanged(ref _indexVisible2, value);
        }
        public bool IndexVisible3
        {
            get => _indexVisible3;
            set => this.RaiseAndSetIfChanged(ref _indexVisible3, value);
        }
        public bool IndexVisible4
        {
            get => _indexVisible4;
            set => this.RaiseAndSetIfChanged(ref _indexVisible4, value);
        }
        public bool IndexVisible5
        {
            get => _indexVisible5;
            set => this.RaiseAndSetIfChanged(ref _indexVisible5, value);
        }
        public bool IndexVisible6
        {
            get => _indexVisible6;
            set => this.RaiseAndSetIfChanged(ref _indexVisible6, value);
        }
        public bool IndexVisible7
        {
            get => _indexVisible7;
            set => this.RaiseAndSetIfChanged(ref _indexVisible7, value);
        }
        public bool IndexVisible8
        {
            get => _indexVisible8;
            set => this.RaiseAndSetIfChanged(ref _indexVisible8, value);
        }
        public bool IndexVisible9
        {
            get => _indexVisible9;
            set => this.RaiseAndSetIfChanged(ref _indexVisible9, value);
        }
        public bool IndexVisible10
        {
            get => _indexVisible10;
            set => this.RaiseAndSetIfChanged(ref _indexVisible10, value);
        }
        public bool IndexVisible11
        {
            get => _indexVisible11;
            set => this.RaiseAndSetIfChanged(ref _indexVisible11, value);
        }

        /// <summary>
        /// CyclesVisible0 to CyclesVisible11 show or hide only the read-only cycle box in the third
        /// column. A row can show its label without a count.
        /// </summary>
        public bool CyclesVisible0
        {
            get => _cyclesVisible0;
            set => this.RaiseAndSetIfChanged(ref _cyclesVisible0, value);
        }
        public bool CyclesVisible1
        {
            get => _cyclesVisible1;
            set => this.RaiseAndSetIfChanged(ref _cyclesVisible1, value);
        }
        public bool CyclesVisible2
        {
            get => _cyclesVisible2;
            set => this.RaiseAndSetIfChanged(ref _cyclesVisible2, value);
        }
        public bool CyclesVisible3
        {
            get => _cyclesVisible3;
            set => this.RaiseAndSetIfChanged(ref _cyclesVisible3, value);
        }
        public bool CyclesVisible4
        {
            get => _cyclesVisible4;
            set => this.RaiseAndSetIfChanged(ref _cyclesVisible4, value);
        }
        public bool CyclesVisible5
        {
            get => _cyclesVisible5;
            set => this.RaiseAndSetIfChanged(ref _cyclesVisible5, value);
        }
        public bool CyclesVisible6
        {
            get => _cyclesVisible6;
            set => this.RaiseAndSetIfChanged(ref _cyclesVisible6, value);
        }
        public bool CyclesVisible7
        {
            get => _cyclesVisible7;
            set => this.RaiseAndSetIfChanged(ref _cyclesVisible7, value);
        }
        public bool CyclesVisible8
        {
            get => _cyclesVisible8;
            set => this.RaiseAndSetIfChanged(ref _cyclesVisible8, value);
        }
        public bool CyclesVisible9
        {
            get => _cyclesVisible9;
            set => this.RaiseAndSetIfChanged(ref _cyclesVisible9, value);
        }
        public bool CyclesVisible10
        {
            get => _cyclesVisible10;
            set => this.RaiseAndSetIfChanged(ref _cyclesVisible10, value);
        }
        public bool CyclesVisible11
        {
            get => _cyclesVisible11;
            set => this.RaiseAndSetIfChanged(ref _cyclesVisible11, value);
        }

        /// <summary>
        /// The cycle counts are held as strings and bound to read-only text boxes, so the dialog
        /// never parses or checks them. Whatever text the caller sets is shown as it stands.
        /// </summary>
        public string Cycles0
        {
            get => _cycles0;
            set => this.RaiseAndSetIfChanged(ref _cycles0, value);
        }
        public string Cycles1
        {
            get => _cycles1;
            set => this.RaiseAndSetIfChanged(ref _cycles1, value);
        }
        public string Cycles2
        {
            get => _cycles2;
            set => this.RaiseAndSetIfChanged(ref _cycles2, value);
        }
        public string Cycles3
        {
            get => _cycles3;
            set => this.RaiseAndSetIfChanged(ref _cycles3, value);
        }
        public string Cycles4
        {
            get => _cycles4;
            set => this.RaiseAndSetIfChanged(ref _cycles4, value);
        }
        public string Cycles5
        {
            get => _cycles5;
            set => this.RaiseAndSetIfChanged(ref _cycles5, value);
        }
        public string Cycles6
        {
            get => _cycles6;
            set => this.RaiseAndSetIfChanged(ref _cycles6, value);
        }
        public string Cycles7
        {
            get => _cycles7;
            set => this.RaiseAndSetIfChanged(ref _cycles7, value);
        }
        public string Cycles8
        {
            get => _cycles8;
            set => this.RaiseAndSetIfChanged(ref _cycles8, value);
        }
        public string Cycles9
        {
            get => _cycles9;
            set => this.RaiseAndSetIfChanged(ref _cycles9, value);
        }
        public string Cycles10
        {
            get => _cycles10;
            set => this.RaiseAndSetIfChanged(ref _cycles10, value);
        }
        public string Cycles11
        {
            get => _cycles11;
            set => this.RaiseAndSetIfChanged(ref _cycles11, value);
        }
    }
}
