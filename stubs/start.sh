#!/usr/bin/env bash
# Starts, when not running, what the configurator needs on a machine with no display and no
# reader: Xvfb on :99, pcscd (as root, with Debian's vsmartcard-vpcd driver) and the stand-in
# reader (acs_reader.py) with a SAM in slot "Virtual PCD 00 00", serial 305419896, applet label
# "SAMApplet". Slot "Virtual PCD 00 01" stays empty: a reader without a card.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
if ! pgrep -x Xvfb >/dev/null; then
	setsid Xvfb :99 >/tmp/xvfb.log 2>&1 &
fi
if ! pgrep -x pcscd >/dev/null; then
	mkdir -p /run/pcscd
	setsid pcscd -f >/tmp/pcscd.log 2>&1 &
fi
if ! pgrep -f acs_reader.py >/dev/null; then
	: >/tmp/acs_reader.log
	setsid python3 "$here/acs_reader.py" 305419896 SAMApplet 35963 >/tmp/acs_reader.log 2>&1 &
	for _ in $(seq 60); do
		grep -q connected /tmp/acs_reader.log && break
		sleep 0.2
	done
fi
