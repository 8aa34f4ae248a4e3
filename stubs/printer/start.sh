#!/usr/bin/env bash
# Stand-in for the label printer (a device): CUPS with cups-pdf. A queue named LabelPrinter turns each
# job into a PDF in /var/spool/cups-pdf/out (named after the document and its job id). Run as root.
set -euo pipefail
out=/var/spool/cups-pdf/out

missing=$(for p in cups printer-driver-cups-pdf libgdiplus poppler-utils; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

mkdir -p "$out"
sed -i -E "s|^#?Out .*|Out $out|; s|^#?Label .*|Label 2|" /etc/cups/cups-pdf.conf
pgrep -x cupsd >/dev/null || cupsd
for _ in $(seq 50); do lpstat -r >/dev/null 2>&1 && break; sleep 0.2; done
lpstat -p LabelPrinter >/dev/null 2>&1 || lpadmin -p LabelPrinter -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_noopt.ppd
