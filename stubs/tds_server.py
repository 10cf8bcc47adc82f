#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, which the site's SqlClient talks to.

A small TDS server (the wire protocol of System.Data.SqlClient) on a loopback port.
It hands each statement on to SQLite (Python's sqlite3) and sends back what SQLite
computed. Of T-SQL it turns into SQLite only what the site sends: TOP n, INSERT
without INTO, + between strings, RIGHT(), IDENTITY columns and @@IDENTITY (per connection).

usage: python3 tds_server.py PORT SCHEMA.sql   (a new in-memory database each start)
"""
import re
import socketserver
import sqlite3
import struct
import sys
import threading

TOKEN = re.compile(r"'(?:[^']|'')*'|\w+|\s+|.", re.S)
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS
db = None
lock = threading.Lock()


def translate(sql):
    """T-SQL as the site writes it -> SQLite."""
    toks = TOKEN.findall(sql)
    out, limits, depth, i = [], [], 0, 0

    def nonspace(seq):
        return next((t for t in seq if not t.isspace()), '')

    while i < len(toks):
        t = toks[i]
        if t == '(':
            depth += 1
        elif t in (')', ';'):
            while limits and limits[-1][0] == depth:
                out.append(' LIMIT ' + limits.pop()[1] + ' ')
            depth -= t == ')'
        elif t.upper() == 'SELECT':
            rest = [j for j in range(i + 1, len(toks)) if not toks[j].isspace()][:2]
            if len(rest) == 2 and toks[rest[0]].upper() == 'TOP' and toks[rest[1]].isdigit():
                limits.append((depth, toks[rest[1]]))
                out.append(t)
                i = rest[1] + 1
                continue
        elif t.upper() == 'RIGHT' and nonspace(toks[i + 1:]) == '(':
            t = 'tsql_right'  # RIGHT is a keyword of SQLite's joins
        elif t == '+' and "'" in (nonspace(reversed(out))[:1], nonspace(toks[i + 1:])[:1]):
            t = '||'
        out.append(t)
        i += 1
    while limits:
        out.append(' LIMIT ' + limits.pop()[1])
    sql = re.sub(r'^(\s*)INSERT\s+(?!INTO\b)', r'\1INSERT INTO ', ''.join(out), flags=re.I | re.M)
    return re.sub(r'\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+PRIMARY\s+KEY',
                  'INTEGER PRIMARY KEY AUTOINCREMENT', sql, flags=re.I)


def right(s, n):
    return None if s is None else str(s)[max(len(str(s)) - n, 0):]


def done(status, count):
    return struct.pack('<BHHQ', 0xFD, status, 0, count)


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def b_varchar(s):
    return bytes([len(s)]) + s.encode('utf-16le')


def error(msg):
    text = msg.encode('utf-16le')
    body = struct.pack('<iBBH', 50000, 1, 16, len(msg)) + text + b'\x00\x00' + struct.pack('<i', 1)
    return token(0xAA, body) + done(0x02, 0)


def column_kind(values):
    vals = [v for v in values if v is not None]
    if vals and all(isinstance(v, int) for v in vals):
        return 'int' if all(-2 ** 31 <= v < 2 ** 31 for v in vals) else 'bigint'
    if vals and all(isinstance(v, (int, float)) for v in vals):
        return 'float'
    return 'max' if any(len(str(v)) > 4000 for v in vals) else 'nvarchar'


TYPE_INFO = {'int': b'\x26\x04', 'bigint': b'\x26\x08', 'float': b'\x6D\x08',
             'nvarchar': b'\xE7\x40\x1F' + COLLATION, 'max': b'\xE7\xFF\xFF' + COLLATION}


def value(kind, v):
    if kind in ('int', 'bigint', 'float'):
        fmt = {'int': '<i', 'bigint': '<q', 'float': '<d'}[kind]
        return b'\x00' if v is None else bytes([struct.calcsize(fmt)]) + struct.pack(fmt, v)
    if v is None:
        return b'\xFF\xFF' if kind == 'nvarchar' else b'\xFF' * 8
    data = str(v).encode('utf-16le')
    if kind == 'nvarchar':
        return struct.pack('<H', len(data)) + data
    return struct.pack('<Q', len(data)) + (struct.pack('<I', len(data)) + data if data else b'') + b'\x00' * 4


def run(sql, params, session):
    sql = re.sub(r'@@IDENTITY', str(session.identity), sql, flags=re.I)
    try:
        with lock:
            cur = db.execute(translate(sql), params)
            session.identity = cur.lastrowid or session.identity
            rows, desc, count = cur.fetchall(), cur.description, cur.rowcount
    except (sqlite3.Error, sqlite3.Warning) as e:
        return error(str(e))
    if desc is None:
        return done(0x10, max(count, 0))
    kinds = [column_kind([r[c] for r in rows]) for c in range(len(desc))]
    out = b'\x81' + struct.pack('<H', len(desc))
    for d, kind in zip(desc, kinds):
        out += struct.pack('<IH', 0, 1) + TYPE_INFO[kind] + b_varchar(d[0])
    for r in rows:
        out += b'\xD1' + b''.join(value(k, v) for k, v in zip(kinds, r))
    return out + done(0x10, len(rows))


def rpc(data):
    """sp_executesql: the statement, the parameters' declaration, then the values by name."""
    p = struct.unpack_from('<I', data)[0]
    n = struct.unpack_from('<H', data, p)[0]
    p += 2 + (2 if n == 0xFFFF else 2 * n) + 2
    values = []
    while p < len(data):
        n = data[p]
        name = data[p + 1:p + 1 + 2 * n].decode('utf-16le')
        p += 1 + 2 * n + 1
        if data[p] != 0xE7:
            raise ValueError('parameter type 0x%02X is not supported' % data[p])
        maxlen = struct.unpack_from('<H', data, p + 1)[0]
        p += 8
        if maxlen == 0xFFFF:
            total = struct.unpack_from('<Q', data, p)[0]
            p += 8
            raw = None if total == 0xFFFFFFFFFFFFFFFF else b''
            while raw is not None:
                n = struct.unpack_from('<I', data, p)[0]
                raw, p = raw + data[p + 4:p + 4 + n], p + 4 + n
                if n == 0:
                    break
        else:
            n = struct.unpack_from('<H', data, p)[0]
            raw = None if n == 0xFFFF else data[p + 2:p + 2 + n]
            p += 2 + (0 if n == 0xFFFF else n)
        values.append((name, None if raw is None else raw.decode('utf-16le')))
    return values[0][1], {name.lstrip('@'): v for name, v in values[2:]}


def prelogin():
    opts = [(0, bytes([14, 0, 0, 0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b'\x00' * 4), (4, b'\x00')]
    head, body = b'', b''
    for kind, val in opts:
        head += struct.pack('>BHH', kind, 5 * len(opts) + 1 + len(body), len(val))
        body += val
    return head + b'\xFF' + body


def login():
    collation = token(0xE3, b'\x07' + bytes([len(COLLATION)]) + COLLATION + b'\x00')
    ack = b'\x01' + bytes([0x74, 0, 0, 4]) + b_varchar('Microsoft SQL Server') + bytes([14, 0, 0, 0])
    return collation + token(0xAD, ack) + done(0, 0)


class Handler(socketserver.BaseRequestHandler):
    identity = 'NULL'  # @@IDENTITY: the last id that this connection inserted

    def recv(self, n):
        buf = b''
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                raise EOFError
            buf += chunk
        return buf

    def send(self, payload):
        size = 4096 - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b'']
        for i, chunk in enumerate(chunks):
            last = 1 if i == len(chunks) - 1 else 0
            self.request.sendall(struct.pack('>BBHHBB', 0x04, last, len(chunk) + 8, 0, (i + 1) % 256, 0) + chunk)

    def handle(self):
        try:
            while True:
                data, status = b'', 0
                while not status & 1:
                    kind, status, length = struct.unpack('>BBH', self.recv(4))
                    self.recv(4)
                    data += self.recv(length - 8)
                if kind == 0x12:
                    self.send(prelogin())
                elif kind == 0x10:
                    self.send(login())
                elif kind == 0x01:
                    self.send(run(data[struct.unpack_from('<I', data)[0]:].decode('utf-16le'), {}, self))
                elif kind == 0x03:
                    self.send(run(*rpc(data), self))
                elif kind == 0x06:
                    self.send(done(0x20, 0))
        except EOFError:
            pass


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == '__main__':
    db = sqlite3.connect(':memory:', check_same_thread=False, isolation_level=None)
    db.create_function('tsql_right', 2, right)
    with open(sys.argv[2], encoding='utf-8') as f:
        db.executescript(translate(f.read()))
    Server(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
