#!/usr/bin/env bash
# Makes test certificates for the ELM distributor stand-in and its clients (openssl):
#   make-certs.sh <folder> [password]
# ca.cer: the authority; client.pfx: the client's certificate with its key; distributor.pfx and
# distributor.cer: the stand-in's. Random serials small enough for the clients, which read them as a
# hex Int64 (Mono's store takes a certificate with a known issuer and serial for one it already
# holds, so each run gets new ones, as it gets new subject names, so that certificates of earlier runs
# still in the stores are not found instead), and a PFX format Mono 6.8 imports.
set -euo pipefail
dir=$1; pass=${2:-secret}
mkdir -p "$dir"; cd "$dir"
run=$(openssl rand -hex 4)
openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 3650 -subj "/CN=ELM Test Authority $run" -set_serial $(( (RANDOM << 15 | RANDOM) + 1 )) 2>/dev/null
printf "subjectKeyIdentifier=hash\nauthorityKeyIdentifier=keyid\n" > ext.cnf
# Mono 6.8's store gives a certificate back without its private key when a private part of the key is
# shorter than its full length (the private exponent as long as the modulus, the primes and the other
# parts half as long); such a key is made again.
for name in client distributor; do
  while :; do
    openssl req -newkey rsa:2048 -nodes -keyout $name.key -out $name.csr -subj "/CN=ELM Test $name $run" 2>/dev/null
    openssl rsa -in $name.key -traditional -outform DER -out $name.der 2>/dev/null
    openssl asn1parse -inform DER -in $name.der | awk -F: '/INTEGER/ { n++; len = length($NF) / 2; if (n == 2) m = len; if ((n == 4 && len != m) || (n > 4 && len != m / 2)) short = 1 } END { exit short || n != 9 }' && break
  done
  openssl x509 -req -in $name.csr -CA ca.crt -CAkey ca.key -set_serial $(( (RANDOM << 15 | RANDOM) + 1 )) -days 3650 -extfile ext.cnf -out $name.crt 2>/dev/null
  openssl pkcs12 -export -in $name.crt -inkey $name.key -out $name.pfx -passout "pass:$pass" -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
done
openssl x509 -in ca.crt -outform DER -out ca.cer
openssl x509 -in distributor.crt -outform DER -out distributor.cer
rm -f ca.key ca.crt ext.cnf ./*.csr ./*.key ./*.der ./*.crt
