#!/usr/bin/env bash
# Makes a test CA and a smart card for the card-reader stand-in: DIR/ca.pem (the root to trust),
# DIR/Cards/Reader-0/card.p12 (a qualified signing certificate with its key, PIN 123456; its
# certificates unencrypted, so they can be read without the PIN, as on a card) and an empty
# reader DIR/Cards/Reader-1.
set -euo pipefail
dir=${1:?usage: make-card.sh DIR}
pin=${2:-123456}
mkdir -p "$dir/Cards/Reader-0" "$dir/Cards/Reader-1"
cd "$dir"
openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 3650 -subj "/CN=Test Root CA/O=ESigner Test" 2>/dev/null
openssl req -newkey rsa:2048 -nodes -keyout card.key -out card.csr -subj "/CN=Test Signer/serialNumber=12345678901" 2>/dev/null
cat > card.ext <<'EXT'
keyUsage = critical, nonRepudiation, digitalSignature
qcStatements = DER:30:0a:30:08:06:06:04:00:8e:46:01:01
EXT
sed -i 's/^qcStatements = /1.3.6.1.5.5.7.1.3 = /' card.ext
openssl x509 -req -in card.csr -CA ca.pem -CAkey ca.key -CAcreateserial -out card.pem -days 730 -extfile card.ext 2>/dev/null
openssl pkcs12 -export -inkey card.key -in card.pem -certfile ca.pem -certpbe NONE -passout "pass:$pin" -out Cards/Reader-0/card.p12
rm -f card.csr card.ext ca.srl
echo "card made in $dir/Cards (PIN $pin), CA in $dir/ca.pem"
