#!/bin/sh
# Boot script of the target: makes the data folder of the active release, with the subfolders
# that ReleaseTools reads and clears.
active=$(sed -n 's|^Active Release=||p' /mnt/sd/active_release 2>/dev/null)
if [ -z "$active" ]; then
    echo "startup.sh: no active release" >&2
    exit 1
fi

data=/mnt/sd/Data/$(basename "$active" .zip)
for folder in events fw_fault_logs motor_fault_logs sw_fault_logs motor_db ar_db dcdc_db; do
    mkdir -p "$data/$folder"
done
