// Stand-in for the RF switch controller, a device these machines lack. It is not the device's
// firmware: it holds one controller's state in memory and answers the command set of
// shared/device-protocol.md on 127.0.0.1, over Telnet, HTTP and SSH, and the discovery datagram on
// UDP 4950. Start it with `node device.js`; stop it with Ctrl+C.
'use strict';

const crypto = require('crypto');
const dgram = require('dgram');
const http = require('http');
const net = require('net');
const readline = require('readline');
const { Server: SshServer } = require('ssh2');

const HOST = '127.0.0.1';
const DISCOVERY_PORT = 4950;
const PORT_COUNT = { SPDT: 2, MTS: 2, SP4T: 4, SP6T: 6, SP8T: 8, SP12T: 12 };

const device = {
  modelName: 'RC-4M',
  serialNumber: '11408230001',
  firmware: 'B7',
  label: 'Bench controller',
  startup: 'DEFAULT',
  mac: '02:00:5E:10:00:01',
  units: {},
  ethernet: {
    UseDhcpMode: '0', DhcpHostname: 'switch-controller', DhcpModeIpAddress: '0.0.0.0',
    DhcpModeSubnetMask: '0.0.0.0', DhcpModeGateway: '0.0.0.0', UseStaticMode: '1',
    StaticModeIpAddress: HOST, StaticModeSubnetMask: '255.0.0.0', StaticModeGateway: '127.0.0.1',
    SshUsername: 'admin', EthernetPassword: 'switch', RequirePassword: '1',
    SshEnabled: '1', HttpEnabled: '1', TelnetEnabled: '1', SshPort: '2222', HttpPort: '8080', TelnetPort: '2323',
  },
};
const BOOLEAN_SETTINGS = ['UseDhcpMode', 'UseStaticMode', 'RequirePassword', 'SshEnabled', 'HttpEnabled', 'TelnetEnabled'];
const NUMBER_SETTINGS = ['SshPort', 'HttpPort', 'TelnetPort'];

function addUnit(address, type, label) {
  const ports = PORT_COUNT[type];
  device.units[address] = {
    type,
    label,
    state: ports > 2 ? 0 : 1,
    labels: Array.from({ length: ports }, (_, i) => `Port ${i + 1}`),
    counters: new Array(ports).fill(0),
  };
}
addUnit(1, 'SP4T', 'Antenna select');
addUnit(2, 'SPDT', 'Bypass');
addUnit(3, 'SP6T', 'Filter bank');
addUnit(4, 'MTS', 'Transfer');

// New network settings take effect at the next start, so the services run on these.
const active = { ...device.ethernet };

function isNumber(text) {
  return /^\d+$/.test(text);
}

// Answers one command with one line, computed from the device's state.
function handle(line) {
  const command = line.startsWith(':') ? line.slice(1) : line;
  let m;
  if (command === 'MN?') return device.modelName;
  if (command === 'SN?') return device.serialNumber;
  if (command === 'FIRMWARE?') return device.firmware;
  if (command === 'LABEL?') return device.label;
  if ((m = /^LABEL:(.*)$/s.exec(command))) { device.label = m[1]; return '1'; }
  if (command === 'UNITS?') return Object.entries(device.units).map(([a, u]) => `${a}=${u.type}`).join(';');
  if (command === 'STARTUP?') return device.startup;
  if ((m = /^STARTUP:(DEFAULT|LAST)$/.exec(command))) { device.startup = m[1]; return '1'; }
  if (command === 'ETHERNET:MAC?') return device.mac;
  if ((m = /^ETHERNET:(\w+)\?$/.exec(command))) return device.ethernet[m[1]] ?? '0';
  if ((m = /^ETHERNET:(\w+):(.*)$/s.exec(command))) {
    const [, name, value] = m;
    if (!(name in device.ethernet)) return '0';
    if (BOOLEAN_SETTINGS.includes(name) && value !== '0' && value !== '1') return '0';
    if (NUMBER_SETTINGS.includes(name) && !isNumber(value)) return '0';
    device.ethernet[name] = value;
    return '1';
  }
  if (command === 'BOOTLOADER') return '1';
  if ((m = /^UNIT:(\d+):(.*)$/s.exec(command))) {
    const unit = device.units[m[1]];
    return unit ? handleUnit(unit, m[2]) : '0';
  }
  if ((m = /^(\w+):(\d+):STATE(\?|:(.*))$/s.exec(command))) {
    const unit = device.units[m[2]];
    if (!unit || unit.type !== m[1]) return '0';
    if (m[3] === '?') return String(unit.state);
    if (!isNumber(m[4])) return '0';
    const state = Number(m[4]);
    const lowest = unit.labels.length > 2 ? 0 : 1;
    if (state < lowest || state > unit.labels.length) return '0';
    unit.state = state;
    if (state > 0) unit.counters[state - 1] += 1;
    return '1';
  }
  return '0';
}

function handleUnit(unit, rest) {
  let m;
  if (rest === 'LABEL?') return unit.label;
  if ((m = /^LABEL:(.*)$/s.exec(rest))) { unit.label = m[1]; return '1'; }
  if (!(m = /^PORT:(\d+):(.*)$/s.exec(rest))) return '0';
  const port = Number(m[1]);
  if (port < 1 || port > unit.labels.length) return '0';
  const action = m[2];
  if (action === 'PLABEL?') return unit.labels[port - 1];
  if (action === 'COUNTER?') return String(unit.counters[port - 1]);
  if ((m = /^PLABEL:(.*)$/s.exec(action))) { unit.labels[port - 1] = m[1]; return '1'; }
  return '0';
}

function isBootloader(command) {
  return /^:?BOOTLOADER$/.test(command);
}

function answer(transport, command) {
  const reply = handle(command);
  console.log(`${transport}\t${command}\t${reply}`);
  return reply;
}

function passwordRequired() {
  return active.RequirePassword === '1';
}

// Telnet: one command a line, CR LF. A client with a password sends PWD first.
function startTelnet() {
  net.createServer((socket) => {
    let first = true;
    const lines = readline.createInterface({ input: socket, crlfDelay: Infinity });
    lines.on('line', (line) => {
      if (first) {
        first = false;
        const pwd = /^PWD (.*)$/s.exec(line);
        if (pwd) {
          if (passwordRequired() && pwd[1] !== active.EthernetPassword) { socket.destroy(); return; }
          socket.write('1\r\n');
          return;
        }
        if (passwordRequired()) { socket.destroy(); return; }
      }
      socket.write(answer('telnet', line) + '\r\n');
      if (isBootloader(line)) socket.end();
    });
    socket.on('error', () => {});
  }).listen(Number(active.TelnetPort), HOST, () => console.log(`Telnet on ${HOST}:${active.TelnetPort}`));
}

// HTTP: GET /{command}, with ?PWD={password} when the client has one.
function startHttp() {
  http.createServer((request, response) => {
    const url = new URL(request.url, `http://${HOST}`);
    if (passwordRequired() && url.searchParams.get('PWD') !== active.EthernetPassword) {
      response.writeHead(401, { 'Content-Type': 'text/plain' });
      response.end('Password required');
      return;
    }
    const command = decodeURIComponent(url.pathname.slice(1));
    const headers = { 'Content-Type': 'text/plain' };
    if (isBootloader(command)) headers.Connection = 'close';
    response.writeHead(200, headers);
    response.end(answer('http', command));
  }).listen(Number(active.HttpPort), HOST, () => console.log(`HTTP on ${HOST}:${active.HttpPort}`));
}

// SSH: password login; each command is one exec request and its output is the reply.
function startSsh() {
  const { privateKey } = crypto.generateKeyPairSync('rsa', {
    modulusLength: 2048,
    publicKeyEncoding: { type: 'pkcs1', format: 'pem' },
    privateKeyEncoding: { type: 'pkcs1', format: 'pem' },
  });
  new SshServer({ hostKeys: [privateKey] }, (client) => {
    client.on('authentication', (context) => {
      if (context.method === 'password' && context.username === active.SshUsername
          && context.password === active.EthernetPassword) {
        context.accept();
      } else {
        context.reject(['password']);
      }
    });
    client.on('ready', () => {
      client.on('session', (acceptSession) => {
        acceptSession().on('exec', (acceptExec, rejectExec, info) => {
          const stream = acceptExec();
          stream.write(answer('ssh', info.command));
          stream.exit(0);
          stream.end();
          if (isBootloader(info.command)) client.end();
        });
      });
    });
    client.on('error', () => {});
  }).listen(Number(active.SshPort), HOST, () => console.log(`SSH on ${HOST}:${active.SshPort}`));
}

// Discovery: answers ":DISCOVER?" with one Name=value line for each field of the summary.
function startDiscovery() {
  const socket = dgram.createSocket('udp4');
  socket.on('message', (message, remote) => {
    if (message.toString('ascii').trim() !== ':DISCOVER?') return;
    const summary = {
      ModelName: device.modelName, SerialNumber: device.serialNumber, IpAddress: HOST,
      SubnetMask: active.StaticModeSubnetMask, NetworkGateway: active.StaticModeGateway, MacAddress: device.mac,
      HttpPort: active.HttpPort, TelnetPort: active.TelnetPort, SshPort: active.SshPort,
    };
    const text = Object.entries(summary).map(([name, value]) => `${name}=${value}`).join('\n');
    socket.send(text, remote.port, remote.address);
  });
  socket.bind(DISCOVERY_PORT, HOST, () => console.log(`Discovery on ${HOST}:${DISCOVERY_PORT}/udp`));
}

if (active.TelnetEnabled === '1') startTelnet();
if (active.HttpEnabled === '1') startHttp();
if (active.SshEnabled === '1') startSsh();
startDiscovery();
