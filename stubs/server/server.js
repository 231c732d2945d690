// Stand-in for the game's two servers, on 127.0.0.1 only: the web server of GameData.serverUrl
// (answers GET; prints a POST of the user's data and answers it back) and the socket.io match server
// of ConnectionManager.serverUrl, which relays the players' events within a room's namespace.
// Usage: node server.js [webPort=9000] [matchPort=9001]
const http = require('http');
const { Server } = require('socket.io');

const host = '127.0.0.1';
const [webPort = 9000, matchPort = 9001] = process.argv.slice(2).map(Number);

http.createServer((req, res) => {
  let body = '';
  req.on('data', chunk => (body += chunk));
  req.on('end', () => {
    console.log(req.method, req.url, body);
    res.writeHead(200, { 'Content-Type': 'application/json' });
    res.end(body || '{}');
  });
}).listen(webPort, host);

const matchServer = http.createServer();
const io = new Server(matchServer, { path: '/bowlingapp.io/' });
const partner = {};
for (const room of ['/africa', '/europe', '/asia', '/america', '/australia']) {
  const nsp = io.of(room);
  nsp.on('connection', socket => {
    const send = (to, ev, ...args) => nsp.to(to).emit(ev, ...args);
    const unpair = () => {
      const other = partner[socket.id];
      delete partner[socket.id];
      delete partner[other];
      return other;
    };
    socket.onAny((ev, ...args) => console.log(room, socket.id, ev, ...args.filter(a => typeof a !== 'function')));
    socket.on('WHOCANPLAY', id => socket.broadcast.emit('WHOCANPLAY', id));
    socket.on('ICANPLAY', (to, from) => send(to, 'ICANPLAY', from));
    socket.on('MYDATA', (to, data) => {
      partner[socket.id] = to;
      partner[to] = socket.id;
      send(to, 'OPPONENTDATA', data);
    });
    for (const ev of ['SHOOT', 'CHANGEPOSITION', 'CHANGEBALL', 'CHANGEPIN']) socket.on(ev, (to, x) => send(to, ev, x));
    socket.on('ILEAVE', (to, ack) => {
      unpair();
      send(to, 'LEAVE');
      if (ack) ack();
    });
    socket.on('disconnect', () => {
      const other = unpair();
      if (other) send(other, 'LEAVE');
    });
    socket.emit('CONNECTED', socket.id);
  });
}
matchServer.listen(matchPort, host, () => console.log(`listening on ${host}:${webPort} and ${host}:${matchPort}`));
