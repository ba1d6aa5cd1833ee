/*
 * Talks to one switch controller and keeps what it has read from it. A connect method opens the
 * USB HID stream or an SSH, Telnet or HTTP client, and then readInstrument queries the identity
 * and modules through WriteToDevice and rebuilds the pick lists. Every later query and command
 * also goes through WriteToDevice, which picks the transport from Protocol and logs each exchange
 * while the data log is enabled. The simulated instrument skips the transports and most reads. A
 * connect call must come before anything else, because the transport fields stay null until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HidSharp;
using Renci.SshNet;
using RcmxGui.ViewModels;

namespace RcmxGui.Models
{
    /// <summary>
    /// One switch controller, reached over USB (HID) or Ethernet (SSH, Telnet or HTTP), or the
    /// simulated instrument that answers every command itself. Commands and replies follow the
    /// controller's command set: one line of ASCII text each way.
    /// </summary>
    public class InstrumentService
    {
        /// <summary>
        /// USB vendor and product id of the switch controller
        /// </summary>
        public const int VENDOR_ID = 0x1209;
        public const int PRODUCT_ID = 0x5243;

        /// <summary>
        /// Size of one HID report, report id included
        /// </summary>
        private const int REPORT_LENGTH = 64;

        private readonly DataLogger dataLogger;
        /// <summary>
        /// Lets one command/reply exchange run at a time, so two callers on the same connection
        /// never read each other's replies.
        /// </summary>
        private readonly SemaphoreSlim transportLock = new SemaphoreSlim(1, 1);
        private HidStream hidStream;
        private SshClient sshClient;
        private TcpClient telnetClient;
        private StreamReader telnetReader;
        private StreamWriter telnetWriter;
        private HttpClient httpClient;
        /// <summary>
        /// Kept after connecting because the HTTP transport sends it with every request.
        /// </summary>
        private string password;

        public ComType ComType { get; }
        /// <summary>
        /// Stays serial for USB; only ConnectToDeviceEthernet changes it.
        /// </summary>
        public ProtocolType Protocol { get; private set; } = ProtocolType.serial;
        public bool Simulated { get; private set; }
        public string SerialNumber { get; private set; }
        public string ModelName { get; private set; }
        public string Firmware { get; private set; }
        public string Label { get; private set; }
        public string Connection { get; }
        public string IpAddress { get; private set; }
        public string Port { get; private set; }
        public string MacAddress { get; private set; }
        public EthernetConfiguration EthernetConfig { get; private set; } = new EthernetConfiguration();
        public bool StartupStatesDefault { get; set; } = true;
        public List<Module> ModuleList { get; } = new List<Module>();
        public List<string> CommandHistory { get; } = new List<string>();
        public List<string> SwitchCommands { get; } = new List<string>();
        public List<string> SwitchQueries { get; } = new List<string>();
        public List<string> SystemQueries { get; } = new List<string>();

        public InstrumentService(ComType comType, DataLogger logger)
        {
            ComType = comType;
            dataLogger = logger;
            Connection = comType == ComType.usb ? "USB" : "Ethernet";
        }

        /// <summary>
        /// Adds the serial numbers of the switch controllers connected over USB to the list
        /// </summary>
        public static void GetConnectedSerialNumbers(ref List<string> serialNumbers)
        {
            // Each HID device with the controller's vendor and product id adds its serial number;
            // the list is not cleared first, so earlier entries stay.
            foreach (HidDevice device in DeviceList.Local.GetHidDevices(VENDOR_ID, PRODUCT_ID))
            {
                serialNumbers.Add(device.GetSerialNumber());
            }
        }

        /// <summary>
        /// Opens the USB controller with this serial number and reads it. An empty serial number
        /// makes the simulated instrument, with one module of each type.
        /// </summary>
        public async Task ConnectToDeviceUsb(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                Simulated = true;
                ModelName = "Simulated Instrument";
                SerialNumber = "00000000";
                Firmware = "Simulated";
                Label = "Simulated";
                ModuleList.Clear();
                // Makes one module per ModuleType, with its address and name taken from the enum
                // position: SPDT gets address 1 and "Switch 1", SP12T gets address 6 and "Switch
                // 6". Each module starts on its first path.
                foreach (ModuleType type in Enum.GetValues<ModuleType>())
                {
                    Module module = new Module(type, (int)type + 1, $"Switch {(int)type + 1}");
                    module.CurrentPath = module.Paths.First();
                    ModuleList.Add(module);
                }
                buildPickLists();
                return;
            }
            // Closes a stream left from an earlier connection before the new one is opened.
            hidStream?.Close();
            HidDevice device = DeviceList.Local.GetHidDevices(VENDOR_ID, PRODUCT_ID, null, serialNumber).FirstOrDefault()
                ?? throw new IOException($"No USB instrument with serial number {serialNumber} is connected");
            hidStream = device.Open();
            // Read waits at most 3000 ms for a reply and throws after that.
            hidStream.ReadTimeout = 3000;
            await readInstrument();
        }

        /// <summary>
        /// Connects over the protocol, address and port that were entered, then reads the
        /// instrument. A missing value throws ArgumentNullException, a malformed one
        /// FormatException.
        /// </summary>
        public async Task ConnectToDeviceEthernet(AddInstrumentViewModel input)
        {
            IPAddress address = IPAddress.Parse(input.IpAddress);
            int port = int.Parse(input.Port);
            password = input.Password;
            switch (input.Protocol)
            {
                case "SSH":
                    Protocol = ProtocolType.ssh;
                    // Connect blocks, so it runs on a pool thread; a refused login throws here
                    // before anything is read.
                    sshClient = new SshClient(address.ToString(), port, input.SshLogin, input.Password);
                    await Task.Run(() => sshClient.Connect());
                    break;
                case "Telnet":
                    Protocol = ProtocolType.telnet;
                    telnetClient = new TcpClient();
                    await telnetClient.ConnectAsync(address, port);
                    telnetReader = new StreamReader(telnetClient.GetStream(), Encoding.ASCII);
                    telnetWriter = new StreamWriter(telnetClient.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                    // With a password set, the first line sent is PWD and the instrument must
                    // answer exactly "1"; with no password, commands go out straight away.
                    if (!string.IsNullOrEmpty(password))
                    {
                        await telnetWriter.WriteLineAsync($"PWD {password}");
                        if (await telnetReader.ReadLineAsync() != "1")
                        {
                            throw new IOException("The instrument refused the password");
                        }
                    }
                    break;
                case "HTTP":
                    Protocol = ProtocolType.http;
                    // HTTP keeps no connection open, and each command becomes its own GET against
                    // this base address, so a bad address or password only shows up at the first
                    // read.
                    httpClient = new HttpClient { BaseAddress = new UriBuilder("http", address.ToString(), port).Uri };
                    break;
                default:
                    throw new ArgumentNullException(nameof(input.Protocol));
            }
            // Stored only after the transport is set up, so a failed connect leaves the earlier
            // values.
            IpAddress = input.IpAddress;
            Port = input.Port;
            await readInstrument();
        }

        /// <summary>
        /// Sends one command and returns the instrument's reply. The simulated instrument sends
        /// nothing and acknowledges with 1.
        /// </summary>
        public async Task<string> WriteToDevice(string command)
        {
            // The simulated instrument's fixed acknowledgement; a real reply replaces it.
            string reply = "1";
            if (!Simulated)
            {
                await transportLock.WaitAsync();
                try
                {
                    // SSH trims CR and LF from the reply, Telnet's ReadLine drops the line ending,
                    // USB trims the zero padding, and HTTP returns the body unchanged.
                    reply = Protocol switch
                    {
                        ProtocolType.ssh => await Task.Run(() => sshClient.RunCommand(command).Result.TrimEnd('\r', '\n')),
                        ProtocolType.telnet => await writeTelnet(command),
                        ProtocolType.http => await writeHttp(command),
                        _ => await Task.Run(() => writeUsb(command))
                    };
                }
                finally
                {
                    transportLock.Release();
                }
            }
            // Logged as command, tab, reply, newline after the lock is released, for simulated and
            // real instruments alike.
            if (dataLogger.Enabled)
            {
                await dataLogger.Log($"{command}\t{reply}\n");
            }
            return reply;
        }

        public async Task SetSwitchState(Module module, Path path)
        {
            // The reply is not checked, and CurrentPath changes only after the write returns, so a
            // throwing write leaves the old path. For example, an SP4T at address 1 going to
            // Port_3 sends "SP4T:1:STATE:3".
            await WriteToDevice($"{module.Type}:{module.Address}:STATE:{(int)path.State}");
            module.CurrentPath = path;
        }

        public async Task GetCurrentSwitchPaths()
        {
            if (Simulated)
            {
                return;
            }
            foreach (Module module in ModuleList)
            {
                // Modules are read one after another, in list order.
                await readCurrentPath(module);
            }
        }

        /// <summary>
        /// Reads the module's switch counters into CycleCounts, port 1 first
        /// </summary>
        public async Task GetSwitchCounter(Module module)
        {
            if (Simulated)
            {
                return;
            }
            // Cleared before the reads, so a failure partway through leaves only the counts read
            // so far.
            module.CycleCounts.Clear();
            // Disconnected has no counter, so an SP4T asks for ports 1 to 4 and gets four counts;
            // int.Parse throws on a reply that is not a number.
            foreach (Path path in module.Paths.Where(p => p.State != State.Disconnected))
            {
                module.CycleCounts.Add(int.Parse(await WriteToDevice($":UNIT:{module.Address}:PORT:{(int)path.State}:COUNTER?")));
            }
        }

        public async Task UpdateInstrumentAliasAsync(string label)
        {
            await WriteToDevice($":LABEL:{label}");
            Label = label;
        }

        public async Task UpdateSwitchAlias(Module module, string alias)
        {
            // Only the instrument is told; nothing on the module changes here.
            await WriteToDevice($":UNIT:{module.Address}:LABEL:{alias}");
        }

        /// <summary>
        /// Reads every network setting into EthernetConfig, and the MAC address
        /// </summary>
        public async Task GetEthernetConfiguration()
        {
            if (Simulated)
            {
                return;
            }
            EthernetConfiguration config = new EthernetConfiguration();
            // Each public property whose name does not start with Ignore is queried by its own
            // name, for example ":ETHERNET:SshPort?". The reply is converted to the property's
            // type: "1" means true for a bool, int.Parse is used for an int, and any other type
            // takes the text unchanged.
            foreach (var property in typeof(EthernetConfiguration).GetProperties().Where(p => !p.Name.StartsWith("Ignore")))
            {
                string reply = await WriteToDevice($":ETHERNET:{property.Name}?");
                if (property.PropertyType == typeof(bool))
                {
                    property.SetValue(config, reply == "1");
                }
                else if (property.PropertyType == typeof(int))
                {
                    property.SetValue(config, int.Parse(reply));
                }
                else
                {
                    property.SetValue(config, reply);
                }
            }
            // The new object replaces EthernetConfig only after every read has succeeded, so a
            // failure keeps the old settings.
            EthernetConfig = config;
            MacAddress = await WriteToDevice(":ETHERNET:MAC?");
        }

        /// <summary>
        /// Writes every network setting, leaving out the Enabled and Port settings of each
        /// service whose Ignore flag is set
        /// </summary>
        public async Task SetEthernetConfiguration(EthernetConfiguration config)
        {
            List<string> ignored = new List<string>();
            foreach (string service in new[] { "Ssh", "Http", "Telnet" })
            {
                // For Ssh this reads IgnoreSshEnable; when it is set, SshEnabled and SshPort are
                // left out of the writes below.
                if ((bool)typeof(EthernetConfiguration).GetProperty($"Ignore{service}Enable").GetValue(config))
                {
                    ignored.Add($"{service}Enabled");
                    ignored.Add($"{service}Port");
                }
            }
            foreach (var property in typeof(EthernetConfiguration).GetProperties())
            {
                if (property.Name.StartsWith("Ignore") || ignored.Contains(property.Name))
                {
                    continue;
                }
                object value = property.GetValue(config);
                // A bool goes out as 1 or 0, any other value as its text, and null as nothing
                // after the colon; SshPort 2022, for example, becomes ":ETHERNET:SshPort:2022".
                string text = value is bool flag ? (flag ? "1" : "0") : value?.ToString();
                await WriteToDevice($":ETHERNET:{property.Name}:{text}");
            }
        }

        public async Task GetSwitchStartupStates()
        {
            if (Simulated)
            {
                return;
            }
            // Any reply other than DEFAULT counts as last-state startup.
            StartupStatesDefault = await WriteToDevice(":STARTUP?") == "DEFAULT";
        }

        public async Task SaveSwitchStates(bool setToDefault)
        {
            await WriteToDevice(setToDefault ? ":STARTUP:DEFAULT" : ":STARTUP:LAST");
            StartupStatesDefault = setToDefault;
        }

        /// <summary>
        /// Restarts the instrument into its bootloader and closes the USB connection
        /// </summary>
        public async Task ResetBootloader()
        {
            await WriteToDevice(":BOOTLOADER");
            // Only the USB stream is closed; setting it to null lets a later USB connect open a
            // fresh one.
            hidStream?.Close();
            hidStream = null;
        }

        /// <summary>
        /// Reads identity and modules, then builds the pick lists from them
        /// </summary>
        private async Task readInstrument()
        {
            ModelName = await WriteToDevice(":MN?");
            SerialNumber = await WriteToDevice(":SN?");
            Firmware = await WriteToDevice(":FIRMWARE?");
            Label = await WriteToDevice(":LABEL?");
            // Cleared before the reads, so a failure partway through leaves a partial module list.
            ModuleList.Clear();
            // The units reply is split on semicolons into address=type entries, with empty entries
            // dropped; "1=SP4T;2=SPDT" gives an SP4T at address 1 and an SPDT at address 2.
            // Enum.Parse throws on a type name that ModuleType lacks.
            foreach (string unit in (await WriteToDevice(":UNITS?")).Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = unit.Split('=');
                int address = int.Parse(pair[0]);
                Module module = new Module(Enum.Parse<ModuleType>(pair[1]), address, await WriteToDevice($":UNIT:{address}:LABEL?"));
                // Each port's label is read into its path's alias; the Disconnected path has no
                // port label.
                foreach (Path path in module.Paths.Where(p => p.State != State.Disconnected))
                {
                    path.Alias = await WriteToDevice($":UNIT:{address}:PORT:{(int)path.State}:PLABEL?");
                }
                await readCurrentPath(module);
                ModuleList.Add(module);
            }
            buildPickLists();
        }

        private async Task readCurrentPath(Module module)
        {
            int state = int.Parse(await WriteToDevice($"{module.Type}:{module.Address}:STATE?"));
            // First throws when the reply names a state the module has no path for.
            module.CurrentPath = module.Paths.First(p => (int)p.State == state);
        }

        /// <summary>
        /// The Programming tab's pick lists: a state command for every path and a state query for
        /// every module, and the instrument's own queries
        /// </summary>
        private void buildPickLists()
        {
            SwitchCommands.Clear();
            SwitchQueries.Clear();
            SystemQueries.Clear();
            foreach (Module module in ModuleList)
            {
                foreach (Path path in module.Paths)
                {
                    // Adds one command per path, Disconnected included, as in "SP4T:1:STATE:0",
                    // followed by one state query per module.
                    SwitchCommands.Add($"{module.Type}:{module.Address}:STATE:{(int)path.State}");
                }
                SwitchQueries.Add($"{module.Type}:{module.Address}:STATE?");
            }
            SystemQueries.AddRange(new[] { ":MN?", ":SN?", ":FIRMWARE?", ":LABEL?", ":UNITS?", ":STARTUP?", ":ETHERNET:MAC?" });
        }

        private string writeUsb(string command)
        {
            // Byte 0 of the report stays zero as the report id. The command follows from byte 1
            // and is cut to 63 characters, and the rest of the 64 bytes stay zero.
            byte[] report = new byte[REPORT_LENGTH];
            Encoding.ASCII.GetBytes(command, 0, Math.Min(command.Length, REPORT_LENGTH - 1), report, 1);
            hidStream.Write(report);
            // Read blocks for one report, up to ReadTimeout; Trim drops zero bytes at both ends of
            // the text.
            return Encoding.ASCII.GetString(hidStream.Read()).Trim('\0');
        }

        private async Task<string> writeTelnet(string command)
        {
            await telnetWriter.WriteLineAsync(command);
            // A null line means the stream has ended, and this is raised as an IOException instead
            // of being returned as a null reply.
            return await telnetReader.ReadLineAsync() ?? throw new IOException("The instrument closed the connection");
        }

        private async Task<string> writeHttp(string command)
        {
            // The password travels as a PWD query parameter; with no password, no query is added.
            string query = string.IsNullOrEmpty(password) ? string.Empty : $"?PWD={Uri.EscapeDataString(password)}";
            // The command is escaped into one relative path, so ":SN?" becomes "%3ASN%3F" and its
            // colon and question mark reach the instrument as text. EnsureSuccessStatusCode turns
            // a refused request into an exception.
            HttpResponseMessage response = await httpClient.GetAsync(Uri.EscapeDataString(command) + query);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }
    }
}
