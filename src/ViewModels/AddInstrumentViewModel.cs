/*
 * Backs a form for adding an instrument, holding its IP address, password, protocol, port and SSH
 * login, and notifying bound controls when these change. Choosing a protocol sets a default port
 * and whether the SSH fields are enabled. AddDevice completes with this view model, so whatever
 * handles that command reads the entered values straight from it. The search command hands control
 * to whatever handles SearchDialog and copies the IP address of the returned instrument into
 * IpAddress.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive;
using System.Windows.Input;
using RcmxGui.Models;
using ReactiveUI;
using Renci.SshNet.Messages;
using static System.Net.Mime.MediaTypeNames;

namespace RcmxGui.ViewModels
{
    public class AddInstrumentViewModel : ReactiveObject
    {
        public InstrumentService Instrument { get; set; }
        
        public ICommand SearchInstrumentsCommand { get; }

        /// <summary>
        /// Its result is this instance, not a copy, so later edits to the form show up in the value
        /// already returned.
        /// </summary>
        public ReactiveCommand<Unit, AddInstrumentViewModel> AddDevice { get; }

        public ReactiveCommand<Unit, SearchInstrumentsViewModel> AddSearchDevice { get; }

        bool enableAll = true;

        public bool AllEnabled
        {
            // The setter raises a change notification on every set, even when the value is the
            // same.
            get { return enableAll; }
            set
            {
                enableAll = value;
                this.RaisePropertyChanged(nameof(AllEnabled));
            }
        } 

        public string IpAddress 
        { 
            get 
            { 
                return ipAddress;
            } 
            set
            {
                // Set by the user through binding and also by OnSearchForInstruments after a
                // search.
                ipAddress = value;
                this.RaisePropertyChanged(nameof(IpAddress));
            }
        }
        public string Password 
        { 
            get { return password; } 
            set
            {
                this.RaiseAndSetIfChanged(ref password, value);
            }
        }
        public string Protocol 
        { 
            get { return protocol; } 
            set
            {
                // The value is stored before the switch runs, and the switch runs on every set.
                // For example, "Telnet" turns SshEnable off and sets Port to "23". Any other text
                // leaves the port and flags as they were.
                this.RaiseAndSetIfChanged(ref protocol, value);

                switch (protocol)
                {
                    case "SSH":
                        SshEnable = true;
                        PortEnabled = true;
                        Port = "22";

                        break;

                    case "Telnet":
                        SshEnable = false;
                        PortEnabled = true;
                        Port = "23";

                        break;

                    case "HTTP":
                        SshEnable = false;
                        PortEnabled = true;
                        Port = "80";

                        break;
                }
            }
        }
        public string Port 
        { 
            get
            {
                return port;
            }
            set
            {
                // Stored as text and not checked, so it may hold a non-numeric port.
                port = value;
                this.RaisePropertyChanged(nameof(Port));
            }
        }
        public string SshLogin 
        { 
            get 
            { 
                return sshLogin; 
            } 
            set
            {
                this.RaiseAndSetIfChanged(ref sshLogin, value);
            }
        }

        public bool SshEnable
        {
            get
            {
                return sshEnabled;
            }
            set
            {
                sshEnabled = value;
                this.RaisePropertyChanged(nameof(SshEnable));
            }
        }

        public bool PortEnabled
        {
            get
            {
                return portEnabled;
            }
            set
            {
                portEnabled = value;
                this.RaisePropertyChanged(nameof(PortEnabled));
            }
        }
        public bool Search 
        { 
            get
            {
                return search;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref search, value);
            }
        }

        /// <summary>
        /// The handler registered for this interaction supplies the search view model, and it may
        /// supply null.
        /// </summary>
        public Interaction<Unit, SearchInstrumentsViewModel> SearchDialog { get; }

        public AddInstrumentViewModel()
        {
            AddDevice = ReactiveCommand.Create(() => this);
            SearchInstrumentsCommand = ReactiveCommand.Create(OnSearchForInstruments);

            SearchDialog = new Interaction<Unit, SearchInstrumentsViewModel>();
        }

        bool sshEnabled;
        bool portEnabled;
        string ipAddress;
        string password;
        string protocol;
        string port;
        string sshLogin;
        bool search;

        /// <summary>
        /// These three strings match the cases in the Protocol setter.
        /// </summary>
        public string[] Protocols { get; } = new[] {"SSH", "Telnet", "HTTP"};



        public void ConnectToInstrument()
        {
            var ip = string.Empty.Split(' ');
        }

        /// <summary>
        /// The method is async void because ReactiveCommand.Create takes an Action, so the command
        /// counts as finished once the dialog is awaited, not when it closes.
        /// </summary>
        async void OnSearchForInstruments()
        {
            var result = await SearchDialog.Handle(new Unit());

            // Without a result or a selected instrument, the current IP address is kept.
            if (result != null && result.SelectedInstrument != null)
            {
                IpAddress = result.SelectedInstrument.IpAddress;
            }
        }

        void OnCloseSearch()
        {
            
        }

    }
}
