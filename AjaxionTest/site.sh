#!/bin/sh
# Starts or stops the test site: fastcgi-mono-server4 runs src on 127.0.0.1:9000, and nginx, set up
# by nginx.conf beside this script, serves it at http://127.0.0.1:8080/.
# Usage: site.sh start | site.sh stop
here=$(cd "$(dirname "$0")" && pwd)
run="$here/run"

stop()
{
	for name in nginx fastcgi
	do
		if [ -f "$run/$name.pid" ]
		then
			pid=$(cat "$run/$name.pid")
			kill "$pid" 2>/dev/null
			while kill -0 "$pid" 2>/dev/null
			do
				sleep 0.2
			done
			rm -f "$run/$name.pid"
		fi
	done
}

case "$1" in
start)
	mkdir -p "$run"
	# The site's log file (logFileName in Web.config) is relative to src.
	cd "$here/src" || exit 1
	fastcgi-mono-server4 --applications=/:"$here/src" --socket=tcp:127.0.0.1:9000 > "$run/fastcgi.out" 2>&1 &
	echo $! > "$run/fastcgi.pid"
	nginx -p "$here/" -c nginx.conf || { stop; exit 1; }
	for i in $(seq 60)
	do
		curl -sf -m 30 -o /dev/null http://127.0.0.1:8080/ && exit 0
		sleep 1
	done
	echo "The site did not answer at http://127.0.0.1:8080/; see $run" >&2
	stop
	exit 1
	;;
stop)
	stop
	;;
*)
	echo "Usage: $0 start|stop" >&2
	exit 2
	;;
esac
