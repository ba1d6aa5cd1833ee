/*
 * Searches once, at construction. One ":DISCOVER?" datagram goes to the discovery port, and every
 * answer within two seconds becomes a DeviceUdpSummary that is added to Devices on the UI thread.
 * Choosing a device fills SelectedItemString with its fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Avalonia.Threading;
using RcmxGui.Models;
using ReactiveUI;

namespace RcmxGui.ViewModels
{
    /// <summary>
    /// Searches the network for instruments: sends the discovery datagram and lists every answer
    /// that comes within a couple of seconds.
    /// </summary>
    public class SearchInstrumentsViewModel : ReactiveObject
    {
        private const int DISCOVERY_PORT = 4950;
        private const int SEARCH_MILLISECONDS = 2000;

        private DeviceUdpSummary selectedInstrument;
        private string selectedItemString;

        public ObservableCollection<DeviceUdpSummary> Devices { get; } = new ObservableCollection<DeviceUdpSummary>();

        public DeviceUdpSummary SelectedInstrument
        {
            get => selectedInstrument;
            set
            {
                selectedInstrument = value;
                this.RaisePropertyChanged();
                // Lists every property except Summary as "Name: value", one per line.
                SelectedItemString = value == null ? string.Empty : string.Join("\n",
                    typeof(DeviceUdpSummary).GetProperties().Where(p => p.Name != nameof(DeviceUdpSummary.Summary))
                        .Select(p => $"{p.Name}: {p.GetValue(value)}"));
            }
        }

        public string SelectedItemString
        {
            get => selectedItemString;
            set
            {
                selectedItemString = value;
                this.RaisePropertyChanged();
            }
        }

        public SearchInstrumentsViewModel()
        {
            // searchForDevices is async void, so the constructor returns at its first await while
            // the search goes on; its failures end up in SelectedItemString.
            searchForDevices();
        }

        /// <summary>
        /// The discovery address is the broadcast address, unless the setting
        /// RCMX_DISCOVERY_ADDRESS names another.
        /// </summary>
        private async void searchForDevices()
        {
            try
            {
                string setting = Environment.GetEnvironmentVariable("RCMX_DISCOVERY_ADDRESS");
                // The setting must parse as an IP address; a bad value throws and is shown as a
                // failed search.
                IPAddress address = string.IsNullOrEmpty(setting) ? IPAddress.Broadcast : IPAddress.Parse(setting);
                using UdpClient client = new UdpClient { EnableBroadcast = true };
                byte[] request = Encoding.ASCII.GetBytes(":DISCOVER?");
                await client.SendAsync(request, request.Length, new IPEndPoint(address, DISCOVERY_PORT));
                using CancellationTokenSource timeout = new CancellationTokenSource(SEARCH_MILLISECONDS);
                while (!timeout.IsCancellationRequested)
                {
                    // The token ends the wait after 2000 ms by throwing
                    // OperationCanceledException, which ends the loop.
                    UdpReceiveResult answer = await client.ReceiveAsync(timeout.Token);
                    DeviceUdpSummary device = new DeviceUdpSummary();
                    foreach (string line in Encoding.ASCII.GetString(answer.Buffer).Split('\n'))
                    {
                        // Each line is split at its first '=' only, so a value may itself contain
                        // '='. A line naming no property is skipped, and a line without '=' sets
                        // an empty value.
                        string[] pair = line.TrimEnd('\r').Split('=', 2);
                        typeof(DeviceUdpSummary).GetProperty(pair[0])?.SetValue(device, pair.Length > 1 ? pair[1] : string.Empty);
                    }
                    device.Summary = $"{device.ModelName} {device.SerialNumber} at {device.IpAddress}";
                    // Posted through the dispatcher because the loop may be running off the UI
                    // thread.
                    Dispatcher.UIThread.Post(() => Devices.Add(device));
                }
            }
            catch (OperationCanceledException)
            {
                // The search time is over.
            }
            catch (Exception e)
            {
                SelectedItemString = "Search failed: " + e.Message;
            }
        }
    }
}
