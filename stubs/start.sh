#!/usr/bin/env bash
# Starts the add-in in the host example (stubs/OutlookHost) with the stand-ins: the Norroro
# service stand-in (stubs/norroro_server.py, HTTPS on 127.0.0.1:443 with a self-signed
# certificate for localhost that Mono is made to trust) and the browser stand-in chrome.exe
# (stubs/chrome) registered as the default browser in Mono's registry, or Internet Explorer
# (the IE stand-in) with --ie. State goes to stubs/.run/: certificate, data and store copies,
# the service's log, the second-factor outbox (norroro_outbox.txt).
#
#   stubs/start.sh [--ie] [--keep]    build if needed, start the service, open the host, stop
#                                     the service when the host closes
#   stubs/start.sh --server-only      the same without the host: the service keeps running
#                                     (its pid is in stubs/.run/norroro_server.pid)
#   stubs/start.sh --stop             stop a service started with --server-only
#
#   --ie    register Internet Explorer (IE.HTTP) as the default browser instead of chrome.exe
#   --keep  keep the data and store copies of the last run instead of fresh sample copies
# Needs root for port 443, a display for the host (e.g. run it under `xvfb-run -a`), and
# mono-complete, openssl, python3 and dotnet.
set -euo pipefail

ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
STUBS="$ROOT/stubs"
RUN="$STUBS/.run"
CHROME="$STUBS/chrome/bin/Debug/net48/chrome.exe"
HOST="$STUBS/OutlookHost/bin/Debug/net48/OutlookHost.exe"
export MONO_IOMAP=all

BROWSER=chrome
KEEP=0
MODE=host
for arg in "$@"; do
    case "$arg" in
        --ie) BROWSER=ie ;;
        --keep) KEEP=1 ;;
        --server-only) MODE=server ;;
        --stop) MODE=stop ;;
        -h|--help) sed -n '2,21p' "$0" | sed 's/^# \{0,1\}//'; exit 0 ;;
        *) echo "start.sh: unknown option $arg (see --help)" >&2; exit 2 ;;
    esac
done

mkdir -p "$RUN"

stop_server() {
    if [ -f "$RUN/norroro_server.pid" ]; then
        kill "$(cat "$RUN/norroro_server.pid")" 2>/dev/null || true
        rm -f "$RUN/norroro_server.pid"
    fi
}

if [ "$MODE" = stop ]; then
    stop_server
    exit 0
fi

build() {
    if [ ! -f "$CHROME" ]; then
        dotnet build "$STUBS/chrome/chrome.csproj" -nologo -v q
    fi
    if [ "$MODE" = host ] && [ ! -f "$HOST" ]; then
        dotnet build "$STUBS/OutlookHost/OutlookHost.csproj" -nologo -v q
    fi
}

make_certificate() {
    if [ ! -s "$RUN/cert.pem" ] || [ ! -s "$RUN/key.pem" ]; then
        # Mono checks an IP host against the DNS names only, hence DNS:127.0.0.1 too.
        openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj "/CN=localhost" \
            -addext "subjectAltName=DNS:localhost,IP:127.0.0.1,DNS:127.0.0.1" \
            -keyout "$RUN/key.pem" -out "$RUN/cert.pem" 2>/dev/null
    fi
    # cert-sync makes the user's store hold exactly this list; when it held another certificate
    # of the same subject, the first pass only removes that one, so it runs twice.
    cert-sync --user "$RUN/cert.pem" >/dev/null
    cert-sync --user "$RUN/cert.pem" >/dev/null
}

copy_state() {
    if [ "$KEEP" = 0 ] || [ ! -f "$RUN/norroro_data.json" ]; then
        cp "$STUBS/norroro_data.json" "$RUN/norroro_data.json"
        rm -rf "$RUN/norroro_data_attachments" "$RUN/norroro_outbox.txt"
    fi
    if [ "$MODE" = host ] && { [ "$KEEP" = 0 ] || [ ! -f "$RUN/store.xml" ]; }; then
        cp "$STUBS/sample-store.xml" "$RUN/store.xml"
    fi
}

start_server() {
    if (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null; then
        echo "start.sh: something already listens on 127.0.0.1:443 (stubs/start.sh --stop?)" >&2
        exit 1
    fi
    nohup python3 "$STUBS/norroro_server.py" --host 127.0.0.1 --port 443 \
        --cert "$RUN/cert.pem" --key "$RUN/key.pem" \
        --data "$RUN/norroro_data.json" --outbox "$RUN/norroro_outbox.txt" \
        >/dev/null 2>>"$RUN/norroro_server.log" &
    echo $! > "$RUN/norroro_server.pid"
    # The browser stand-in runs on Mono, so a fetch through it proves Mono trusts the certificate.
    for _ in $(seq 50); do
        if mono "$CHROME" --app="https://localhost/Online.aspx" >/dev/null 2>&1; then
            return 0
        fi
        sleep 0.2
    done
    echo "start.sh: the service does not answer, or Mono does not trust its certificate" >&2
    echo "          (see $RUN/norroro_server.log)" >&2
    stop_server
    exit 1
}

register_browser() {
    # Mono keeps the registry in files; a few lines of C# run by its csharp shell write the keys
    # that BrowserFactory reads.
    CHROME_EXE="$CHROME" BROWSER="$BROWSER" csharp -e '
        var ie = System.Environment.GetEnvironmentVariable("BROWSER") == "ie";
        var progId = ie ? "IE.HTTP" : "ChromeHTML";
        var choice = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice");
        choice.SetValue("Progid", progId);
        choice.Close();
        var command = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(progId + @"\shell\open\command");
        command.SetValue(null, ie ? "\"C:\\Program Files\\Internet Explorer\\iexplore.exe\" %1"
                                  : "\"" + System.Environment.GetEnvironmentVariable("CHROME_EXE") + "\" --single-argument %1");
        command.Close();
        if (ie) {
            var explorer = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Internet Explorer");
            explorer.SetValue("svcVersion", "11.0");
            explorer.Close();
        }'
}

build
make_certificate
copy_state
start_server
register_browser
echo "Norroro stand-in: https://localhost (127.0.0.1:443), pid $(cat "$RUN/norroro_server.pid")," \
     "data $RUN/norroro_data.json, outbox $RUN/norroro_outbox.txt; default browser: $BROWSER"

if [ "$MODE" = server ]; then
    exit 0
fi

trap stop_server EXIT
if [ -z "${DISPLAY:-}" ]; then
    echo "start.sh: no display; run it on a desktop or under xvfb-run -a" >&2
    exit 1
fi
cd "$RUN"
mono "$HOST" "$RUN/store.xml"
