#!/usr/bin/env python3
"""Stand-in for the sound level meter on a serial port (not the real device).

It answers the plain-text serial commands that src/Remote.cs writes when it scans for meters
(BV_READ_GLOBAL, IS_MIC, MIC_GET_MOD_ID, MIC_GET_SER_NUM, PA_SET_POWER!, SYS_SHUTDOWN!), on a
pseudo-terminal pair made by socat: the program opens --port, the stand-in the other end.
Commands arrive as lines ending in "\\n" (a trailing "\\r" is dropped); every reply is one line
ending in "\\r\\n". It replies only to the commands the program reads an answer to; anything
else (blank lines, the hidden helper commands) is logged and left unanswered.

  BV_READ_GLOBAL   -> "0,BV_GLOBAL,<serial>,<firmware>"
  IS_MIC           -> "MIC_NOT_PRESENT=<0|1>" followed by ",<option>" for each installed option
                      (licence codes such as 110, 103, 112; none unless --options names them)
  MIC_GET_MOD_ID   -> the microphone type, or "MIC_NOT_PRESENT!!" without a microphone
  MIC_GET_SER_NUM  -> "MIC_SER_NUM,<serial in hex>"
  PA_SET_POWER!, SYS_SHUTDOWN!  -> no reply (logged)

Each received line is logged on stdout as "rx <line>"; "ready" is printed once the port exists.
Start: python3 stubs/SoundLevelMeter/sound_level_meter.py --port /tmp/meter0 --serial A2A-00001-E0
"""
import argparse
import ctypes
import os
import signal
import subprocess
import sys
import time


def start_socat(port, meter_end):
    def die_with_parent():
        # PR_SET_PDEATHSIG: socat ends when this stand-in ends, even when it is killed.
        ctypes.CDLL(None).prctl(1, signal.SIGTERM)

    for link in (port, meter_end):
        if os.path.lexists(link):
            os.remove(link)
    proc = subprocess.Popen(["socat", "pty,raw,echo=0,link=" + port, "pty,raw,echo=0,link=" + meter_end],
                            preexec_fn=die_with_parent)
    for _ in range(100):
        if os.path.exists(port) and os.path.exists(meter_end):
            return proc
        time.sleep(0.05)
    proc.kill()
    sys.exit("socat made no pseudo-terminal pair")


def answer(command, args):
    if command == "BV_READ_GLOBAL":
        return "0,BV_GLOBAL,%s,%s" % (args.serial, args.firmware)
    if command == "IS_MIC":
        return ",".join(["MIC_NOT_PRESENT=%d" % (0 if args.mic_type else 1)] + args.options)
    if command == "MIC_GET_MOD_ID":
        return args.mic_type or "MIC_NOT_PRESENT!!"
    if command == "MIC_GET_SER_NUM" and args.mic_type:
        return "MIC_SER_NUM,%X" % args.mic_serial
    return None


def main():
    parser = argparse.ArgumentParser(description="Sound level meter stand-in on a pseudo-terminal")
    parser.add_argument("--port", required=True, help="path the program opens as its serial port")
    parser.add_argument("--serial", default="A2A-00001-E0")
    parser.add_argument("--firmware", default="V3.25", help="firmware field as the meter reports it")
    parser.add_argument("--mic-type", default="", help="microphone type; empty means no microphone")
    parser.add_argument("--mic-serial", type=int, default=0, help="microphone serial (decimal)")
    parser.add_argument("--options", default="", help="installed option codes, comma separated")
    args = parser.parse_args()
    args.options = [o for o in args.options.split(",") if o]

    socat = start_socat(args.port, args.port + ".meter")
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    fd = os.open(args.port + ".meter", os.O_RDWR | os.O_NOCTTY)
    print("ready", flush=True)
    pending = b""
    try:
        while True:
            pending += os.read(fd, 256)
            while b"\n" in pending:
                raw, pending = pending.split(b"\n", 1)
                command = raw.decode("ascii", "replace").rstrip("\r")
                print("rx " + command, flush=True)
                reply = answer(command, args)
                if reply is not None:
                    os.write(fd, (reply + "\r\n").encode("ascii"))
    finally:
        socat.terminate()


if __name__ == "__main__":
    main()
