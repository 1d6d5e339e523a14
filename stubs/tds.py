# Stand-in for SQL Server: speaks TDS on 127.0.0.1:1433 and runs each SQL batch on a SQLite database.
# Usage: python3 stubs/tds.py SCHEMA.sql DATABASE.db (the schema is run when the database file is new)
import os, socketserver, sqlite3, struct, sys

schema, db = sys.argv[1:3]
if not os.path.exists(db):
    sqlite3.connect(db).executescript(open(schema).read())


def text(s, width):
    data = s.encode('utf-16-le')
    return (len(s) if width == 1 else len(data)).to_bytes(width, 'little') + data


def done(status, count):
    return b'\xfd' + struct.pack('<HHQ', status, 0, count)


def run(con, sql):
    try:
        cur = con.execute(sql)
    except sqlite3.Error:
        return done(2, 0)
    if not cur.description:
        return done(0x10, cur.rowcount)
    out = b'\x81' + struct.pack('<H', len(cur.description))
    for column in cur.description:
        out += bytes(6) + b'\xe7\x40\x1f\x09\x04\xd0\x00\x34' + text(column[0], 1)
    rows = cur.fetchall()
    for row in rows:
        out += b'\xd1' + b''.join(b'\xff\xff' if v is None else text(str(v), 2) for v in row)
    return out + done(0x10, len(rows))


class Handler(socketserver.BaseRequestHandler):
    def send(self, data):
        for i in range(0, len(data), 4088):
            chunk = data[i:i + 4088]
            self.request.sendall(struct.pack('>BBHI', 4, i + 4088 >= len(data), len(chunk) + 8, 0) + chunk)

    def handle(self):
        stream = self.request.makefile('rb')
        con = sqlite3.connect(db, isolation_level=None)
        while True:
            data, last = b'', 0
            while not last:
                head = stream.read(8)
                if len(head) < 8:
                    return
                kind, last, size = head[0], head[1] & 1, struct.unpack('>H', head[2:4])[0]
                data += stream.read(size - 8)
            if kind == 0x12:
                self.send(b'\0\0\x0b\0\x06\x01\0\x11\0\x01\xff' + bytes(6) + b'\x02')
            elif kind == 0x10:
                ack = b'\x01\x74\0\0\x04' + text('sqlite', 1) + bytes(4)
                self.send(b'\xad' + struct.pack('<H', len(ack)) + ack + done(0, 0))
            elif kind == 0x01:
                self.send(run(con, data[struct.unpack('<I', data[:4])[0]:].decode('utf-16-le')))


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer.daemon_threads = True
socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Handler).serve_forever()
