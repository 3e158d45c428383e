# Sourced by stubs/start and stubs/test: builds the stand-ins and sets up, or takes down, what the
# program needs around it. Two network namespaces joined by a veth pair (jr-app for JalbeRen or the
# tests, jr-dev for the stand-ins, so that discovery broadcasts reach nothing else), a socat pty
# pair linked as /dev/ttyUSB0, and the stand-in terminals and hub in jr-dev. Needs root.
JR_ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
JR_RUN=/tmp/jalberen
JR_SERIAL=/dev/ttyUSB0
JR_SHIM="$JR_RUN/ptyshim.so"

jr_build_stubs() {
    mkdir -p "$JR_RUN"
    gcc -shared -fPIC -O2 -o "$JR_SHIM" "$JR_ROOT/stubs/ptyshim/ptyshim.c" -ldl
    dotnet build "$JR_ROOT/stubs/Terminal/Terminal.csproj" -c Release -o "$JR_RUN/terminal" -v q -nologo >/dev/null
}

jr_up() {
    jr_down 2>/dev/null
    mkdir -p "$JR_RUN"
    ip netns add jr-app
    ip netns add jr-dev
    ip link add jr-app0 type veth peer name jr-dev0
    ip link set jr-app0 netns jr-app
    ip link set jr-dev0 netns jr-dev
    ip -n jr-app addr add 10.231.7.1/24 dev jr-app0
    ip -n jr-dev addr add 10.231.7.2/24 dev jr-dev0
    for ns in jr-app jr-dev; do
        ip -n $ns link set lo up
        ip -n $ns link set $ns"0" up
        ip -n $ns route add default dev $ns"0"
    done
    socat pty,raw,echo=0,link=$JR_SERIAL pty,raw,echo=0,link=$JR_RUN/terminal-tty &
    echo $! > "$JR_RUN/socat.pid"
    for i in $(seq 50); do [ -e $JR_SERIAL ] && [ -e $JR_RUN/terminal-tty ] && break; sleep 0.1; done
    ip netns exec jr-dev dotnet "$JR_RUN/terminal/Terminal.dll" --serial $JR_RUN/terminal-tty "PS R" --tcp 4001 "4 R" --hub "8 R" > "$JR_RUN/stand-in.log" 2>&1 &
    echo $! > "$JR_RUN/stand-in.pid"
    for i in $(seq 100); do grep -q "stand-in ready" "$JR_RUN/stand-in.log" && break; sleep 0.2; done
    sleep 1
}

jr_down() {
    for f in stand-in socat; do
        [ -f "$JR_RUN/$f.pid" ] && kill "$(cat "$JR_RUN/$f.pid")" 2>/dev/null || true
        rm -f "$JR_RUN/$f.pid"
    done
    ip netns del jr-app 2>/dev/null || true
    ip netns del jr-dev 2>/dev/null || true
    rm -f $JR_SERIAL
    return 0
}
