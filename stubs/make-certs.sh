#!/usr/bin/env bash
# Makes the test certificates with openssl, as an administrator would install the real ones:
# a test CA that Mono is made to trust, the credential service stand-in's server certificate
# (localhost) and the site's client certificate, which also goes with its key into Mono's
# LocalMachine My store for the thumbprint path. Nothing made here is committed.
# Usage (as root): bash stubs/make-certs.sh [folder, default /etc/ssl/quasato]
set -euo pipefail
dir=${1:-/etc/ssl/quasato}
pass=quasato
[ -f "$dir/client.pfx" ] && [ -f "$dir/server.pfx" ] && exit 0
mkdir -p "$dir" && cd "$dir"
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Quasato Test CA" -keyout ca.key -out ca.crt 2>/dev/null
for name in server client; do
  if [ $name = server ]; then cn=localhost; ext="subjectAltName=DNS:localhost,IP:127.0.0.1"
  else cn="Quasato SSO Site"; ext="basicConstraints=CA:FALSE"; fi
  openssl req -newkey rsa:2048 -nodes -subj "/CN=$cn" -keyout $name.key -out $name.csr 2>/dev/null
  openssl x509 -req -days 3650 -in $name.csr -CA ca.crt -CAkey ca.key -CAcreateserial \
    -extfile <(echo "$ext") -out $name.crt 2>/dev/null
  openssl pkcs12 -export -legacy -in $name.crt -inkey $name.key -passout pass:$pass -out $name.pfx
done
# cert-sync takes the whole bundle, so the system's roots stay trusted beside the test CA; a
# second pass adds a new test CA where an older one of the same name was only removed.
cat /etc/ssl/certs/ca-certificates.crt ca.crt > trusted.crt
cert-sync --quiet trusted.crt && cert-sync --quiet trusted.crt
certmgr -add -c -m My client.crt >/dev/null
certmgr -importKey -c -m -p $pass My client.pfx >/dev/null
echo "test certificates in $dir"
