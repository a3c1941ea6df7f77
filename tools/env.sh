# Sourced by test.sh and start.sh: builds everything, starts the hub stand-in on HUB_PORT with the
# data folder HUB_DATA, and points the program at folders of its own under RUN (never the user's).
root=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
bash "$root/tools/install.sh"
dotnet build "$root/ESigner.slnx" -nologo -v q
mkdir -p "$RUN/config" "$HUB_DATA"
export XDG_CONFIG_HOME=$RUN/config MONO_IOMAP=all PATH=$root/stubs/explorer:$PATH
# On Windows the Run key always exists; Mono's registry (~/.mono/registry) starts without it.
echo 'Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").Close();' | csharp >/dev/null
dotnet "$root/stubs/SignHub/bin/Debug/net10.0/SignHub.dll" --urls "http://127.0.0.1:$HUB_PORT" --data "$HUB_DATA" > "$RUN/hub.log" 2>&1 &
hub=$!
trap 'kill $hub 2>/dev/null' EXIT
for _ in $(seq 60); do
  curl -s -o /dev/null "http://127.0.0.1:$HUB_PORT/api/quasano/updates/check" && break
  sleep 0.5
done
