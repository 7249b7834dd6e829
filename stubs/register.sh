#!/usr/bin/env bash
# Stand-in for the workflow service's installer: registers stubs/service as the installed service
# in Mono's registry folder ($MONO_REGISTRY_PATH), and makes the service's event log and event
# source in Mono's local event log folder (MONO_EVENTLOG_TYPE=local:<folder>).
set -eu
here=$(cd "$(dirname "$0")" && pwd)
key="$MONO_REGISTRY_PATH/LocalMachine/system/controlset001/services/belmevel workflow service"
mkdir -p "$key"
printf '<values>\n<value name="ImagePath" type="string">&quot;%s&quot;</value>\n</values>\n' \
  "$here/service/BELMEVELWorkflowHostService.exe" > "$key/values.xml"
log="${MONO_EVENTLOG_TYPE#local:}/SYSPROSWS"
mkdir -p "$log/SYSPROSWS" "$log/BELMEVEL Workflow Services"
