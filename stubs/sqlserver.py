# Stand-in for SQL Server: speaks enough TDS for Mono's SqlClient and runs the SQL on sqlite3.
import re, socket, sqlite3, struct, sys, threading
from datetime import datetime

db = sqlite3.connect(':memory:', check_same_thread=False, isolation_level=None)
db.execute("attach ':memory:' as tempdb")
db.create_function('GETDATE', 0, lambda: str(datetime.now())[:19])
db.create_function('HOURS', 2, lambda a, b: a and int((datetime.fromisoformat(b) - datetime.fromisoformat(a)).total_seconds() // 3600))
lock, procs = threading.Lock(), {}
COLLATION = b'\x09\x04\xd0\0\x34'
RULES = [(r"IF EXISTS\s*\(.*?'\)\)\s*drop table\s+(\[?\w+\]?(?:\.+\[?\w+\]?)*)", r'drop table if exists \1;'), (r'\.\.', '.'),
         (r'CONVERT\((\w+(?:\(\d+\))?),\s*([^()]+)\)', r'CAST(\2 AS \1)'), (r'DATEDIFF\(hour,', 'HOURS('),
         (r'select ([^;]*?)\s+into\s+(\S+)\s+from', r'create table \2 as select \1 from')]


def run(sql, args={}):
    m = re.match(r'\s*CREATE PROCEDURE\s+(\S+)\s+AS\s+(.*?)(?:RETURN\s+(-?\d+))?\W*$', sql, re.I | re.S)
    if m:
        procs[m[1]] = m[2], int(m[3] or 0)
        return None, []
    for a, b in RULES:
        sql = re.sub(a, b, sql, flags=re.I | re.S)
    cols, rows = None, []
    with lock:
        for statement in sql.split(';'):
            c = db.execute(statement, args)
            if c.description:
                cols, rows = [d[0] for d in c.description], c.fetchall()
    return cols, rows


def text(s, size='B', unit=2):
    b = s.encode('utf-16-le')
    return struct.pack('<' + size, len(b) // unit) + b


def done(status=0, count=0):
    return struct.pack('<BHHQ', 0xFD, status, 0, count)


def reply(t, d):
    if t == 0x12:
        return b'\1\0\6\0\1\xff\2'
    if t == 0x10:
        ack = b'\1\x74\0\0\4' + text('') + bytes(4)
        return b'\xe3\x08\0\7\5' + COLLATION + b'\0\xad' + struct.pack('<H', len(ack)) + ack + done()
    d = d[struct.unpack_from('<I', d)[0]:]
    tail, out = b'', b''
    try:
        if t == 1:
            cols, rows = run(d.decode('utf-16-le'))
        elif d[:2] == b'\xff\xff':
            args, i = [], 6
            while i < len(d):
                j = i + 1 + 2 * d[i]
                n, = struct.unpack_from('<H', d, j + 9)
                args.append((d[i + 3:j].decode('utf-16-le'), None if n == 0xFFFF else d[j + 11:j + 11 + n].decode('utf-16-le')))
                i = j + 11 + n % 0xFFFF
            cols, rows = run(args[0][1], dict(args[2:]))
        else:
            body, status = procs[d[2:2 + 2 * d[0]].decode('utf-16-le')]
            cols, rows = run(body)
            tail = struct.pack('<Bi', 0x79, status)
        if cols:
            out = b'\x81' + struct.pack('<H', len(cols)) + b''.join(b'\0\0\0\0\1\0\xe7\x40\x1f' + COLLATION + text(c) for c in cols)
            out += b''.join(b'\xd1' + b''.join(b'\xff\xff' if v is None else text(str(v), 'H', 1) for v in r) for r in rows)
        return out + tail + done(0x10 if cols else 0, len(rows))
    except Exception as e:
        error = struct.pack('<iBB', 50000, 1, 16) + text(repr(e), 'H') + bytes(6)
        return b'\xaa' + struct.pack('<H', len(error)) + error + done(2)


def serve(c):
    stream, d = c.makefile('rb'), b''
    while header := stream.read(8):
        t, status, n = struct.unpack('>BBH4x', header)
        d += stream.read(n - 8)
        if status & 1:
            out, d = reply(t, d), b''
            for i in range(0, len(out), 4088):
                c.sendall(struct.pack('>BBH4x', 4, i + 4088 >= len(out), len(out[i:i + 4088]) + 8) + out[i:i + 4088])


for f in sys.argv[1:]:
    for batch in re.split(r'^GO$', open(f).read(), flags=re.M | re.I):
        run(batch)
server = socket.create_server(('127.0.0.1', 1433))
print('ready', flush=True)
while True:
    threading.Thread(target=serve, args=(server.accept()[0],)).start()
