#!/bin/bash
# Makes the certificates of a trial ELM 2.0 transmission with openssl, into the folder given
# (default: the current one): ca.cer (the issuing CA), client.pfx (the transmitter's certificate
# and key), server.cer and server.pfx (the distributor's). Both .pfx have the password given
# (default: secret). Each run makes new subject names, so certificates from earlier runs that are
# still in the certificate stores are not found instead.
set -e
dir=${1:-.}
password=${2:-secret}
mkdir -p "$dir"
cd "$dir"
run=$(openssl rand -hex 4)
openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.cer -days 365 -subj "/CN=ELM trial CA $run" 2>/dev/null
printf "subjectKeyIdentifier=hash\nauthorityKeyIdentifier=keyid\n" > extensions.cnf
for name in client server; do
    openssl req -newkey rsa:2048 -nodes -keyout $name.key -out $name.csr -subj "/O=ELM trial/CN=$name $run" 2>/dev/null
    openssl x509 -req -in $name.csr -CA ca.cer -CAkey ca.key -CAcreateserial -out $name.cer -days 365 -extfile extensions.cnf 2>/dev/null
    # Mono 6.8 reads a PKCS#12 file only with these (older) algorithms.
    openssl pkcs12 -export -in $name.cer -inkey $name.key -out $name.pfx -passout "pass:$password" \
        -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
done
rm -f ca.key ca.srl client.key client.csr server.key server.csr extensions.cnf
