#!/usr/bin/env python3
"""Stand-in for the CAN gateways the MMO server's adapter classes talk to, and for the devices
(AWG/RKS/RSS) behind them; these machines have neither.

It listens where each adapter class connects and answers its handshake as that class expects:
  vscom   VScom NET-CAN     port 2001        ASCII (C/S/Z/O, t frames, F status)
  anagate AnaGate CAN uno   port 5001        binary frames with sequence and checksum
  ixxat   IXXAT CAN@net     port 19227       ASCII ("c ..." commands, "M ..." frames)
  socket  local bridge      ports 8627-8634  CommunicationSocket packets
Every CAN frame an adapter writes is printed as "NAME ID DATA..." (hex). The frames it is given
on standard input, one a line as "ID DATA..." (hex), are sent to every open adapter: what the
devices say is only what it is given.

    python3 stubs/can_gateway.py [--host 127.0.0.1]
"""
import argparse
import socketserver
import struct
import sys
import threading
import time

clients = []
clients_lock = threading.Lock()
out_lock = threading.Lock()


def say(line):
    with out_lock:
        print(line, flush=True)


def show(name, can_id, data):
    say("%s %X %s" % (name, can_id, " ".join("%02X" % b for b in data)))


class Gateway(socketserver.BaseRequestHandler):
    name = ""

    def setup(self):
        self.send_lock = threading.Lock()
        self.buf = b""

    def send(self, data):
        with self.send_lock:
            self.request.sendall(data)

    def handle(self):
        say("%s connected" % self.name)
        with clients_lock:
            clients.append(self)
        try:
            while True:
                chunk = self.request.recv(4096)
                if not chunk:
                    break
                self.buf += chunk
                self.received()
        except OSError:
            pass
        finally:
            with clients_lock:
                clients.remove(self)
            say("%s closed" % self.name)


class VScom(Gateway):
    name = "vscom"

    def received(self):
        while b"\r" in self.buf:
            cmd, self.buf = self.buf.split(b"\r", 1)
            cmd = cmd.decode("ascii")
            if cmd[:1] in ("t", "T"):
                id_len = 3 if cmd[0] == "t" else 8
                can_id = int(cmd[1:1 + id_len], 16)
                n = int(cmd[1 + id_len], 16)
                show(self.name, can_id, bytes.fromhex(cmd[2 + id_len:2 + id_len + 2 * n]))
                self.send(b"z\r")
            elif cmd[:1] == "F":
                self.send(b"F00\r")
            elif cmd[:1] in ("C", "S", "Z", "O"):
                self.send(b"\r")
                if cmd[:1] == "O":
                    say("%s open" % self.name)
            elif cmd:
                self.send(b"\a")

    def frame(self, can_id, data):
        self.send(("t%03X%X%s\r" % (can_id, len(data), data.hex().upper())).encode("ascii"))


class AnaGate(Gateway):
    name = "anagate"
    seq = 0

    def build(self, cmd, data):
        AnaGate.seq = (AnaGate.seq + 1) & 0xFFFF
        body = struct.pack("<HH", cmd, AnaGate.seq) + data
        frame = struct.pack("<H", len(body) + 1) + body
        crc = 0
        for b in frame[2:]:
            crc ^= b
        return frame + bytes([crc])

    def received(self):
        while len(self.buf) >= 2:
            length = struct.unpack_from("<H", self.buf)[0]
            if len(self.buf) < length + 2:
                return
            frame, self.buf = self.buf[:length + 2], self.buf[length + 2:]
            cmd = struct.unpack_from("<H", frame, 2)[0]
            if cmd == 0x0203:  # CAN data request: a frame to the bus
                show(self.name, struct.unpack_from("<I", frame, 6)[0], frame[11:length + 1])
            if cmd & 0xFF00 == 0x0200:  # every request is confirmed with return code 0
                self.send(self.build(0x8100 | (cmd & 0xFF), b"\0"))
            if cmd == 0x0207:  # the last step of the adapter's opening
                say("%s open" % self.name)

    def frame(self, can_id, data):
        self.send(self.build(0x0203, struct.pack("<IB", can_id, 0) + data))


class Ixxat(Gateway):
    name = "ixxat"

    def received(self):
        while b"\n" in self.buf:
            line, self.buf = self.buf.split(b"\n", 1)
            tokens = line.decode("ascii").split()
            if not tokens:
                continue
            if tokens[0] == "c":
                self.send(b"I OK\r\n")
                if tokens[1:] == ["start"]:
                    say("%s open" % self.name)
            elif tokens[0] == "M":
                show(self.name, int(tokens[2], 16), bytes(int(t, 16) for t in tokens[3:]))

    def frame(self, can_id, data):
        self.send(("M SD%X %04X %s\r\n" % (len(data), can_id, "".join("%02X " % b for b in data))).encode("ascii"))


class Bridge(Gateway):
    """The framing of ElteBex.CommunicationSocket: length, adapter, slave, 7-byte time, command, id, flags, data."""
    name = "socket"
    HEADER = 17
    adapter = 0

    def packet(self, cmd, can_id, data):
        t = time.localtime()
        stamp = struct.pack(">HBBBBB", t.tm_year, t.tm_mon, t.tm_mday, t.tm_hour, t.tm_min, t.tm_sec)
        return struct.pack(">IBB", self.HEADER + len(data), self.adapter, 0) + stamp + struct.pack(">BHB", cmd, can_id, 0) + data

    def received(self):
        while len(self.buf) >= 4:
            length = struct.unpack_from(">I", self.buf)[0]
            if len(self.buf) < length:
                return
            pkt, self.buf = self.buf[:length], self.buf[length:]
            cmd = pkt[13]
            if cmd == 1:  # CanInit: answer with the interface version, licence ok, for the adapter it names
                self.adapter = pkt[4]
                self.send(self.packet(7, 0, bytes([8, 0, 0, 0, 0, 0])))
                say("%s open" % self.name)
            elif cmd == 2:  # CanPdo
                show(self.name, struct.unpack_from(">H", pkt, 14)[0], pkt[self.HEADER:])

    def frame(self, can_id, data):
        self.send(self.packet(2, can_id, data))


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    parser = argparse.ArgumentParser(description=__doc__.split("\n")[0])
    parser.add_argument("--host", default="127.0.0.1")
    args = parser.parse_args()
    ports = [(2001, VScom), (5001, AnaGate), (19227, Ixxat)] + [(8627 + i, Bridge) for i in range(8)]
    for port, handler in ports:
        server = Server((args.host, port), handler)
        threading.Thread(target=server.serve_forever, daemon=True).start()
    say("listening")
    for line in sys.stdin:
        tokens = line.split("#")[0].split()
        if not tokens:
            continue
        can_id, data = int(tokens[0], 16), bytes(int(t, 16) for t in tokens[1:])
        with clients_lock:
            targets = list(clients)
        for client in targets:
            try:
                client.frame(can_id, data)
            except OSError:
                pass
    while True:
        time.sleep(3600)


if __name__ == "__main__":
    main()
