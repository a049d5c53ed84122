#!/usr/bin/env python3
"""Stand-in for the PA3 amplifier on the network (not the real device).

It does what src/PA3Amplifier/Pa3Amplifier.cs expects of the amplifier:
- announces itself by UDP datagram to --announce (127.0.0.1:50674) every 200 ms. The datagram
  starts "tx110R"; from there the MAC text is at 5-21, hardware and PIC versions at 22-24 and
  25-27, the serial big-endian at 28-30, year-2000 at 31, month at 32, the skin 1,1,1 at 33-35,
  the day at 36 and 'Q' at 41;
- takes its commands on TCP --listen (127.0.0.1:23), one connection per command: it greets,
  answers the bare command "l_weighted" (unmute) with "SHOW_FILTER=1" and "unweighted" (mute)
  with "SHOW_FILTER=0", each reply one write ending "\\r\\n", and closes on the line "n".
Each state change is logged on stdout as "unmuted"/"muted"; "ready" is printed once it listens.
Start (port 23 needs root): python3 stubs/PA3Amplifier/pa3_amplifier.py
"""
import argparse
import datetime
import socket
import threading
import time

COMMANDS = {b"l_weighted": (b"SHOW_FILTER=1\r\n", "unmuted"), b"unweighted": (b"SHOW_FILTER=0\r\n", "muted")}


def announcement(serial):
    today = datetime.date.today()
    packet = bytearray(b"tx110" + b"R020000000001".ljust(17))
    packet += bytes([1, 0, 0, 1, 0, 0])
    packet += serial.to_bytes(3, "big")
    packet += bytes([today.year - 2000, today.month, 1, 1, 1, today.day])
    packet += b"\0\0\0\0Q"
    return bytes(packet)


def announce(address, serial):
    sender = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    packet = announcement(serial)
    while True:
        sender.sendto(packet, address)
        time.sleep(0.2)


def serve(connection):
    with connection:
        connection.sendall(b"PA3\r\n")
        pending = b""
        while True:
            data = connection.recv(256)
            if not data:
                return
            pending += data
            for command, (reply, state) in COMMANDS.items():
                if pending.endswith(command):
                    connection.sendall(reply)
                    print(state, flush=True)
                    pending = b""
            if pending.endswith(b"\n"):
                if pending.strip() == b"n":
                    return
                pending = b""


def address(text):
    host, port = text.rsplit(":", 1)
    return host, int(port)


def main():
    parser = argparse.ArgumentParser(description="PA3 amplifier stand-in")
    parser.add_argument("--announce", type=address, default=("127.0.0.1", 50674))
    parser.add_argument("--listen", type=address, default=("127.0.0.1", 23))
    parser.add_argument("--serial", type=int, default=1)
    args = parser.parse_args()

    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(args.listen)
    server.listen()
    threading.Thread(target=announce, args=(args.announce, args.serial), daemon=True).start()
    print("ready", flush=True)
    while True:
        connection, _ = server.accept()
        threading.Thread(target=serve, args=(connection,), daemon=True).start()


if __name__ == "__main__":
    main()
