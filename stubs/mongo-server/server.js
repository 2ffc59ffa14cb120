// Stand-in for a MongoDB server, for the tests and the example: no MongoDB server can be installed
// on these machines. It speaks the wire protocol on 127.0.0.1, prints the port it listens on, and
// keeps documents in memory by database and collection. Matching, aggregation and updates are
// handed to mingo. It answers only the commands that MongoDB.Driver sends for this library.
'use strict';
const net = require('net');
const BSON = require('bson');
const mingo = require('mingo');

const OP_REPLY = 1;
const OP_QUERY = 2004;
const OP_MSG = 2013;
const databases = new Map();
let nextRequestId = 1;

function collection(database, name) {
  if (!databases.has(database)) databases.set(database, new Map());
  const collections = databases.get(database);
  if (!collections.has(name)) collections.set(name, []);
  return collections.get(name);
}

const idKey = (id) => BSON.EJSON.stringify({ id });
const cursor = (command, name, firstBatch) => ({ cursor: { firstBatch, id: BSON.Long.ZERO, ns: `${command.$db}.${command[name]}` } });

const commands = {
  hello: () => ({
    helloOk: true, ismaster: true, isWritablePrimary: true, maxBsonObjectSize: 16777216,
    maxMessageSizeBytes: 48000000, maxWriteBatchSize: 100000, localTime: new Date(),
    logicalSessionTimeoutMinutes: 30, minWireVersion: 0, maxWireVersion: 21,
  }),
  ping: () => ({}),
  buildInfo: () => ({ version: '7.0.0', versionArray: [7, 0, 0, 0] }),
  endSessions: () => ({}),
  insert: (command, documents) => {
    const writeErrors = [];
    let n = 0;
    for (const [index, document] of (command.documents || []).entries()) {
      const stored = { _id: new BSON.ObjectId(), ...document };
      if (documents.some((other) => idKey(other._id) === idKey(stored._id))) {
        writeErrors.push({ index, code: 11000, errmsg: `E11000 duplicate key error dup key: ${idKey(stored._id)}` });
        if (command.ordered !== false) break;
      } else {
        documents.push(stored);
        n++;
      }
    }
    return writeErrors.length ? { n, writeErrors } : { n };
  },
  update: (command, documents) => {
    let n = 0, nModified = 0;
    for (const update of command.updates || []) {
      const result = (update.multi ? mingo.updateMany : mingo.updateOne)(documents, update.q, update.u);
      n += result.matchedCount;
      nModified += result.modifiedCount;
    }
    return { n, nModified };
  },
  delete: (command, documents) => {
    let n = 0;
    for (const remove of command.deletes || []) {
      const query = new mingo.Query(remove.q);
      for (let i = 0; i < documents.length; i++) {
        if (!query.test(documents[i])) continue;
        documents.splice(i--, 1);
        n++;
        if (remove.limit === 1) break;
      }
    }
    return { n };
  },
  find: (command, documents) => {
    let found = mingo.find(documents, command.filter || {}, command.projection);
    if (command.sort) found = found.sort(command.sort);
    if (command.skip) found = found.skip(command.skip);
    if (command.limit) found = found.limit(Math.abs(command.limit));
    return cursor(command, 'find', found.all());
  },
  aggregate: (command, documents) => cursor(command, 'aggregate', mingo.aggregate(documents, command.pipeline)),
};
commands.isMaster = commands.ismaster = commands.hello;

function run(command) {
  const name = Object.keys(command)[0];
  const handler = commands[name];
  if (!handler) return { ok: 0, errmsg: `no such command: '${name}'`, code: 59, codeName: 'CommandNotFound' };
  try {
    const documents = typeof command[name] === 'string' ? collection(command.$db, command[name]) : null;
    return { ...handler(command, documents), ok: 1 };
  } catch (error) {
    return { ok: 0, errmsg: error.message, code: 1, codeName: 'InternalError' };
  }
}

// An OP_MSG holds one body document (kind 0) and any number of document sequences (kind 1),
// whose documents join the body under their identifier.
function readMessage(message) {
  const flags = message.readUInt32LE(16);
  const end = message.length - (flags & 1 ? 4 : 0);
  let body = {};
  const sequences = {};
  for (let position = 20; position < end;) {
    const kind = message[position++];
    const size = message.readInt32LE(position);
    if (kind === 0) {
      body = BSON.deserialize(message.subarray(position, position + size));
    } else {
      const nameEnd = message.indexOf(0, position + 4);
      const documents = [];
      for (let at = nameEnd + 1; at < position + size; at += message.readInt32LE(at)) {
        documents.push(BSON.deserialize(message.subarray(at, at + message.readInt32LE(at))));
      }
      sequences[message.toString('utf8', position + 4, nameEnd)] = documents;
    }
    position += size;
  }
  return { command: Object.assign(body, sequences), moreToCome: (flags & 2) !== 0 };
}

// The driver sends its first handshake as an OP_QUERY on "<db>.$cmd".
function readQuery(message) {
  const nameEnd = message.indexOf(0, 20);
  const start = nameEnd + 9;
  let command = BSON.deserialize(message.subarray(start, start + message.readInt32LE(start)));
  if (command.$query) command = command.$query;
  command.$db = message.toString('utf8', 20, nameEnd).split('.')[0];
  return command;
}

function send(socket, responseTo, opCode, prefix, document) {
  const body = BSON.serialize(document, { ignoreUndefined: true });
  const header = Buffer.alloc(16);
  header.writeInt32LE(16 + prefix.length + body.length, 0);
  header.writeInt32LE(nextRequestId++, 4);
  header.writeInt32LE(responseTo, 8);
  header.writeInt32LE(opCode, 12);
  socket.write(Buffer.concat([header, prefix, body]));
}

function handle(socket, message) {
  const requestId = message.readInt32LE(4);
  const opCode = message.readInt32LE(12);
  if (opCode === OP_MSG) {
    const { command, moreToCome } = readMessage(message);
    const reply = run(command);
    if (!moreToCome) send(socket, requestId, OP_MSG, Buffer.alloc(5), reply);
  } else if (opCode === OP_QUERY) {
    const prefix = Buffer.alloc(20);
    prefix.writeInt32LE(1, 16);
    send(socket, requestId, OP_REPLY, prefix, run(readQuery(message)));
  } else {
    socket.destroy();
  }
}

const server = net.createServer((socket) => {
  let pending = Buffer.alloc(0);
  socket.on('data', (chunk) => {
    pending = Buffer.concat([pending, chunk]);
    while (pending.length >= 4 && pending.length >= pending.readInt32LE(0)) {
      const length = pending.readInt32LE(0);
      handle(socket, pending.subarray(0, length));
      pending = pending.subarray(length);
    }
  });
  socket.on('error', () => socket.destroy());
});
server.listen(0, '127.0.0.1', () => console.log(server.address().port));
