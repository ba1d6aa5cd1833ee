/*
 * Mirrors the active instrument's model, label, serial number, firmware and connection details
 * into bound properties for a summary display. The constructor subscribes to the main view model's
 * ActiveService changes, and the Instrument setter refreshes every property when a different
 * instance arrives. Edits to Label go to the device through an async alias update, and the stored
 * label changes only once the device accepts it. Failures from that update are reported through
 * the Error event.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Styling;
using Renci.SshNet;
using RcmxGui.Models;
using System.Reactive.Linq;
using ReactiveUI;
using System.Resources;

using System.Net.NetworkInformation;
using Avalonia.Controls;
using Avalonia.Media;

namespace RcmxGui.ViewModels
{
    public class InstrumentSummaryViewModel : ReactiveObject
    {
        private InstrumentService? instrument;
        private bool protocolVisible = false;
        public delegate void EventHandler(string message);
        private string? modelName;
        private string? label;
        private string? serialNumber;
        private string? firmware;
        private string? connection;
        private string? ipAddress;
        private string? port;
        private string? protocol;
        public event EventHandler? Error;

        public void RaiseError(string message)
            => Error?.Invoke(message);

        /// <summary>
        /// Refreshes the display only when a different instance is assigned.
        /// </summary>
        public InstrumentService? Instrument
        {
            get => instrument;
            set
            {
                if (instrument != value)
                {
                    instrument = value;
                    this.RaisePropertyChanged();
                    updateUiBoundProperties();
                }
            }
        }

        /// <summary>
        /// Instrument stays null until ActiveService next changes, since it is not read here.
        /// </summary>
        public InstrumentSummaryViewModel(MainViewModel mainViewModel)
        {
            mainViewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "ActiveService")
                {
                    Instrument = mainViewModel.ActiveService;
                }
            };
        }

        public string? ModelName
        {
            get => modelName;
            set
            {
                modelName = value;
                this.RaisePropertyChanged();
            }
        }

        public bool ProtocolVisible
        {
            get => protocolVisible;
            set
            {
                protocolVisible = value;
                this.RaisePropertyChanged();
            }
        }

        public string? Protocol
        {
            get => protocol;
            set
            {
                protocol = value;
                this.RaisePropertyChanged();
            }
        }

        public string? Label
        {
            get => label;
            set
            {
                // The label is sent to the device; the backing field changes only after the device
                // accepts it. The call is not awaited, so PropertyChanged fires before the field
                // updates, and again once it has.
                if (value != label)
                {
                    updateInstrumentLabel(value!);
                    this.RaisePropertyChanged();
                }
            }
        }

        public string? SerialNumber
        {
            get => serialNumber;
            set
            {
                serialNumber = value;
                this.RaisePropertyChanged();
            }
        }

        public string? Firmware
        {
            get => firmware;
            set
            {
                firmware = value;
                this.RaisePropertyChanged();
            }
        }

        public string? Connection
        {
            get => connection;
            set
            {
                connection = value;
                this.RaisePropertyChanged();
            }
        }

        public string? IpAddress
        {
            get => ipAddress;
            set
            {
                ipAddress = value;
                this.RaisePropertyChanged();
            }
        }

        public string? Port
        {
            get => port;
            set
            {
                port = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// With a null Instrument nothing is cleared, so the previous device's values stay shown.
        /// </summary>
        private void updateUiBoundProperties()
        {
            if(Instrument != null)
            {
                ModelName = Instrument.ModelName;
                // The field is set directly, so loading a device sends no alias update back to it.
                label = Instrument.Label;
                this.RaisePropertyChanged(nameof(Label));
                SerialNumber = Instrument.SerialNumber;
                Port = Instrument.Port;
                IpAddress = Instrument.IpAddress;
                Connection = Instrument.Connection;
                Firmware = Instrument.Firmware;
                // Enum name upper-cased; e.g. serial becomes "SERIAL".
                Protocol = Instrument.Protocol.ToString().ToUpper();
                // Exact, case-sensitive match on the connection text.
                ProtocolVisible = Instrument.Connection == "Ethernet";
            }
        }

        /// <summary>
        /// Upper-cases only the first character; e.g. "usb" gives "Usb", and null or empty input
        /// returns an empty string.
        /// </summary>
        private string firstCharToUpper(string input)
        {
            string? substring = string.Empty;

            if (input == null || input.Length == 0)
                return string.Empty;

            if(input.Length > 0)
            {
                substring = input.Substring(1);
            }

            return input.Substring(0, 1).ToUpper() + substring;
        }

        /// <summary>
        /// On success, the field and a second PropertyChanged follow. On failure, label keeps its
        /// old value, so the UI, which re-read Label after the setter's first notification, stays
        /// on the old text, and the error goes out through Error.
        /// </summary>
        private async Task updateInstrumentLabel(string newLabel)
        {
            try
            {
                await Instrument!.UpdateInstrumentAliasAsync(newLabel);
                label = newLabel;
                this.RaisePropertyChanged(nameof(Label));
            }
            catch(Exception e)
            {
                RaiseError("Unexpected error: " + e.Message);
            }
        }
    }
}
