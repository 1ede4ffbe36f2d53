#!/usr/bin/env python3
"""Stand-in for SQL Server (which cannot run on these machines), for the curve store.

A TDS listener on 127.0.0.1 that keeps its tables in an SQLite file. It answers what
System.Data.SqlClient sends for the project's code: PRELOGIN (no encryption), LOGIN7, SQL
batches and RPC calls (sp_executesql, sp_pkeys). The T-SQL that SQLAccess and CurveBuilder issue
(CREATE TABLE with IDENTITY, INSERT, UPDATE, DELETE, SELECT TOP n, [names], CONVERT(..., 126)) is
translated to SQLite; the queries behind SqlConnection.GetSchema("Tables"/"Columns"/
"IndexColumns") are answered from SQLite's own catalogue. Dates are kept as ISO text
(yyyy-mm-ddThh:mi:ss.mmm), the form CONVERT(..., 126) gives.

    python3 stubs/sql_server.py --port 14330 --db /tmp/mmo.sqlite
    connection string: Data Source=127.0.0.1,14330;Initial Catalog=mmo;User ID=mmo;Password=mmo
"""
import argparse
import re
import socketserver
import sqlite3
import struct
import threading

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS
db_lock = threading.Lock()
db = None


def b_varchar(s):
    return bytes([len(s)]) + s.encode("utf-16-le")


def us_varchar(s):
    return struct.pack("<H", len(s)) + s.encode("utf-16-le")


def done(token, status, count, command=0xC1):
    """DONE, DONEPROC or DONEINPROC; rows affected count only for a command other than SELECT (0xC1)."""
    return struct.pack("<BHHQ", token, status, command, max(count, 0))


def error(message):
    body = struct.pack("<IBB", 50000, 1, 16) + us_varchar(message) + b_varchar("mmo") + b_varchar("") + struct.pack("<I", 1)
    return bytes([0xAA]) + struct.pack("<H", len(body)) + body


def result_set(names, rows):
    """COLMETADATA and ROW tokens: int columns as INTN, float as FLTN, everything else as NVARCHAR."""
    kinds = []
    for i in range(len(names)):
        values = [r[i] for r in rows if r[i] is not None]
        if values and all(isinstance(v, int) for v in values):
            kinds.append("int")
        elif values and all(isinstance(v, (int, float)) for v in values):
            kinds.append("float")
        else:
            kinds.append("str")
    out = bytearray([0x81]) + struct.pack("<H", len(names))
    for name, kind in zip(names, kinds):
        out += struct.pack("<IH", 0, 0x09)  # user type, flags: nullable
        if kind == "int":
            out += bytes([0x26, 8])
        elif kind == "float":
            out += bytes([0x6D, 8])
        else:
            out += bytes([0xE7]) + struct.pack("<H", 8000) + COLLATION
        out += b_varchar(name)
    for row in rows:
        out += b"\xd1"
        for value, kind in zip(row, kinds):
            if kind == "str":
                if value is None:
                    out += b"\xff\xff"
                else:
                    data = str(value).encode("utf-16-le")
                    out += struct.pack("<H", len(data)) + data
            elif value is None:
                out += b"\x00"
            elif kind == "int":
                out += b"\x08" + struct.pack("<q", value)
            else:
                out += b"\x08" + struct.pack("<d", float(value))
    return bytes(out)


def to_sqlite(sql):
    """The T-SQL of SQLAccess and CurveBuilder, written for SQLite."""
    sql = re.sub(r"CONVERT\s*\(\s*nchar\s*\(\s*\d+\s*\)\s*,\s*(\[[^\]]+\])\s*,\s*126\s*\)", r"\1", sql, flags=re.I)
    sql = re.sub(r"CONVERT\s*\(\s*datetime\s*,\s*('[^']*')\s*,\s*126\s*\)", r"\1", sql, flags=re.I)
    sql = re.sub(r"\bint\s+IDENTITY\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", sql, flags=re.I)
    top = re.match(r"\s*SELECT\s+TOP\s*(\d+)\s*(.*)$", sql, flags=re.I | re.S)
    if top:
        sql = "SELECT " + top.group(2) + " LIMIT " + top.group(1)
    return sql


def columns_of(table):
    return [(c[1], c[2].lower(), c[5]) for c in db.execute("PRAGMA table_info([%s])" % table.replace("]", ""))]


def catalogue(sql, params):
    """The queries behind GetSchema and sp_pkeys; None when sql is none of them."""
    tables = [r[0] for r in db.execute("SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%' ORDER BY name")]
    table = params.get("@Table") or params.get("@Name") or params.get("@table_name")
    if "INFORMATION_SCHEMA.TABLES" in sql:
        rows = [("mmo", "dbo", t, "BASE TABLE") for t in tables if table in (None, t)]
        return result_set(["TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE"], rows)
    if "sp_columns_managed" in sql or "INFORMATION_SCHEMA.COLUMNS" in sql:
        rows = []
        for t in tables:
            if table in (None, t):
                for pos, (name, type_, _) in enumerate(columns_of(t), 1):
                    if params.get("@Column") in (None, name):
                        size = re.search(r"\((\d+)\)", type_)
                        rows.append(("mmo", "dbo", t, name, pos, "YES", re.sub(r"\(.*", "", type_),
                                     int(size.group(1)) if size else None))
        return result_set(["TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "ORDINAL_POSITION",
                           "IS_NULLABLE", "DATA_TYPE", "CHARACTER_MAXIMUM_LENGTH"], rows)
    if "sp_indexcolumns_managed" in sql or "sysindexkeys" in sql or sql == "sp_pkeys":
        rows = []
        for t in tables:
            if table in (None, t):
                for name, _, pk in columns_of(t):
                    if pk:
                        rows.append(("mmo", "dbo", t, name, 1, "PK_" + t))
        if sql == "sp_pkeys":
            return result_set(["TABLE_QUALIFIER", "TABLE_OWNER", "TABLE_NAME", "COLUMN_NAME", "KEY_SEQ", "PK_NAME"], rows)
        return result_set(["table_catalog", "table_schema", "table_name", "column_name", "ordinal_position", "index_name"], rows)
    return None


def execute(sql, params, in_proc):
    """Runs one command; the tokens of its answer."""
    with db_lock:
        try:
            answer = catalogue(sql, params)
            if answer is not None:
                return answer + done(0xFF if in_proc else 0xFD, 0x10, 0)
            cursor = db.execute(to_sqlite(sql), [params[k] for k in re.findall(r"@\w+", sql) if k in params])
            db.commit()
            if cursor.description:
                rows = cursor.fetchall()
                return result_set([d[0] for d in cursor.description], rows) + done(0xFF if in_proc else 0xFD, 0x10, len(rows))
            return done(0xFF if in_proc else 0xFD, 0x10, cursor.rowcount, 0xC3)
        except sqlite3.Error as e:
            return error("%s: %s" % (e, sql)) + done(0xFF if in_proc else 0xFD, 0x02, 0)


def read_value(data, pos):
    """One RPC parameter value (the types the client sends for our calls)."""
    type_ = data[pos]
    pos += 1
    if type_ in (0xE7, 0xEF, 0xA7, 0xAF):  # nvarchar, nchar, varchar, char
        maxlen = struct.unpack_from("<H", data, pos)[0]
        pos += 2 + 5
        if maxlen == 0xFFFF:  # PLP
            total = struct.unpack_from("<Q", data, pos)[0]
            pos += 8
            if total == 0xFFFFFFFFFFFFFFFF:
                return None, pos
            chunks = b""
            while True:
                n = struct.unpack_from("<I", data, pos)[0]
                pos += 4
                if n == 0:
                    break
                chunks += data[pos:pos + n]
                pos += n
            raw = chunks
        else:
            n = struct.unpack_from("<H", data, pos)[0]
            pos += 2
            if n == 0xFFFF:
                return None, pos
            raw = data[pos:pos + n]
            pos += n
        return raw.decode("utf-16-le" if type_ in (0xE7, 0xEF) else "latin-1"), pos
    if type_ == 0x26:  # INTN
        pos += 1
        n = data[pos]
        pos += 1
        return (int.from_bytes(data[pos:pos + n], "little", signed=True) if n else None), pos + n
    raise ValueError("parameter type 0x%02X" % type_)


def rpc(data):
    pos = struct.unpack_from("<I", data, 0)[0]  # skip ALL_HEADERS
    name_len = struct.unpack_from("<H", data, pos)[0]
    pos += 2
    if name_len == 0xFFFF:
        proc = {10: "sp_executesql"}.get(struct.unpack_from("<H", data, pos)[0], "")
        pos += 2
    else:
        proc = data[pos:pos + 2 * name_len].decode("utf-16-le")
        pos += 2 * name_len
    pos += 2  # option flags
    params, values = {}, []
    while pos < len(data):
        n = data[pos]
        name = data[pos + 1:pos + 1 + 2 * n].decode("utf-16-le")
        pos += 1 + 2 * n + 1
        value, pos = read_value(data, pos)
        values.append(value)
        if name:
            params[name] = value
    if proc == "sp_executesql":
        answer = execute(values[0], params, True)
    else:
        answer = execute(proc.split(".")[-1], params, True)
    return answer + bytes([0x79]) + struct.pack("<i", 0) + done(0xFE, 0, 0)


def login_ack():
    env = bytearray()
    for kind, new, old in ((1, "mmo", "master"), (4, "8000", "4096")):
        body = bytes([kind]) + b_varchar(new) + b_varchar(old)
        env += bytes([0xE3]) + struct.pack("<H", len(body)) + body
    collation = bytes([7, 5]) + COLLATION + b"\x00"
    env += bytes([0xE3]) + struct.pack("<H", len(collation)) + collation
    body = bytes([1]) + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar("Microsoft SQL Server") + bytes([10, 0, 0, 0])
    return bytes(env) + bytes([0xAD]) + struct.pack("<H", len(body)) + body + done(0xFD, 0, 0)


def prelogin_answer():
    options = [(0x00, bytes([10, 0, 0, 0, 0, 0])), (0x01, b"\x02"), (0x02, b"\x00"), (0x03, b""), (0x04, b"\x00")]
    head, body, offset = b"", b"", 5 * len(options) + 1
    for token, value in options:
        head += struct.pack(">BHH", token, offset + len(body), len(value))
        body += value
    return head + b"\xff" + body


class Tds(socketserver.BaseRequestHandler):
    def send(self, payload):
        size = 4096 - 8
        parts = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for i, part in enumerate(parts):
            status = 1 if i == len(parts) - 1 else 0
            self.request.sendall(struct.pack(">BBHHBB", 4, status, len(part) + 8, 0, i + 1, 0) + part)

    def receive(self):
        kind, message = None, b""
        while True:
            header = self.recv_exactly(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack(">H", header[2:4])[0]
            message += self.recv_exactly(length - 8)
            if status & 1:
                return kind, message

    def recv_exactly(self, n):
        data = b""
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def handle(self):
        while True:
            kind, message = self.receive()
            if kind is None:
                return
            if kind == 0x12:
                self.send(prelogin_answer())
            elif kind == 0x10:
                self.send(login_ack())
            elif kind == 0x01:
                sql = message[struct.unpack_from("<I", message, 0)[0]:].decode("utf-16-le")
                self.send(execute(sql, {}, False))
            elif kind == 0x03:
                self.send(rpc(message))
            elif kind == 0x06:
                self.send(done(0xFD, 0x20, 0))


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    global db
    parser = argparse.ArgumentParser(description=__doc__.split("\n")[0])
    parser.add_argument("--port", type=int, default=14330)
    parser.add_argument("--db", default="mmo.sqlite")
    args = parser.parse_args()
    db = sqlite3.connect(args.db, check_same_thread=False)
    server = Server(("127.0.0.1", args.port), Tds)
    print("listening", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
