#!/usr/bin/env bash
# Makes test certificates for the ELM distributor stand-in and its clients (openssl):
#   make-certs.sh <folder> [password]
# ca.cer: the authority; client.pfx: the client's certificate with its key; distributor.pfx and
# distributor.cer: the stand-in's. Small serials (the clients read them as a hex Int64) and a PFX
# format Mono 6.8 imports.
set -euo pipefail
dir=$1; pass=${2:-secret}
mkdir -p "$dir"; cd "$dir"
openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 3650 -subj "/CN=ELM Test Authority" -set_serial 1 2>/dev/null
printf "subjectKeyIdentifier=hash\nauthorityKeyIdentifier=keyid\n" > ext.cnf
serial=16
for name in client distributor; do
  openssl req -newkey rsa:2048 -nodes -keyout $name.key -out $name.csr -subj "/CN=ELM Test $name" 2>/dev/null
  openssl x509 -req -in $name.csr -CA ca.crt -CAkey ca.key -set_serial $((serial++)) -days 3650 -extfile ext.cnf -out $name.crt 2>/dev/null
  openssl pkcs12 -export -in $name.crt -inkey $name.key -out $name.pfx -passout "pass:$pass" -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
done
openssl x509 -in ca.crt -outform DER -out ca.cer
openssl x509 -in distributor.crt -outform DER -out distributor.cer
rm -f ca.key ca.crt ext.cnf ./*.csr ./*.key ./*.crt
